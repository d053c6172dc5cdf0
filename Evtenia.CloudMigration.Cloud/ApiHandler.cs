/*
 * Exposes the cloud service operations behind ICloudApi by handing each one to a static downloader
 * along with the shared session handler. Most operations first check that a session exists and is
 * connected. They then run the downloader inside HttpHelper.DoOperationAndRetryIfTooManyRequests,
 * rethrowing a non-Ok status as CentralApiCallException so the helper can produce its own returned
 * status. Results are written to captured locals, which are copied to the out parameters after the
 * helper returns.
 */
using System;
using System.Collections.Generic;

namespace Evtenia.CloudMigration.Cloud
{
    public class ApiHandler : ICloudApi
    {
        public ApiHandler(ISessionHandler sessionHandler)
            => SessionHandler = sessionHandler;

        public ISessionHandler SessionHandler { get;}

        public CloudRequestStatus GetCustomerLicenses(out List<Common.CentralLicense> licenses)
        {
            // The out list is set to an empty list first, so callers get a non-null list even when
            // the method returns NoSession.
            licenses = new List<Common.CentralLicense>();

            if (!hasSession())
            {
                return CloudRequestStatus.NoSession;
            }

            // C# does not allow out parameters inside a lambda, so the downloader writes into this
            // captured local and the value is copied to licenses afterwards.
            var theLicenses = new List<Common.CentralLicense>();

            var status = HttpHelper.DoOperationAndRetryIfTooManyRequests(() =>
            {
                var licenseStatus = LicenceDataDownloader.GetLicenseInformation(SessionHandler, out theLicenses);

                if (licenseStatus != CloudRequestStatus.Ok)
                {
                    throw new CentralApiCallException(licenseStatus);
                }
            });

            // Copied whatever status the helper returned, so on failure licenses holds what the
            // last attempt assigned.
            licenses = theLicenses;

            return status;
        }

        public Tuple<CloudRequestStatus, List<string>> GetCustomerFeatures()
        {
            if (SessionHandler == null || !SessionHandler.Connected())
            {
                return new Tuple<CloudRequestStatus, List<string>>(CloudRequestStatus.NoSession, null);
            }

            var licenses = new List<Common.CentralLicense>();
            // The status of the license request is not checked here, and the features call
            // receives whatever list it yields.
            GetCustomerLicenses(out licenses);

            var featureList = new List<string>();

            var status = HttpHelper.DoOperationAndRetryIfTooManyRequests(() =>
            {
                // Asks for the customer's current features using the licenses and two API paths;
                // GetAvailableFeatures uses the same supported-features path.
                var featuresStatus = FeaturesDataDownloader.GetFeatures(SessionHandler,
                                                     licenses,
                                                     "/migration-tool/v1/features/current",
                                                     "api/features/supported",
                                                     out featureList);

                if (featuresStatus != CloudRequestStatus.Ok)
                {
                    throw new CentralApiCallException(featuresStatus);
                }
            });

            return new Tuple<CloudRequestStatus, List<string>>(status, featureList);
        }

        public Tuple<CloudRequestStatus, List<string>> GetAvailableFeatures()
        {
            // No session check is made here, unlike GetCustomerFeatures; the features downloader
            // gets the session handler as is and an empty license list.
            var licenses = new List<Common.CentralLicense>();
            var featureList = new List<string>();

            var status = HttpHelper.DoOperationAndRetryIfTooManyRequests(() =>
            {
                var featuresStatus = FeaturesDataDownloader.GetFeatures(SessionHandler,
                                                     licenses,
                                                     "api/features/available",
                                                     "api/features/supported",
                                                     out featureList);

                if (featuresStatus != CloudRequestStatus.Ok)
                {
                    throw new CentralApiCallException(featuresStatus);
                }
            });

            return new Tuple<CloudRequestStatus, List<string>>(status, featureList);
        }

        /// <summary>
        /// Delegates straight to RulesDownloader, with no session check and no retry wrapper.
        /// </summary>
        public CloudRequestStatus GetRulesXml(Uri address, out string rules)
            => RulesDownloader.GetRulesXml(SessionHandler, address, out rules);

        public CloudRequestStatus GetBootStrapperChecksum(Platform platform, out string checksum)
        {
            checksum = null;

            if (!hasSession())
            {
                return CloudRequestStatus.NoSession;
            }

            string theChecksum = null;

            var status = HttpHelper.DoOperationAndRetryIfTooManyRequests(() =>
            {
                var checksumStatus = BootstrapperDownloader.GetBootStrapperChecksum(SessionHandler, platform, out theChecksum);

                if (checksumStatus != CloudRequestStatus.Ok)
                {
                    throw new CentralApiCallException(checksumStatus);
                }
            });

            checksum = theChecksum;

            return status;
        }

        public CloudRequestStatus DownloadBootstrapper(Platform platform, out string filename, out byte[] contents)
        {
            filename = null;
            contents = null;

            // Both out values are cleared before the session check, so a NoSession result leaves
            // them null.
            if (SessionHandler == null || !SessionHandler.Connected())
            {
                return CloudRequestStatus.NoSession;
            }

            string theFilename = null;
            byte[] theContents = null;

            var status = HttpHelper.DoOperationAndRetryIfTooManyRequests(() =>
            {
                var downloadStatus = BootstrapperDownloader.DownloadBootstrapper(SessionHandler, platform, out theFilename, out theContents);

                if (downloadStatus != CloudRequestStatus.Ok)
                {
                    throw new CentralApiCallException(downloadStatus);
                }
            });

            filename = theFilename;
            contents = theContents;

            return status;
        }

        public CloudRequestStatus GetCloudEndpointsSince(DateTime since, out List<Common.CloudEndpoint> endpoints)
        {
            endpoints = null;

            if (!hasSession())
            {
                return CloudRequestStatus.NoSession;
            }

            // The retry helper is not applied here; EndpointDataDownloader.GetCloudEndpoints
            // applies it to each page request itself.
            return EndpointDataDownloader.GetCloudEndpoints(SessionHandler, since, out endpoints);
        }

        /// <summary>
        /// True only when a session handler was supplied and it reports itself connected.
        /// </summary>
        private bool hasSession()
            => SessionHandler != null && SessionHandler.Connected();

    }
}
