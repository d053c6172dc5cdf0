/*
 * Fetches the current licenses from the central API and turns each valid entry into a
 * CentralLicense. The method checks the session and builds the URL from the session's API address.
 * It then issues a cancellable JSON GET with the session headers, deserializes the body into
 * LicensesCurrent and filters the entries one by one. Entries missing required fields, or of the
 * VIRTUAL type, are logged and skipped, while a missing quota or expiry gets a default. Failures
 * are mapped to a CloudRequestStatus instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using Evtenia.CloudMigration.Cloud.ResponseObjects;
using Evtenia.CloudMigration.Common;

namespace Evtenia.CloudMigration.Cloud
{
    internal static class LicenceDataDownloader
    {
        internal static CloudRequestStatus GetLicenseInformation(ISessionHandler sessionHandler, out List<CentralLicense> licenses)
        {
            // Set before anything can fail, so callers always get a non-null list. On a non-Ok
            // status it may still hold licenses that were added before an exception stopped the
            // loop.
            licenses = new List<CentralLicense>();
            try
            {
                Uri baseUrl = sessionHandler.GetApiUrl();

                // Both a live session and an API URL are required; without them no request is made
                // and the list stays empty.
                if (!sessionHandler.Connected() || baseUrl == null)
                {
                    return CloudRequestStatus.NoSession;
                }

                UriBuilder uriBuilder = new UriBuilder(sessionHandler.GetApiUrl());
                // The constant starts with a slash and is appended to whatever path the API URL
                // already has, so a base path is kept as a prefix.
                uriBuilder.Path += ApiParts.CentralApiLicensesCurrent;

                HttpWebRequest request = HttpHelper.CreateGetJsonWebRequest(uriBuilder.Uri, sessionHandler.SessionHeaders, null);
                HttpHelper.RequestBegins(Logger, "license data");
                HttpWebResponse response = HttpHelper.GetCancellableResponse(request, sessionHandler.Token);
                // A null response is how this code detects that the session's token cancelled the
                // request.
                if (response == null)
                {
                    HttpHelper.RequestCancelled(Logger, "license data");
                    return CloudRequestStatus.Cancelled;
                }

                string strResult = HttpHelper.GetJsonResponseText(sessionHandler, response).Trim();
                LicensesCurrent licensesCurrent = JsonConvert.DeserializeObject<LicensesCurrent>(strResult);

                // A null licensesCurrent or a null Licenses list throws here and ends in the
                // general catch as UnexpectedContent.
                foreach (License models in licensesCurrent.Licenses)
                {
                    // required fields
                    string idValue = models?.Id;
                    string licenseType = models?.LicenseType;
                    string licenseCode = models?.LicenseCode;
                    bool? expired = models?.Expired;
                    int? quota = models?.Quota;
                    long? expirationDateInUnixEpoch = models?.ExpiresOn;

                    //id, license_type, license_code, expired are mandatory
                    if (string.IsNullOrWhiteSpace(idValue))
                    {
                        // A null entry in the array also lands here, because every ?. read above
                        // yields null for it.
                        Logger.Error("License entry without id attribute. Discarding...");
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(licenseType))
                    {
                        Logger.Error("License entry with id " + idValue + " does not have \"license_type\" attribute. Discarding...");
                        continue;
                    }
                    //Virtual licences are like traditional Micro Edition licences, but they can only be generated internally in Central and
                    //as such don't come through the migration licences API
                    if (licenseType.ToUpper() == "VIRTUAL")
                    {
                        // The type is upper-cased before the comparison, so "virtual" or "Virtual"
                        // are skipped too; this is logged as info rather than error.
                        Logger.Info("Discarding license " + idValue + " of unsupported type " + licenseType);
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(licenseCode))
                    {
                        Logger.Error("License entry with id " + idValue + " does not have \"license_code\" attribute. Discarding...");
                        continue;
                    }
                    if (expired == null)
                    {
                        Logger.Error("License entry with id " + idValue + " does not have \"expired\" attribute. Discarding...");
                        continue;
                    }

                    // if no quota is set, set it to 0 for migration tool and logs
                    if (quota == null)
                    {
                        Logger.Warn("License entry with id " + idValue + " does not have \"quota\" attribute. Setting to 0...");
                        quota = 0;
                    }

                    // if no expirationDateInUnixEpoch is set, set it to 0 and the expiry as epoch for migration tool and logs
                    if (expirationDateInUnixEpoch == null)
                    {
                        Logger.Warn("License entry with id " + idValue + " does not have \"expires_on\" attribute. Setting to 0...");
                        expirationDateInUnixEpoch = 0;
                    }

                    // Central stores expiration timestamps as milliseconds since the Unix Epoch so we need to convert them back into DateTime objects for use in the MCS
                    DateTime epochExpirationDateForMcs = (new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((double)expirationDateInUnixEpoch.Value);
                    // The expiry is milliseconds after the Unix epoch in UTC, so expires_on
                    // 86400000 gives exactly one day after the epoch and a defaulted 0 gives the
                    // epoch itself. Quota and expired are non-null by now, so .Value cannot throw.
                    licenses.Add(new CentralLicense(idValue, licenseType, licenseCode, quota.Value, expired.Value, epochExpirationDateForMcs));
                }

                HttpHelper.RequestSucceeded(Logger, "license data");
                return CloudRequestStatus.Ok;
            }
            catch (WebException e)
            {
                // Network-level failures are logged and translated into a status by HttpHelper
                // rather than here.
                return HttpHelper.LogExceptionAndGetStatus("license data", e);
            }
            catch (InvalidCastException e)
            {
                HttpHelper.RequestFailed(Logger, "license data", e);
                // Cast errors while reading the payload count as unexpected content.
                return CloudRequestStatus.UnexpectedContent;
            }
            catch (IOException e)
            {
                return HttpHelper.LogExceptionAndGetStatus("license data", e);
            }
            catch (SocketException e)
            {
                return HttpHelper.LogExceptionAndGetStatus("license data", e);
            }
            catch (Exception e)
            {
                // Anything else, including JSON parsing errors and out-of-range expiry values from
                // AddMilliseconds, is reported as unexpected content. This catch must stay last so
                // the specific catches above still apply.
                HttpHelper.RequestFailed(Logger, "license data", e);
                return CloudRequestStatus.UnexpectedContent;
            }
        }

        /// <summary>
        /// One logger per class, named after the declaring type found by reflection.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
