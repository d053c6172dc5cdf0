/*
 * Downloads a JSON document from a fixed address and turns it into MtcMetadata.
 * DownloadMtcMetadata performs a cancellable GET without session headers and uses the session only
 * for its cancellation token and for reading the response. It then passes the text to
 * ExtractLatestVersionFromJson. Cancellation, and network, IO, socket and unexpected-content
 * failures, are logged and yield null.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using JetBrains.Annotations;
using log4net;
using Newtonsoft.Json;
using Evtenia.CloudMigration.Cloud.ResponseObjects;
using System.Text.RegularExpressions;

namespace Evtenia.CloudMigration.Cloud
{
    /// <summary>
    ///     Downloads and returns the highest available product version.
    /// </summary>
    public class MtcVersionInfoDownloader : IMtcVersionInfoDownloader
    {
        /// <summary>
        /// Required prefix for an accepted download URL; it ends in a slash, so a host that only
        /// begins with the same name does not match.
        /// </summary>
        private const string WW_EVTENIA_COM = "https://www.evtenia.com/";

        private readonly Uri address;

        /// <param name="addressOfFile">Address where to download version info JSON file.</param>
        public MtcVersionInfoDownloader(Uri addressOfFile)
        {
            // Rejecting null here means address is always set when requests are made.
            if (addressOfFile == null)
                throw new NullReferenceException(nameof(addressOfFile));
            address = addressOfFile;
        }

        /// <summary>
        ///     Downloads the JSON file containing the MTC metadata for the latest version.
        /// </summary>
        /// <param name="session">The session to use to talk to the migration service</param>
        /// <returns>Metadata containing the latest MTC version info.</returns>
        [CanBeNull]
        public MtcMetadata DownloadMtcMetadata(ISessionHandler session)
        {
            HttpWebRequest request = HttpHelper.CreateGetJsonWebRequest(address, null, null);
            try
            {
                HttpHelper.RequestBegins(Logger, "metadata");
                HttpWebResponse response = HttpHelper.GetCancellableResponse(request, session.Token);
                if (response == null)
                {
                    HttpHelper.RequestCancelled(Logger, "metadata");
                    return null;
                }

                MtcMetadata latestVersionInfo =
                    ExtractLatestVersionFromJson(HttpHelper.GetJsonResponseText(session, response));
                HttpHelper.RequestSucceeded(Logger, "metadata");
                return latestVersionInfo;
            }
            catch (WebException e)
            {
                // The status from HttpHelper is only used for logging; the method falls through to
                // return null.
                HttpHelper.LogExceptionAndGetStatus("metadata", e);
            }
            catch (UnexpectedContentException)
            {
                HttpHelper.RequestFailed(Logger, "metadata");
            }
            catch (IOException e)
            {
                HttpHelper.LogExceptionAndGetStatus("metadata", e);
            }
            catch (SocketException e)
            {
                HttpHelper.LogExceptionAndGetStatus("metadata", e);
            }

            return null;
        }

        /// <summary>
        /// Parses the metadata text and returns null only when the JSON itself cannot be
        /// deserialized. Otherwise each field is parsed on its own and left null if that fails.
        /// </summary>
        internal static MtcMetadata ExtractLatestVersionFromJson(string jsonContent)
        {
            // Any two quote characters separated only by whitespace, including line breaks, become
            // a quote, comma, space and quote. For example, "1.2" followed by a newline and
            // "downloadUrl" becomes "1.2", "downloadUrl", so adjacent values missing a comma still
            // parse.
            jsonContent = Regex.Replace(jsonContent, "[\"']\\s*[\"']", "\", \"", RegexOptions.Multiline);

            VersionInfo versionInfo;
            try
            {
                versionInfo = JsonConvert.DeserializeObject<VersionInfo>(jsonContent);
            }
            catch (Exception e)
            {
                Logger.ErrorFormat("Unable to parse downloaded metadata file. Exception: {0}", e.Message);
                return null;
            }

            Version latestVersion = null;
            Uri downloadUrl = null;

            try
            {
                // System.Version needs at least two numeric parts, so "2.5" parses but "2" or null
                // throws; the error is logged and latestVersion stays null.
                latestVersion = new Version(versionInfo.LatestVersion);
            }
            catch (Exception e)
            {
                Logger.Error("Unable to construct version info from metadata file content.", e);
            }

            try
            {
                downloadUrl = new Uri(versionInfo.DownloadUrl);
                // The absolute URI is lower-cased before the prefix test, so the match is
                // case-insensitive; a URL outside the prefix leaves downloadUrl null.
                if (!downloadUrl.AbsoluteUri.ToLower().StartsWith(WW_EVTENIA_COM))
                {
                    Logger.Warn("Download URL discarded as it does not link to anything from www.evtenia.com.");
                    downloadUrl = null;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Unable to construct download URL from metadata file content.", e);
            }

            return new MtcMetadata(latestVersion, downloadUrl);
        }

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
