/*
 * Downloads the cloud endpoint list from the central API in pages and turns each JSON item into a
 * Common.CloudEndpoint. GetCloudEndpoints drives the paging: it calls GetEndpointData with a
 * growing offset, each call wrapped in the retry helper, until the item count reaches the server's
 * filtered total. GetEndpointData builds the URL with GetEndpointDataUrl, performs a cancellable
 * GET with the session headers and maps exceptions to CloudRequestStatus values.
 * ProcessEndpointJson deserializes each page and ExtractCloudEndpoint validates each item.
 * CompareParsedValues and LocateJsonStringBoundaries are independent string helpers.
 */
using log4net;
using Newtonsoft.Json;
using Evtenia.CloudMigration.Cloud.ResponseObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Endpoint = Evtenia.CloudMigration.Common.CloudEndpoint;

namespace Evtenia.CloudMigration.Cloud
{
    internal static class EndpointDataDownloader
    {
        static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Overlap for incremental requests: a since value of 12:00 is sent as 11:45, so endpoints
        /// changed close to the previous fetch time are returned again rather than missed.
        /// </summary>
        static readonly TimeSpan TimeOffset = new TimeSpan(0, 15, 0);

        internal static CloudRequestStatus GetCloudEndpoints(ISessionHandler sessionHandler, DateTime since, out List<Endpoint> endpoints)
        {
            // endpoints accumulates the result across pages; parsedEndpoints and the two counters
            // are captured by the lambdas and overwritten by each page request.
            endpoints = new List<Endpoint>();
            List<Endpoint> parsedEndpoints = new List<Endpoint>();
            int numberOfParsedEndpoints = 0;
            int totalNumberOfEndpoints = 0;

            CloudRequestStatus returnValue = HttpHelper.DoOperationAndRetryIfTooManyRequests(() =>
            {
                var status = GetEndpointData(sessionHandler, since, 0, out parsedEndpoints, out numberOfParsedEndpoints, out totalNumberOfEndpoints);
                if (status != CloudRequestStatus.Ok)
                {
                    throw new CentralApiCallException(status);
                }
            });

            if (returnValue != CloudRequestStatus.Ok)
            {
                return returnValue;
            }

            // An empty first page, or one reporting zero items, ends the download successfully
            // with no endpoints.
            if (parsedEndpoints == null || parsedEndpoints.Count == 0 || numberOfParsedEndpoints < 1)
            {
                return CloudRequestStatus.Ok;
            }

            endpoints.AddRange(parsedEndpoints);
            var totalNumberOfParsedEndpoints = numberOfParsedEndpoints;

            // totalNumberOfEndpoints is reread from every page, so the loop follows the latest
            // filtered total. Example: with a total of 250 and pages of 100 items, offsets 100 and
            // 200 are requested after the first page, and the loop stops once 250 items have been
            // counted.
            while (totalNumberOfParsedEndpoints < totalNumberOfEndpoints)
            {
                returnValue = HttpHelper.DoOperationAndRetryIfTooManyRequests(() =>
                {
                    var status = GetEndpointData(sessionHandler, since, totalNumberOfParsedEndpoints, out parsedEndpoints, out numberOfParsedEndpoints, out totalNumberOfEndpoints);
                    if (status != CloudRequestStatus.Ok)
                    {
                        throw new CentralApiCallException(status);
                    }
                });

                // A failure on a later page returns that status, while endpoints keeps the pages
                // already added.
                if (returnValue != CloudRequestStatus.Ok)
                {
                    return returnValue;
                }

                // A page of zero items would not advance the offset, so it ends paging, as an
                // empty first page does.
                if (numberOfParsedEndpoints < 1)
                {
                    break;
                }

                endpoints.AddRange(parsedEndpoints);
                // Advances by the item count of the page, including skipped items, so the offset
                // tracks server rows rather than kept endpoints.
                totalNumberOfParsedEndpoints += numberOfParsedEndpoints;
            }

            return CloudRequestStatus.Ok;
        }

