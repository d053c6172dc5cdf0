/*
 * Holds the request path pieces for the cloud services. The hub paths have no leading slash. The
 * central API paths start with one because callers such as LicenceDataDownloader append them to an
 * existing UriBuilder.Path.
 */
namespace Evtenia.CloudMigration.Cloud
{
    public static class ApiParts
    {
        public const string CentralHubFeaturesSupported = "api/features/supported";
        public const string CentralHubFeaturesAvailable = "api/features/available";

        public const string CentralApiFeaturesCurrent = "/migration-tool/v1/features/current";
        public const string CentralApiLicensesCurrent = "/migration-tool/v1/licenses/current";
        public const string CentralApiDeploymentAgentLocations = "/migration-tool/v1/deployment/agent/locations";
        public const string CentralApiEndpoints = "/migration-tool/v1/endpoints";
        public const string CentralApiDownloadHashes = "/migration-tool/v1/download/hashes";

        public const string AvailableSegment = "available";

        public const string DownloadLocationsQuery = "transports=endpoint_mcs";
    }
}
