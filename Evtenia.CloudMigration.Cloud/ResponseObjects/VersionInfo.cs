/*
 * JSON model read by ExtractLatestVersionFromJson; both fields are raw strings parsed later.
 */
namespace Evtenia.CloudMigration.Cloud.ResponseObjects
{
    public class VersionInfo
    {
        public string LatestVersion { get; set; }
        public string DownloadUrl { get; set; }
    }
}