        /// <summary>
        /// Fetches one page starting at offset and reports the kept endpoints, the page's item
        /// count and the server's filtered total. Failures are returned as statuses, not thrown. A
        /// null response is logged as cancellation and returns Cancelled; WebException, IOException
        /// and SocketException go through HttpHelper.LogExceptionAndGetStatus; content problems
        /// return UnexpectedContent.
        /// </summary>
        internal static CloudRequestStatus GetEndpointData(
            ISessionHandler sessionHandler,
            DateTime since,
            int offset,
            out List<Endpoint> endpoints,
            out int numberOfParsedEndpoints,
            out int totalNumberOfEndpoints)
        {
            if (since != DateTime.MinValue)
            {
                // since is a by-value copy, so each page call shifts the caller's original time by
                // the same 15 minutes instead of compounding; DateTime.MinValue is left alone
                // because subtracting from it would throw.
                since -= TimeOffset;
            }
            
            endpoints = null;

            numberOfParsedEndpoints = 0;
            totalNumberOfEndpoints = 0;

            try
            {
                // Checked on every page request, so a session lost partway through paging ends
                // with NoSession; a missing API URL is treated the same way.
                var apiUrl = sessionHandler.GetApiUrl();
                if (!sessionHandler.Connected() || apiUrl == null)
                {
                    return CloudRequestStatus.NoSession;
                }

                HttpWebRequest request = HttpHelper.CreateGetJsonWebRequest(GetEndpointDataUrl(apiUrl, since, offset),
                                                                          sessionHandler.SessionHeaders,
                                                                          null);
                HttpHelper.RequestBegins(Logger, "endpoint data");

                HttpWebResponse response = HttpHelper.GetCancellableResponse(request, sessionHandler.Token);
                if (response == null)
                {
                    HttpHelper.RequestCancelled(Logger, "endpoint data");
                    return CloudRequestStatus.Cancelled;
                }

                ProcessEndpointJson(HttpHelper.GetJsonResponseText(sessionHandler, response),
                                    out endpoints,
                                    out numberOfParsedEndpoints,
                                    out totalNumberOfEndpoints);

                HttpHelper.RequestSucceeded(Logger, "endpoint data");

                return CloudRequestStatus.Ok;
            }
            catch (WebException ex)
            {
                return HttpHelper.LogExceptionAndGetStatus("endpoint data", ex);
            }
            catch (UnexpectedContentException ex)
            {
                HttpHelper.RequestFailed(Logger, "endpoint data", ex);
                return CloudRequestStatus.UnexpectedContent;
            }
            catch (IOException ex)
            {
                return HttpHelper.LogExceptionAndGetStatus("endpoint data", ex);
            }
            catch (SocketException ex)
            {
                return HttpHelper.LogExceptionAndGetStatus("endpoint data", ex);
            }
        }

        /// <summary>
        /// Builds the page URL from the session's API base, keeping its scheme, host and port.
        /// </summary>
        internal static Uri GetEndpointDataUrl(Uri apiUrl, DateTime since, int offset)
        {
            // Seconds since the Unix epoch, truncated to int; e.g. 1970-01-02 00:00 gives
            // since=86400. Kind is not considered, so a local time is treated as if it were UTC.
            // DateTime.MinValue (full fetch) gives since=0, which asks for all endpoints.
            var seconds = since == DateTime.MinValue ? 0 : (int)since.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

            // The endpoints path part is appended to the base path instead of replacing it, and
            // the query is replaced entirely, so any query on apiUrl is dropped.
            var endpointDataUrl = new UriBuilder(apiUrl)
            {
                Path = apiUrl.AbsolutePath + ApiParts.CentralApiEndpoints,
                Query = $"since={seconds}&offset={offset}"
            };
 
            return endpointDataUrl.Uri;
        }
        
        /// <summary>
        /// Deserializes one page into Endpoints and converts each item; a JSON error or a missing
        /// item list throws UnexpectedContentException.
        /// </summary>
        internal static void ProcessEndpointJson(string content, out List<Endpoint> endpoints, out int numberOfParsedEndpoints, out int totalNumberOfEndpoints)
        {
            Endpoints downloadedEndpoints;

            try
            {
                downloadedEndpoints = JsonConvert.DeserializeObject<Endpoints>(content);
            }
            catch (Exception ex)
            {
                throw new UnexpectedContentException("Failed to deserialize JSON response.", ex);
            }

            if (downloadedEndpoints?.Items == null)
            {
                throw new UnexpectedContentException("Missing endpoint data.");
            }
            
            var numberOfEndpointsCouldNotBeParsed = 0;
            List<Endpoint> parsedEndpoints = new List<Endpoint>();
            foreach (Item item in downloadedEndpoints.Items)
            {
                Endpoint parsedEndpoint = ExtractCloudEndpoint(item);
                if (parsedEndpoint == null)
                {
                    numberOfEndpointsCouldNotBeParsed++;
                } else
                {
                    parsedEndpoints.Add(parsedEndpoint);
                }
            }
            endpoints = parsedEndpoints;
            // Counts every item returned, including those ExtractCloudEndpoint rejected, and takes
            // the total from the response's Filtered field; the caller uses these to step the
            // offset and decide when to stop.
            numberOfParsedEndpoints = downloadedEndpoints.Items.Count;
            totalNumberOfEndpoints = downloadedEndpoints.Filtered;

            // The out values are already set, but a single rejected item still fails the whole
            // page: GetEndpointData catches the exception and reports UnexpectedContent.
            if (numberOfEndpointsCouldNotBeParsed > 0)
            {
                Logger.ErrorFormat(
                    $"Failed to parse {numberOfEndpointsCouldNotBeParsed} endpoint entries.");

                throw new UnexpectedContentException("Parsing errors have been encountered.");
            }
        }
        
