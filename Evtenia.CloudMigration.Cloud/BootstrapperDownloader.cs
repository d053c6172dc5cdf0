/*
 * Fetches a platform's bootstrapper installer and its checksum from the cloud API, and turns the
 * exceptions it catches into a CloudRequestStatus. The checksum path makes one JSON call to the
 * hashes endpoint and picks out the platform's entry. The download path makes two calls in order.
 * First, a JSON call to the agent locations endpoint finds the platform's URL. Then that URL is
 * fetched as raw octets, and the filename is taken from Content-Disposition. Private helpers log a
 * failure and rethrow, so the public method chooses the status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using Evtenia.CloudMigration.Cloud.ResponseObjects;

namespace Evtenia.CloudMigration.Cloud
{
    internal static class BootstrapperDownloader
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <returns>Appropriate CloudRequestStatus value.</returns>
        internal static CloudRequestStatus GetBootStrapperChecksum(
            ISessionHandler session,
            Platform platform,
            out string checksum)
        {
            // This summary text is reused in every log line and status conversion for this
            // request.
            var summary = String.Format("cloud endpoint bootstrapper checksum for {0}", platform);
            // The out value is set first so it is defined on every return path, including
            // NoSession and failures.
            checksum = null;

            // Returns without logging and before any request is built.
            if (!session.Connected())
            {
                return CloudRequestStatus.NoSession;
            }

            try
            {
                var builder = new UriBuilder(session.GetApiUrl());
                // The endpoint path is appended to whatever path the API URL already carries.
                builder.Path += ApiParts.CentralApiDownloadHashes;
                var request = HttpHelper.CreateGetJsonWebRequest(builder.Uri, session.SessionHeaders);

                HttpHelper.RequestBegins(Logger, summary);
                var responseBody = HttpHelper.GetCancellableResponse(request, session.Token);
                // Null here only means the session token fired while waiting.
                if (responseBody == null)
                {
                    HttpHelper.RequestCancelled(Logger, summary);
                    return CloudRequestStatus.Cancelled;
                }
                // A platform missing from the checksum response raises KeyNotFoundException, which
                // is reported as UnexpectedContent below.
                checksum = GetChecksums(session, responseBody)[platform];
                HttpHelper.RequestSucceeded(Logger, summary);
                return CloudRequestStatus.Ok;
            }
            catch (WebException exception)
            {
                // The HTTP code or web status decides the result, for example 429 gives
                // TooManyRequests and 502 gives CannotConnect.
                return HttpHelper.LogExceptionAndGetStatus(summary, exception);
            }
            catch (UnexpectedContentException exception)
            {
                HttpHelper.RequestFailed(Logger, summary, exception);
                return CloudRequestStatus.UnexpectedContent;
            }
            catch (KeyNotFoundException exception)
            {
                HttpHelper.RequestFailed(Logger, summary, exception);
                return CloudRequestStatus.UnexpectedContent;
            }
            catch (IOException exception)
            {
                // IOException and SocketException are both reported as ConnectionLost.
                return HttpHelper.LogExceptionAndGetStatus(summary, exception);
            }
            catch (SocketException exception)
            {
                return HttpHelper.LogExceptionAndGetStatus(summary, exception);
            }
        }

        /// <returns>Appropriate CloudRequestStatus value.</returns>
        internal static CloudRequestStatus DownloadBootstrapper(ISessionHandler session, Platform platform, out string filename, out byte[] contents)
        {
            var summary = String.Format("cloud endpoint bootstrapper for {0}", platform);
            // Both outputs stay null on every path except success.
            filename = null;
            contents = null;

            try
            {
                // Null means there is no session, no API URL, or the lookup was cancelled. All
                // three are reported as Cancelled.
                Uri downloadUri = GetDownloadUri(session, platform);
                if (downloadUri == null)
                {
                    HttpHelper.RequestCancelled(Logger, summary);
                    return CloudRequestStatus.Cancelled;
                }
                // The installer download sends no session headers, so it relies on the URL that
                // the locations call returns.
                var webRequest = HttpHelper.CreateWebRequest(downloadUri, HttpHelper.HttpGet, null, HttpHelper.OctetsMediaType);
                // This log comes after the locations request has already finished.
                HttpHelper.RequestBegins(Logger, summary);

                // The same session token governs both the locations request and this download.
                var responseBody = HttpHelper.GetCancellableResponse(webRequest, session.Token);
                if (responseBody == null)
                {
                    HttpHelper.RequestCancelled(Logger, summary);
                    return CloudRequestStatus.Cancelled;
                }
                // Empty string when no Content-Disposition filename is found.
                filename = HttpHelper.GetFilename(responseBody);
                // Reads the bytes only if the type is exactly application/octet-stream and the
                // length in KB is within MaxBinaryContentLength.
                contents = HttpHelper.GetResponseOctets(session, responseBody);
                HttpHelper.RequestSucceeded(Logger, summary);
                return CloudRequestStatus.Ok;
            }
            catch (WebException exception)
            {
                // A WebException from the locations call also lands here after GetDownloadUri has
                // logged and rethrown it, so it is logged twice.
                return HttpHelper.LogExceptionAndGetStatus(summary, exception);
            }
            catch (UnexpectedContentException)
            {
                // Unlike the checksum path, the exception is not included in this log.
                HttpHelper.RequestFailed(Logger, summary);
                return CloudRequestStatus.UnexpectedContent;
            }
            catch (KeyNotFoundException exception)
            {
                // Raised by GetDownloadUri when the locations response has no entry for the
                // platform.
                HttpHelper.RequestFailed(Logger, summary, exception);
                return CloudRequestStatus.UnexpectedContent;
            }
            catch (IOException exception)
            {
                return HttpHelper.LogExceptionAndGetStatus(summary, exception);
            }
            catch (SocketException exception)
            {
                return HttpHelper.LogExceptionAndGetStatus(summary, exception);
            }
        }

        /// <summary>
        /// Holds one platform's entry from the locations response. GetDownloadUri reads
        /// DownloadLocation from it.
        /// </summary>
        private struct BootstrapperDownloadInfo
        {
            public Uri DownloadLocation { get; set; }
            public bool IsBeta { get; set; }
        }

        /// <summary>
        /// Returns the platform's installer URL, or null on no session, no API URL or cancellation.
        /// Other failures propagate to DownloadBootstrapper.
        /// </summary>
        private static Uri GetDownloadUri(ISessionHandler session, Platform platform)
        {
            var summary = String.Format("cloud endpoint bootstrapper for {0} download location", platform);

            Uri apiUrl = session.GetApiUrl();
            // The API URL is read before the connection check. Returning null makes the caller
            // report a cancellation.
            if (!session.Connected() || apiUrl == null)
                return null;

            try
            {
                var builder = new UriBuilder(apiUrl);
                builder.Path += ApiParts.CentralApiDeploymentAgentLocations;
                // The query is replaced, not appended, so any query on the API URL is dropped.
                builder.Query = ApiParts.DownloadLocationsQuery;
                var request = HttpHelper.CreateGetJsonWebRequest(builder.Uri, session.SessionHeaders);

                HttpHelper.RequestBegins(Logger, summary);
                var responseBody = HttpHelper.GetCancellableResponse(request, session.Token);
                if (responseBody == null)
                {
                    HttpHelper.RequestCancelled(Logger, summary);
                    return null;
                }
                // Throws UnexpectedContentException on a wrong content type, oversized text or
                // unparsable JSON.
                var locations = GetDownloadLocations(session, responseBody);
                // Success is logged before the platform lookup, so a missing platform still shows
                // this request as succeeded.
                HttpHelper.RequestSucceeded(Logger, summary);

                // Throws KeyNotFoundException if the platform is absent, which DownloadBootstrapper
                // reports as UnexpectedContent.
                return locations[platform].DownloadLocation;
            }
            catch (WebException)
            {
                // Rethrowing with throw keeps the stack trace and leaves the status choice to the
                // caller's catch blocks.
                HttpHelper.RequestFailed(Logger, summary);
                throw;
            }
            catch (UnexpectedContentException)
            {
                HttpHelper.RequestFailed(Logger, summary);
                throw;
            }
            catch (IOException)
            {
                HttpHelper.RequestFailed(Logger, summary);
                throw;
            }
        }

        /// <summary>
        /// Builds a platform-to-checksum map from the hashes JSON. GetJsonResponseText checks the
        /// content type and size before deserializing.
        /// </summary>
        private static Dictionary<Platform, string> GetChecksums(ISessionHandler session, HttpWebResponse responseBody)
        {
            string responseText = HttpHelper.GetJsonResponseText(session, responseBody);

            DownloadHashes deserializedResponse;
            try
            {
                deserializedResponse = JsonConvert.DeserializeObject<DownloadHashes>(responseText);
            }
            catch (Exception e)
            {
                // Any deserialization failure is wrapped so callers report it as
                // UnexpectedContent.
                throw new UnexpectedContentException("Failed to deserialize JSON response.", e);
            }
            // A JSON body of null deserializes to null, and the null-conditional chains below then
            // leave this map empty.
            Dictionary<Platform, string> checksums = new Dictionary<Platform, string>();

            // Blank or whitespace checksums are left out instead of stored, so a lookup for that
            // platform fails later.
            var windowsChecksum = deserializedResponse?.Hashes?.Business?.WindowsThinInstaller;
            if (!string.IsNullOrWhiteSpace(windowsChecksum))
                checksums.Add(Platform.Windows, windowsChecksum);

            var macChecksum = deserializedResponse?.Hashes?.Business?.Mac;
            if (!string.IsNullOrWhiteSpace(macChecksum))
                checksums.Add(Platform.macOS, macChecksum);

            return checksums;
        }
        /// <summary>
        /// Builds a platform-to-location map by matching entries on exact, case-sensitive platform
        /// labels.
        /// </summary>
        private static Dictionary<Platform, BootstrapperDownloadInfo> GetDownloadLocations(ISessionHandler session, HttpWebResponse responseBody)
        {
            string responseText = HttpHelper.GetJsonResponseText(session, responseBody);

            DeploymentAgentLocations deserializedResponse;
            try
            {
                deserializedResponse = JsonConvert.DeserializeObject<DeploymentAgentLocations>(responseText);
            }
            catch (Exception e)
            {
                throw new UnexpectedContentException("Failed to deserialize JSON response.", e);
            }
            Dictionary<Platform, BootstrapperDownloadInfo> downloadInfo = new Dictionary<Platform, BootstrapperDownloadInfo>();

            // SingleOrDefault throws InvalidOperationException if two entries share a platform
            // label. That falls outside the UnexpectedContentException wrapping.
            var windowsDownload = deserializedResponse?.InstallerInfo?.SingleOrDefault(x => x?.Platform == "Windows Thin Installer");
            // A Url that is not an absolute URI makes the Uri constructor throw
            // UriFormatException.
            if (windowsDownload != null && !string.IsNullOrWhiteSpace(windowsDownload?.Url))
                downloadInfo.Add(Platform.Windows,
                    new BootstrapperDownloadInfo
                    {
                        DownloadLocation = new Uri(windowsDownload.Url),
                        IsBeta = windowsDownload.Beta
                    });

            var macDownload = deserializedResponse?.InstallerInfo?.SingleOrDefault(x => x?.Platform == "Mac OS X");
            if (macDownload != null && !string.IsNullOrWhiteSpace(macDownload?.Url))
                downloadInfo.Add(Platform.macOS,
                    new BootstrapperDownloadInfo
                    {
                        DownloadLocation = new Uri(macDownload.Url),
                        IsBeta = macDownload.Beta
                    });
            // Only the two labels are mapped. Entries with any other label are ignored.
            return downloadInfo;
        }
    }
}
