/*
 * Downloads the cloud-to-SEC feature mapping and the list of cloud features from the Central
 * service, then turns them into the names of SEC features the customer may use. GetFeatures drives
 * the process: it fetches the mapping, then the feature list, and stops at the first call whose
 * status is not Ok, handing that status back. Feature responses are parsed in one of two JSON
 * shapes, chosen by the request path, checked against the caller's licenses and reduced to valid,
 * unexpired entries. Network, I/O, socket and content errors become CloudRequestStatus values
 * rather than exceptions, so callers read the status and the out list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Evtenia.CloudMigration.Common;
using log4net;
using Newtonsoft.Json;
using Evtenia.CloudMigration.Cloud.ResponseObjects;

namespace Evtenia.CloudMigration.Cloud
{
    /// <summary>
    /// Responsible for downloading and reading available Central features.
    /// </summary>
    internal static class FeaturesDataDownloader
    {
        /// <summary>
        /// Named after the declaring class and passed to the HttpHelper logging calls, so request
        /// start, success, cancel and failure entries are tagged with this downloader.
        /// </summary>
        private static readonly ILog Logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Send GET requests to the Central cloud API to download the downloads data,
        /// feature mapping, and return those features which are valid and not expired.
        /// </summary>
        /// <param name="sessionHandler">The session data for the Central communication</param>
        /// <param name="licenses">The licenses the retrieved features must belong to</param>
        /// <param name="featurePath">The URI path for the feature API</param>
        /// <param name="featureMappingsPath">The URI path for the feature mappings data</param>
        /// <param name="featureList">The list of SEC features available through the customer licenses</param>
        internal static CloudRequestStatus GetFeatures(ISessionHandler sessionHandler, List<CentralLicense> licenses, string featurePath,
            string featureMappingsPath, out List<string> featureList)
        {
            // The out list must be assigned before any early return, so every failing status
            // leaves the caller with an empty list rather than stale data.
            featureList = new List<string>();

            // The mapping is fetched first, so a failed or cancelled mapping request returns
            // before the feature request is ever sent.
            var downloadResult = GetFeatureMappings(sessionHandler, featureMappingsPath);
            var status = downloadResult.Item1;
            var featureMapping = downloadResult.Item2;

            if (status != CloudRequestStatus.Ok)
            {
                return status;
            }

            var featuresResult = GetUnmappedFeatures(sessionHandler, featurePath, licenses);
            status = featuresResult.Item1;
            var cloudFeatures = featuresResult.Item2;

            if (status != CloudRequestStatus.Ok)
            {
                return status;
            }

            // Both helpers return Ok only together with a non-empty collection, so this check
            // shields the ArgumentException thrown by the mapping step below.
            if (cloudFeatures.Count == 0 || featureMapping.Count == 0)
            {
                return CloudRequestStatus.UnexpectedContent;
            }

            // Only SEC feature names reach the caller; the cloud feature codes themselves are not
            // returned.
            featureList = MapAvailableCloudFeaturesToSecFeatures(cloudFeatures, featureMapping);
            return CloudRequestStatus.Ok;
        }

        /// <summary>
        /// Takes content of feature usage and returns a parsed CloudFeature list
        /// </summary>
        internal static List<CloudFeature> ExtractFeatureContent(string content, List<CentralLicense> licenses, bool isCustomerCentralFeatureContent = false)
        {
            // The flag picks the JSON shape: per-license Feature records with validity flags, or a
            // plain FeaturesAvailable list with codes only.
            var cloudFeatures = new List<CloudFeature>();

            if (isCustomerCentralFeatureContent)
            {
                List<Feature> featuresAvailable;

                try
                {
                    // A JSON "null" body makes DeserializeObject return null, so ToList throws
                    // inside this try and surfaces as UnexpectedContentException like any other
                    // parse error.
                    featuresAvailable = JsonConvert.DeserializeObject<Feature[]>(content).ToList();
                }
                catch (Exception ex)
                {
                    throw new UnexpectedContentException("Failed to deserialize JSON response.", ex);
                }

                foreach (var feature in featuresAvailable)
                {
                    // A null array element also fails this test, so one bad entry rejects the
                    // whole response rather than being skipped.
                    if (string.IsNullOrWhiteSpace(feature?.FeatureCode))
                    {
                        throw new UnexpectedContentException("Missing feature code.");
                    }

                    if (string.IsNullOrWhiteSpace(feature?.GeneratedFromLicenseId))
                    {
                        throw new UnexpectedContentException("Missing license ID.");
                    }

                    // v1 Central cloud feature content requests include feature data for licenses which are not associated with the user.
                    if (licenses.Any(x => x.Id == feature.GeneratedFromLicenseId))
                    {
                        // License IDs are matched with exact, case-sensitive string equality.
                        // These entries are DirectlyRetrieved, so the later filter drops them
                        // unless Valid is true and Expired is false.
                        cloudFeatures.Add(new CloudFeature()
                        {
                            Availability = FeatureAvailability.DirectlyRetrieved,
                            FeatureCode = feature.FeatureCode,
                            IsExpired = (bool)feature?.Expired,
                            IsValid = (bool)feature?.Valid
                        });
                    }
                }

            }
            else
            {
                List<FeaturesAvailable> featuresAvailable;
                try
                {
                    featuresAvailable = JsonConvert.DeserializeObject<FeaturesAvailable[]>(content).ToList();
                }
                catch (Exception ex)
                {
                    throw new UnexpectedContentException("Failed to deserialize JSON response.", ex);
                }

                foreach (var feature in featuresAvailable)
                {
                    if (string.IsNullOrWhiteSpace(feature?.FeatureCode))
                    {
                        throw new UnexpectedContentException("Missing feature code.");
                    }

                    // Entries from the plain list carry no validity data and are marked Assumed,
                    // valid and unexpired, so the filter always keeps them and no license check
                    // applies.
                    cloudFeatures.Add(new CloudFeature()
                    {
                        Availability = FeatureAvailability.Assumed,
                        FeatureCode = feature.FeatureCode,
                        IsExpired = false,
                        IsValid = true
                    });

                }

            }

            return cloudFeatures;
        }

        /// <summary>
        /// Takes content of feature mappings and returns the parsed mapping of SEC features to cloud feature codes
        /// </summary>
        internal static Dictionary<string, List<string>> ExtractFeatureMappingContent(string content)
        {
            try
            {
                // A JSON "null" or empty body returns null here, which the caller reports as
                // unexpected content.
                return JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(content);
            }
            catch (Exception ex)
            {
                // Wrapping the parse error lets GetFeatureMappings catch it as
                // UnexpectedContentException and report UnexpectedContent instead of letting a
                // Json exception escape.
                throw new UnexpectedContentException("Failed to deserialize JSON response.", ex);
            }
        }

        private static List<CloudFeature> FilterExpiredAndInvalidFeatures(IEnumerable<CloudFeature> features)
        {
            Logger.Debug($"Filtering expired and/or invalid features.");
            // && binds tighter than ||, so an entry survives if it is Assumed, or if it is both
            // valid and not expired; a DirectlyRetrieved entry with IsValid true and IsExpired
            // true is dropped.
            return features.Where(feature => feature.Availability == FeatureAvailability.Assumed ||
                                            feature.IsValid && !feature.IsExpired).ToList();
        }

        private static Tuple<CloudRequestStatus, Dictionary<string, List<string>>> GetFeatureMappings(
            ISessionHandler sessionHandler, string featureMappingsPath)
        {
            try
            {
                // With no server address the method reports Cancelled without building or sending
                // a request.
                if (sessionHandler.CloudServerAddress == null)
                {
                    return new Tuple<CloudRequestStatus, Dictionary<string, List<string>>>(CloudRequestStatus.Cancelled,
                        new Dictionary<string, List<string>>());
                }

                // The mapping path is appended to the server's existing base path, so a server
                // address ending in a folder keeps that folder in the final URI.
                var uriBuilder = new UriBuilder(sessionHandler.CloudServerAddress) { Path = $"{sessionHandler.CloudServerAddress.AbsolutePath}{featureMappingsPath}" };

                var request = HttpHelper.CreateGetJsonWebRequest(uriBuilder.Uri, null, null);

                HttpHelper.RequestBegins(Logger, "cloud to SEC feature mapping");
                // A null response is read as cancellation through the session token, not as a
                // network error.
                var response = HttpHelper.GetCancellableResponse(request, sessionHandler.Token);

                if (response == null)
                {
                    HttpHelper.RequestCancelled(Logger, "cloud to SEC feature mapping");

                    return new Tuple<CloudRequestStatus, Dictionary<string, List<string>>>(CloudRequestStatus.Cancelled,
                        new Dictionary<string, List<string>>());
                }

                var responseText = HttpHelper.GetJsonResponseText(sessionHandler, response);
                var featureMapping = ExtractFeatureMappingContent(responseText);

                // A missing or empty mapping object counts as bad content, because no SEC features
                // could be derived from it.
                if (featureMapping == null || featureMapping.Count == 0)
                {
                    HttpHelper.RequestFailed(Logger, "cloud to SEC feature mapping");
                    return new Tuple<CloudRequestStatus, Dictionary<string, List<string>>>(CloudRequestStatus.UnexpectedContent,
                        new Dictionary<string, List<string>>());
                }

                HttpHelper.RequestSucceeded(Logger, "cloud to SEC feature mapping");
                return new Tuple<CloudRequestStatus, Dictionary<string, List<string>>>(CloudRequestStatus.Ok,
                    featureMapping);
            }
            catch (WebException ex)
            {
                // WebException, IOException and SocketException are logged and mapped to a status
                // by HttpHelper; any other exception type is not caught here and reaches the
                // caller.
                return new Tuple<CloudRequestStatus, Dictionary<string, List<string>>>(HttpHelper.LogExceptionAndGetStatus("cloud to SEC feature mapping", ex),
                    new Dictionary<string, List<string>>());
            }
            catch (UnexpectedContentException ex)
            {
                HttpHelper.RequestFailed(Logger, "cloud to SEC feature mapping", ex);
                return new Tuple<CloudRequestStatus, Dictionary<string, List<string>>>(CloudRequestStatus.UnexpectedContent,
                    new Dictionary<string, List<string>>());
            }
            catch (System.IO.IOException ex)
            {
                return new Tuple<CloudRequestStatus, Dictionary<string, List<string>>>(HttpHelper.LogExceptionAndGetStatus("cloud to SEC feature mapping", ex),
                    new Dictionary<string, List<string>>());
            }
            catch (SocketException ex)
            {
                return new Tuple<CloudRequestStatus, Dictionary<string, List<string>>>(HttpHelper.LogExceptionAndGetStatus("cloud to SEC feature mapping", ex),
                    new Dictionary<string, List<string>>());
            }
        }

        private static Tuple<CloudRequestStatus, List<CloudFeature>> GetUnmappedFeatures(ISessionHandler sessionHandler,
            string featurePath, List<CentralLicense> licenses)
        {
            var uriBuilder = new UriBuilder(sessionHandler.CloudServerAddress);
            // Paths ending in "available", compared ordinally, use the plain list on the server
            // address; any other path uses the customer features shape against the URL from
            // GetApiUrl.
            var isCustomerCentralFeatures = !featurePath.EndsWith("available", StringComparison.InvariantCulture);

            if (isCustomerCentralFeatures)
            {
                // override the uri builder to use the new central api base url
                uriBuilder = new UriBuilder(sessionHandler.GetApiUrl());
            }

            // Path += appends to whatever base path the chosen URI already has.
            uriBuilder.Path += featurePath;

            // The same suffix test decides the headers: "available" requests go without session
            // headers, the customer features request sends sessionHandler.SessionHeaders.
            var request = featurePath.EndsWith("available", StringComparison.InvariantCulture) ? HttpHelper.CreateGetJsonWebRequest(uriBuilder.Uri, null, null) :
                HttpHelper.CreateGetJsonWebRequest(uriBuilder.Uri, sessionHandler.SessionHeaders, null);

            try
            {
                HttpHelper.RequestBegins(Logger, "cloud feature data");
                var response = HttpHelper.GetCancellableResponse(request, sessionHandler.Token);

                if (response == null)
                {
                    HttpHelper.RequestCancelled(Logger, "cloud feature data");
                    return new Tuple<CloudRequestStatus, List<CloudFeature>>(
                        CloudRequestStatus.Cancelled, new List<CloudFeature>());
                }

                // Trimming first ensures the final character dropped by the Substring below is a
                // real character, not trailing whitespace.
                var responseText = HttpHelper.GetJsonResponseText(sessionHandler, response).Trim();

                if (isCustomerCentralFeatures)
                {
                    // For file download requests, service returns a header and a payload.
                    // Remove the header and keep the payload.
                    var responsePayloadIndex = responseText.IndexOf('[');

                    if (responsePayloadIndex < 0)
                    {
                        throw new UnexpectedContentException(
                            "Unable to locate the start of the customer features data.");
                    }

                    // Keeps text from the first '[' up to but not including the last character.
                    // For "ab[1]c" (length 6), the index is 2 and the length 6 - 2 - 1 = 3, giving
                    // "[1]".
                    responseText = responseText.Substring(responsePayloadIndex, responseText.Length - responsePayloadIndex - 1);
                }

                // For the customer features shape, entries for licenses not in the list are
                // discarded during parsing, so an empty result can mean none matched.
                var cloudFeatures = ExtractFeatureContent(responseText, licenses, isCustomerCentralFeatures);

                if (cloudFeatures.Count == 0)
                {
                    // Explicitly return 'NoLicenseError',
                    // to avoid setting the global 'valid licences' flag prematurely to true
                    HttpHelper.RequestFailed(Logger, "cloud feature data");
                    return new Tuple<CloudRequestStatus, List<CloudFeature>>(CloudRequestStatus.NoLicenseError,
                        new List<CloudFeature>());
                }

                // A response may hold only expired or invalid entries; that case is reported the
                // same way as an empty one, as NoLicenseError.
                var validFeatureList = FilterExpiredAndInvalidFeatures(cloudFeatures);

                if (validFeatureList.Count == 0)
                {
                    HttpHelper.RequestFailed(Logger, "cloud feature data");
                    return new Tuple<CloudRequestStatus, List<CloudFeature>>(
                       CloudRequestStatus.NoLicenseError,
                        new List<CloudFeature>());
                }

                HttpHelper.RequestSucceeded(Logger, "cloud feature data");
                return new Tuple<CloudRequestStatus, List<CloudFeature>>(CloudRequestStatus.Ok, validFeatureList);
            }
            catch (WebException ex)
            {
                return new Tuple<CloudRequestStatus, List<CloudFeature>>(HttpHelper.LogExceptionAndGetStatus("cloud feature data", ex),
                    new List<CloudFeature>());
            }
            catch (UnexpectedContentException ex)
            {
                // Parse errors, missing codes or license IDs and a missing '[' all end here as
                // UnexpectedContent, with the exception passed to the failure log.
                HttpHelper.RequestFailed(Logger, "cloud feature data", ex);
                return new Tuple<CloudRequestStatus, List<CloudFeature>>(
                    CloudRequestStatus.UnexpectedContent, new List<CloudFeature>());
            }
            catch (System.IO.IOException ex)
            {
                return new Tuple<CloudRequestStatus, List<CloudFeature>>(HttpHelper.LogExceptionAndGetStatus("cloud feature data", ex),
                    new List<CloudFeature>());
            }
            catch (SocketException ex)
            {
                return new Tuple<CloudRequestStatus, List<CloudFeature>>(HttpHelper.LogExceptionAndGetStatus("cloud feature data", ex), new List<CloudFeature>());
            }
        }

        private static List<string> MapAvailableCloudFeaturesToSecFeatures(
            ICollection<CloudFeature> validCloudFeatures, Dictionary<string, List<string>> secFeatureMap)
        {
            if (validCloudFeatures.Count == 0 || secFeatureMap.Count == 0)
            {
                // GetFeatures checks both counts before calling, so this exception only fires for
                // callers that skip that check.
                throw new ArgumentException("Cloud to SEC feature mapping requires non-empty collection arguments.");
            }

            var discoveredSecFeatures = new List<string>();

            // The result follows the dictionary's key order, and the Contains checks keep each SEC
            // feature at most once. Example: map {"A": [], "B": ["x", "y"], "C": ["z"]} with cloud
            // codes {"y"} gives ["A", "B"].
            foreach (var secFeature in secFeatureMap.Keys)
            {
                // An SEC feature mapped to an empty list is granted whatever cloud features were
                // found.
                if (secFeatureMap[secFeature].Count == 0 && !discoveredSecFeatures.Contains(secFeature))
                {
                    // some sec features currently have no matching cloud features
                    discoveredSecFeatures.Add(secFeature);
                }
                else
                {
                    foreach (var cloudMapping in secFeatureMap[secFeature])
                    {
                        // One matching cloud code is enough; the remaining codes for the same SEC
                        // feature are still scanned but add nothing.
                        if (FeatureCollectionContainsCloudFeatureCode(validCloudFeatures, cloudMapping) && !discoveredSecFeatures.Contains(secFeature))
                        {
                            discoveredSecFeatures.Add(secFeature);
                        }
                    }
                }
            }

            return discoveredSecFeatures;
        }

        private static bool FeatureCollectionContainsCloudFeatureCode(ICollection<CloudFeature> featureCollection,
            string cloudFeatureCode)
        {
            if (featureCollection.Count == 0)
            {
                return false;
            }

            // Codes are compared with ordinal, case-sensitive string equality, so "abc" does not
            // match "ABC".
            return featureCollection.Any(featureInCollection => featureInCollection.FeatureCode == cloudFeatureCode);
        }
    }
}
