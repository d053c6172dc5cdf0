/*
 * Defines the calls a cloud client offers for endpoints, licenses, features, rules and
 * bootstrappers. Each call reports a CloudRequestStatus and returns its payload through out
 * parameters or, for features, as the second item of a tuple.
 */
using System;
using System.Collections.Generic;
using Evtenia.CloudMigration.Common;

namespace Evtenia.CloudMigration.Cloud
{
    public interface ICloudApi
    {
        ISessionHandler SessionHandler { get; }

        CloudRequestStatus GetCloudEndpointsSince(DateTime since, out List<CloudEndpoint> endpoints);

        CloudRequestStatus GetCustomerLicenses(out List<CentralLicense> licenses);

        Tuple<CloudRequestStatus, List<string>> GetCustomerFeatures();
        Tuple<CloudRequestStatus, List<string>> GetAvailableFeatures();

        CloudRequestStatus GetRulesXml(Uri address, out string rules);

        CloudRequestStatus GetBootStrapperChecksum(Platform platform, out string checksum);

        CloudRequestStatus DownloadBootstrapper(Platform platform, out string filename, out byte[] contents);
    }

    /// <summary>
    /// Target operating system passed to the bootstrapper checksum and download calls.
    /// </summary>
    public enum Platform
    {
        Windows,
        macOS,
        Unknown
    }
}
