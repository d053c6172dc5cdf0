/*
 * Abstraction over fetching latest-version metadata; implementations may return null.
 */
using JetBrains.Annotations;

namespace Evtenia.CloudMigration.Cloud
{
    public interface IMtcVersionInfoDownloader
    {
        [CanBeNull] MtcMetadata DownloadMtcMetadata(ISessionHandler session);
    }
}