        /// <summary>
        /// Returns null when the item has no usable name or cloud id; a missing machine id or
        /// domain name is logged and replaced with an empty string.
        /// </summary>
        internal static Endpoint ExtractCloudEndpoint(Item endpoint)
        {
            string name = endpoint?.Name;
            string cloudId = endpoint?.Id;
            string machineId = endpoint?.MachineId;
            string domainName = endpoint?.Info?.DomainName;
            
            if (string.IsNullOrWhiteSpace(name))
            {
                Logger.Info("Cloud endpoint does not have a name - ignoring endpoint.");
                return null;
            }

            if (string.IsNullOrWhiteSpace(cloudId))
            {
                Logger.Info("Cloud endpoint " + name +
                            " does not have a cloud id - ignoring endpoint.");
                return null;
            }

            if (string.IsNullOrWhiteSpace(machineId))
            {
                Logger.Info("Cloud endpoint " + name +
                            " does not have a machine_id.");
                machineId = string.Empty;
            }

            if (string.IsNullOrWhiteSpace(domainName))
            {
                Logger.Info("Cloud endpoint " + name +
                            " does not have a domain_name.");
                domainName = string.Empty;
            }

            DateTime lastSuccessfulUpdate;
            DateTime lastRegisteredAt;

            try
            {
                // The value is read as milliseconds since the Unix epoch, and padding to 13 digits
                // scales a shorter value: the 10-digit seconds value 1000000000 becomes
                // 1000000000000 ms, the same instant. A missing status or value makes parsing
                // throw, and the date falls back to DateTime.MinValue.
                var rawDate = endpoint?.Status?.LastSuccessfulUpdate.PadRight(13, '0');

                lastSuccessfulUpdate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)
                                       .AddMilliseconds(double.Parse(rawDate));
            }
            catch (Exception)
            {
                Logger.Debug("Couldn't parse last_successful_update, param was: " + (endpoint?.Status?.LastSuccessfulUpdate ?? "null"));
                lastSuccessfulUpdate = DateTime.MinValue;
            }

            try
            {
                // DateTime.Parse reads text without an offset as unspecified, which
                // ToUniversalTime treats as local time; a null or unparsable value falls back to
                // DateTime.MinValue.
                lastRegisteredAt = DateTime.Parse(endpoint?.LastRegisteredAt).ToUniversalTime();
            }
            catch (Exception)
            {
                Logger.Debug("Couldn't parse last_registered_at, param was: " + (endpoint?.LastRegisteredAt ?? "null"));
                lastRegisteredAt = DateTime.MinValue;
            }

            // These fields are not read from the item and always get fixed defaults.
            var healthStatus = 0;
            var ipAddress = string.Empty;
            string macAddress = string.Empty;
            var os = string.Empty;
            var platformEnum = Common.PlatformGroup.Unknown;
            var release = string.Empty;
            var lastReportedAt = DateTime.MinValue;
            var status = string.Empty;

            return new Endpoint(healthStatus, name, domainName,
                                        ipAddress, macAddress, os,
                                        platformEnum, release, machineId,
                                        cloudId, lastReportedAt,
                                        status, lastSuccessfulUpdate,
                                        lastRegisteredAt);
        }

        /// <summary>
        /// Treats null, empty and any casing of n/a as the same empty value, then compares
        /// ordinally: "N/A" and null are equal, while "abc" and "ABC" are not.
        /// </summary>
        internal static bool CompareParsedValues(string value1, string value2)
        {
            // empty or n/a
            string left = value1;
            if (string.IsNullOrEmpty(value1) || value1.ToLowerInvariant() == "n/a")
            {
                left = string.Empty;
            }
            string right = value2;
            if (string.IsNullOrEmpty(value2) || value2.ToLowerInvariant() == "n/a")
            {
                right = string.Empty;
            }
            return left == right;
        }

        /// <summary>
        /// Returns the index of the first opening brace and of the last closing brace after it:
        /// xx{"a":1}yy gives (2, 8). With no opening brace the start stays 0. With no closing brace
        /// after the start, which includes empty content, it throws UnexpectedContentException.
        /// </summary>
        internal static Tuple<int, int> LocateJsonStringBoundaries(string content)
        {
            var start = 0;
            for (var i = 0; i < content.Length; i++)
            {
                if (content[i] == '{')
                {
                    start = i;
                    break;
                }
            }

            for (var i = content.Length - 1; i > start; i--)
            {
                if (content[i] == '}')
                {
                    return new Tuple<int, int>(start, i);
                }
            }

            throw new UnexpectedContentException("Cannot locate JSON contents.");
        }
    }

}
