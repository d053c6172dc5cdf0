/*
 * Immutable pair of the latest version and its download address; either field may be null when
 * that part of the metadata could not be parsed.
 */
using System;

namespace Evtenia.CloudMigration.Cloud
{
    public class MtcMetadata
    {
        public readonly Version LatestVersion;
        public readonly Uri DownloadUri;

        public MtcMetadata(Version latestVersion, Uri downloadUri)
        {
            LatestVersion = latestVersion;
            DownloadUri = downloadUri;
        }
    }
}
