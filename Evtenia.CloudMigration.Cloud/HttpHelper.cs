/*
 * Builds HttpWebRequest objects, checks server certificates, reads response bodies, and turns HTTP
 * failures into CloudRequestStatus values for the cloud client. A caller usually creates a request
 * with CreateWebRequest or CreateGetJsonWebRequest, waits for it with GetCancellableResponse, and
 * then reads the body with one of the Get*Response* readers. Those readers check the content type
 * and the declared length against limits taken from the ISessionHandler. When a request fails,
 * LogExceptionAndGetStatus maps the exception to a status, and IsConnectionProblem classifies that
 * status. The certificate callback writes its verdict to the static FailureReason property, which
 * is shared by every request, so the property holds the result of the most recent validation.
 */
using log4net;
using Newtonsoft.Json;
using Evtenia.CloudMigration.Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Evtenia.CloudMigration.Cloud
{
    public static class HttpHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public const string HttpGet = "GET";
        public const string HttpPost = "POST";
        public const string MediaTypeParameterSeparator = ";";
        public const string SupportedCharsetParameter = "charset=utf-8";
        /// <summary>
        /// This expands to "application/json;charset=utf-8". GetResponseText turns the ";" into an
        /// optional regex group, so a bare "application/json" response is accepted as well.
        /// </summary>
        public const string JsonMediaType = "application/json" + MediaTypeParameterSeparator + SupportedCharsetParameter;
        public const string XmlMediaType = "application/xml" + MediaTypeParameterSeparator + SupportedCharsetParameter;
        public const string HtmlMediaType = "text/html" + MediaTypeParameterSeparator + SupportedCharsetParameter;
        /// <summary>
        /// This has no charset parameter because GetResponseOctets compares the content type to it
        /// by exact, case-sensitive equality.
        /// </summary>
        public const string OctetsMediaType = "application/octet-stream";
        /// <summary>
        /// Only CannotConnect, TimedOut and ConnectionLost map to true. IsConnectionProblem returns
        /// false for any status missing from this table.
        /// </summary>
        private static readonly Dictionary<CloudRequestStatus, bool> CloudRequestStatusConnectionProblemMapping = new Dictionary<CloudRequestStatus, bool>
        {
            {CloudRequestStatus.Ok, false},
            {CloudRequestStatus.NoSession, false},
            {CloudRequestStatus.HttpClientError, false},
            {CloudRequestStatus.Unauthorized, false},
            {CloudRequestStatus.HttpServerError, false},
            {CloudRequestStatus.CannotConnect, true},
            {CloudRequestStatus.TimedOut, true},
            {CloudRequestStatus.InvalidCertificate, false},
            {CloudRequestStatus.UnexpectedContent, false},
            {CloudRequestStatus.UnknownError, false},
            {CloudRequestStatus.ConnectionLost, true},
            {CloudRequestStatus.CertificateValidationError, false},
            {CloudRequestStatus.Cancelled, false},
            {CloudRequestStatus.NoLicenseError, false },
            { CloudRequestStatus.TooManyRequests, false},
            { CloudRequestStatus.InvalidDownloadedRules, false}
        };
        /// <summary>
        /// Records why the last certificate validation rejected the server, or None if it did not.
        /// </summary>
        internal enum VerificationFailureReason
        {
            None,
            InvalidCommonName,
            RemoteCertificateChainErrors,
            OtherErrors,
        }
        /// <summary>
        /// ServerCertificateValidationCallback resets this to None on every call and then may
        /// overwrite it. Read it only after that callback has run for the request of interest.
        /// </summary>
        internal static VerificationFailureReason FailureReason { get; private set; }


        /// <summary>
        /// Gets whether or not a request failed due to a connection problem
        /// </summary>
        public static bool IsConnectionProblem(CloudRequestStatus status)
        {
            bool isConnectionProblem;
            // A status missing from the mapping falls through to false rather than throwing.
            if (CloudRequestStatusConnectionProblemMapping.TryGetValue(status, out isConnectionProblem))
            {
                return isConnectionProblem;
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Content type and Accept are set through their request properties because the generic
        /// header collection refuses those restricted headers. A null argument leaves the framework
        /// default in place.
        /// </summary>
        public static HttpWebRequest CreateWebRequest(Uri requestAddress, string requestMethod, string contentType, string acceptTypes, NameValueCollection otherHeaders = null, CookieCollection cookies = null)
        {
            Logger.Debug("Request address: " + requestAddress.AbsoluteUri);
            var request = (HttpWebRequest) WebRequest.Create(requestAddress);
            request.Method = requestMethod;

            // Cookie support should only be enabled per-request
            request.CookieContainer = new CookieContainer();

            if (contentType != null)
                request.ContentType = contentType;

            if (acceptTypes != null)
                request.Accept = acceptTypes;

            if (otherHeaders != null)
                request.Headers.Add(otherHeaders);

            // Passed cookies can be added only after the fresh container above has been created,
            // since a new request has no container.
            if (cookies != null)
                request.CookieContainer.Add(cookies);
            return request;
        }

        /// <summary>
        /// Sends a GET with no content type and asks for JSON in the Accept header.
        /// </summary>
        public static HttpWebRequest CreateGetJsonWebRequest(Uri requestAddress, NameValueCollection otherHeaders = null, CookieCollection cookies = null)
        {
            return CreateWebRequest(requestAddress, HttpGet, null, JsonMediaType, otherHeaders, cookies);
        }

        /// <summary>
        /// Server certificate validation.
        /// Based on https://support.microsoft.com/en-gb/help/4072555/how-to-add-the-microsoft-windows-secure-root-certification-authority
        /// - Additional check on Common Name.
        /// - Additional log.
        /// </summary>
        public static bool ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors, string domainName, bool enableNameCheck = true)
        {
            // Resetting first keeps a success from reporting the failure reason of an earlier
            // call.
            FailureReason = VerificationFailureReason.None;

            // The sender is not always an HttpWebRequest, so the URI is logged only when the cast
            // succeeds.
            var request = sender as HttpWebRequest;
            if (request != null)
                Logger.Debug(request.RequestUri.ToString());

            Logger.Debug("Server certificate validation:");
            Logger.Debug(Environment.NewLine + certificate);

            Logger.Debug("------- BEGIN CERTIFICATE CHAIN -------");
            foreach (X509ChainElement element in chain.ChainElements)
            {
                Logger.Debug("Subject: " + element.Certificate.Subject + "; Issuer: " + element.Certificate.Issuer + "; Thumbprint: " + element.Certificate.Thumbprint);
            }
            Logger.Debug("------- END CERTIFICATE CHAIN -------");

            // If the certificate cannot be converted, c2 stays null and validCNFound stays false.
            // The signature-algorithm check below is then skipped.
            X509Certificate2 c2 = null;
            bool validCNFound = false;
            try
            {
                c2 = new X509Certificate2(certificate);
                validCNFound = AuthenticodeTools.CertificateNameExpected(c2, domainName, true);
            }
            catch (System.Security.Cryptography.CryptographicException) { validCNFound = false; }

            // The name check runs before sslPolicyErrors is looked at. With checking enabled, a
            // certificate whose chain is fully valid is still rejected when the name check fails.
            // With checking disabled, the name result is ignored.
            if (enableNameCheck && !validCNFound)
            {
                Logger.Error("Certificate is invalid or doesn't appear to belong to Evtenia.");
                FailureReason = VerificationFailureReason.InvalidCommonName;
                return false;
            }

            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                Logger.Debug("No SSL policy errors.");
                return true;
            }

            // An empty friendly name throws instead of returning false. GetStatusAndMessage finds
            // this MtcCertificateException through GetBaseException and reports
            // CertificateValidationError.
            if (c2 != null)
            {
                Logger.Debug("Signature algorithm: " + c2.SignatureAlgorithm.FriendlyName + "; " + c2.SignatureAlgorithm.Value);
                if (String.IsNullOrEmpty(c2.SignatureAlgorithm.FriendlyName))
                {
                    Logger.Error("Certificate signature algorithm is not supported.");
                    throw new MtcCertificateException("Certificate signature algorithm is not supported.");
                }
            }

            // This check and the next one only log. The outcome is decided by the chain-error test
            // that follows.
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
            {
                Logger.Error("Certificate subject (" + certificate.Subject + ") does not match the request address.");
            }
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
            {
                Logger.Error("Remote certificate is not available.");
            }

            // Example: when sslPolicyErrors is only RemoteCertificateNameMismatch, the mismatch is
            // logged, FailureReason becomes OtherErrors, and the method returns false.
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == 0)
            {
                FailureReason = VerificationFailureReason.OtherErrors;
                return false; // Failed for some other (unknown) reason.
            }

            FailureReason = VerificationFailureReason.RemoteCertificateChainErrors;

            Logger.Debug("Checking for remote certificate chain errors.");

            // Log the chain status elements that report an error
            foreach (X509ChainStatus status in chain.ChainStatus.Where(status => status.Status != X509ChainStatusFlags.NoError))
            {
                Logger.Error(String.Format("Certificate chain status: {0}; {1}.", status.Status, status.StatusInformation));
                // PartialChain or UntrustedRoot adds a trust-root message and leaves early. Other
                // statuses keep the loop logging, and the result is false either way.
                if (status.Status == X509ChainStatusFlags.PartialChain || status.Status == X509ChainStatusFlags.UntrustedRoot)
                {
                    Logger.Error("Remote certificate cannot be traced back to a trusted root CA.");
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs the blocking GetResponse through a delegate's BeginInvoke so the wait can also
        /// watch the cancellation token. When the response completes first, EndInvoke rethrows any
        /// WebException from GetResponse to the caller.
        /// </summary>
        public static HttpWebResponse GetCancellableResponse(HttpWebRequest request, CancellationToken token)
        {
            var action = new Func<WebResponse>(request.GetResponse);
            IAsyncResult asyncResult = action.BeginInvoke(null, null);
            // WaitAny returns 1 when the cancellation token fires first. The request is then
            // aborted, a response that still arrived is closed, and null is returned; callers must
            // treat null as cancelled. The result is cast only when the response itself completes.
            var signalledIndex = WaitHandle.WaitAny(new[] { asyncResult.AsyncWaitHandle, token.WaitHandle });
            if (signalledIndex == 1)
            {
                request.Abort();
                try
                {
                    // EndInvoke blocks until the aborted call finishes, so the worker's response
                    // or exception is collected before null is returned.
                    action.EndInvoke(asyncResult)?.Close();
                }
                catch (WebException)
                {
                    // The aborted request ends with RequestCanceled.
                }
                return null;
            }
            return (HttpWebResponse)action.EndInvoke(asyncResult);
        }

        /// <summary>
        /// The regex is built from mediaType. Example: "application/json;charset=utf-8" becomes
        /// "^application/json([ \t]*;[ \t]*charset=utf-8)?$". Under IgnoreCase that matches
        /// "application/json" and "Application/JSON; charset=UTF-8", but not "application/json;
        /// charset=iso-8859-1". The length is compared in whole kibibytes by integer division. For
        /// example, 1048575 bytes gives 1023, and an unknown length of -1 gives 0, which passes.
        /// </summary>
        internal static string GetResponseText(ISessionHandler session, HttpWebResponse responseBody, string mediaType)
        {
            Stream stream = responseBody.GetResponseStream();
            if (stream == null)
                throw new UnexpectedContentException("Missing content.");
            // Any failure in the checks, including a null ContentType reaching Trim, disposes the
            // stream before rethrowing. On success the stream is handed to the StreamReader, which
            // disposes it.
            try
            {
                var regex = "^" + Regex.Replace(mediaType, MediaTypeParameterSeparator, @"([ \t]*;[ \t]*") + ")?$";
                if (!Regex.IsMatch(responseBody.ContentType.Trim(), regex, RegexOptions.IgnoreCase)
                    || responseBody.ContentLength / 1024 > session.MaxTextualContentLength)
                    throw new UnexpectedContentException("Unexpected content type or content too large.");
            }
            catch
            {
                stream.Dispose();
                throw;
            }

            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Only JSON declared as UTF-8, or with no charset at all, passes the type check.
        /// </summary>
        public static string GetJsonResponseText(ISessionHandler session, HttpWebResponse responseBody)
        {
            return GetResponseText(session, responseBody, JsonMediaType);
        }

        internal static string GetXmlResponseText(ISessionHandler session, HttpWebResponse responseBody)
        {
            return GetResponseText(session, responseBody, XmlMediaType);
        }
        internal static string GetHtmlResponseText(ISessionHandler session, HttpWebResponse responseBody)
        {
            return GetResponseText(session, responseBody, HtmlMediaType);
        }

        /// <summary>
        /// The type must equal "application/octet-stream" exactly after trimming, so added
        /// parameters or different casing are rejected. The size limit is MaxBinaryContentLength,
        /// in the same integer-kibibyte units. The using block disposes the stream on every path,
        /// including the throws.
        /// </summary>
        internal static byte[] GetResponseOctets(ISessionHandler session, HttpWebResponse responseBody)
        {
            using (Stream stream = responseBody.GetResponseStream())
            {
                if (stream == null)
                    throw new UnexpectedContentException("Missing content.");
                if (responseBody.ContentType.Trim() != OctetsMediaType
                    || responseBody.ContentLength / 1024 > session.MaxBinaryContentLength)
                    throw new UnexpectedContentException("Unexpected content type or content too large.");
                using (var memoryStream = new MemoryStream())
                {
                    // The whole body is buffered in memory before being returned as one array.
                    stream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }

        /// <summary>
        /// NetworkCredential is used to read the SecureString's plain text. The result is the
        /// Base64 of UTF-8 "user:password", the HTTP Basic credential form. Example: "a" and "b"
        /// give "a:b", which becomes "YTpi".
        /// </summary>
        internal static string ConvertCredentialsToBase64(string username, SecureString password)
        {
            var credentials = new NetworkCredential(username, password);
            var rawCredentials = credentials.UserName + ":" + credentials.Password;
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(rawCredentials));
        }

        internal static string GetFilename(HttpWebResponse responseBody)
        {
            // Headers are scanned by index, and the key is compared with == so only the exact
            // spelling "Content-Disposition" matches. The first header that yields a name wins.
            for (var ix = 0; ix < responseBody.Headers.Count; ++ix)
            {
                if (responseBody.Headers.GetKey(ix) == "Content-Disposition")
                {
                    var filename = GetFilename(responseBody.Headers.Get(ix));
                    if (filename != null)
                        return filename;
                }
            }

            // Returns an empty string when nothing is found, whereas the string overload below
            // returns null.
            return string.Empty;
        }

        /// <summary>
        /// Example: "attachment; filename=report.csv" matches the first pattern and gives
        /// "report.csv". For "attachment; filename="a b.txt"; size=5" the first pattern cannot
        /// start on the quote, so the second pattern gives "a b.txt".
        /// </summary>
        internal static string GetFilename(string headerValue)
        {
            var regexStrings = new List<string>();
            // First attempt to find the first file name in content-disposition
            // filename=some file name.txt<EOL> or
            // filename="some file name.txt"<EOL>
            regexStrings.Add(@"filename=([^""]+)$");
            // Second attempt to find the first file name in content-disposition
            // filename="some file name.txt"[... additional header entries ...]
            regexStrings.Add(@"filename=""([^""]+)""");

            // Breaks the loop if successful name parsing done
            foreach (var regexString in regexStrings)
            {
                // A failed match still has a group 1 with zero captures, so no exception is thrown
                // and the loop moves on to the next pattern.
                var groups = Regex.Match(headerValue, regexString).Groups[1];
                var captures = groups.Captures;
                if (captures.Count >= 1)
                    return captures[0].Value;
            }

            return null;
        }

        /// <summary>
        /// Example: "login" becomes "Login". An empty string makes First() throw
        /// InvalidOperationException, so request summaries must not be empty.
        /// </summary>
        internal static string CapitalizeFirstCharacter(string s)
        {
            // String[1..-1]
            return s.First().ToString(System.Globalization.CultureInfo.InvariantCulture).ToUpper() + s.Substring(1);
        }

        /// <summary>
        /// The log-level convention is that begins logs at Debug, succeeded at Info, and failed or
        /// cancelled at Warn. The StringBuilder is passed as the message object and rendered by
        /// log4net through ToString.
        /// </summary>
        public static void RequestBegins(this ILog logger, string requestSummary)
        {
            var builder = new StringBuilder("Making ");
            builder.Append(requestSummary);
            builder.Append(" request...");
            logger.Debug(builder);
        }

        public static void RequestSucceeded(this ILog logger, string requestSummary)
        {
            var builder = new StringBuilder(CapitalizeFirstCharacter(requestSummary));
            builder.Append(" request succeeded.");
            logger.Info(builder);
        }

        internal static void RequestFailed(this ILog logger, string requestSummary)
        {
            var builder = new StringBuilder(CapitalizeFirstCharacter(requestSummary));
            builder.Append(" request failed!");
            logger.Warn(builder);
        }

        public static void RequestCancelled(this ILog logger, string requestSummary)
        {
            var builder = new StringBuilder(CapitalizeFirstCharacter(requestSummary));
            builder.Append(" request cancelled!");
            logger.Warn(builder);
        }

        /// <summary>
        /// Whether the exception text is appended depends on this class's own Logger debug level,
        /// not on the logger argument's.
        /// </summary>
        public static void RequestFailed(this ILog logger, string requestSummary, Exception e)
        {
            var builder = new StringBuilder(CapitalizeFirstCharacter(requestSummary));
            builder.Append(" request failed");
            if (Logger.IsDebugEnabled)
            {
                builder.Append(", exception: ");
                builder.Append(e);
            }
            else
            {
                builder.Append("!");
            }

            logger.Warn(builder);
        }

        /// <summary>
        /// The order of the checks matters. 401 and 403 become Unauthorized, 502 becomes
        /// CannotConnect before the 5xx range is tested, and 429 becomes TooManyRequests before the
        /// 4xx range. Example: 503 gives HttpServerError, 404 gives HttpClientError, and 302 gives
        /// Ok because anything from 200 up counts. Codes below 200 give UnknownError. A 502
        /// therefore counts as a connection problem in IsConnectionProblem.
        /// </summary>
        internal static CloudRequestStatus ConvertHttpStatusToCloudRequestStatus(HttpStatusCode httpStatus)
        {
            if (httpStatus == HttpStatusCode.Unauthorized || httpStatus == HttpStatusCode.Forbidden)
                return CloudRequestStatus.Unauthorized;
            if (httpStatus == HttpStatusCode.BadGateway)
                return CloudRequestStatus.CannotConnect;
            if (httpStatus == (HttpStatusCode)429)
                return CloudRequestStatus.TooManyRequests;
            if (httpStatus >= HttpStatusCode.InternalServerError)
                return CloudRequestStatus.HttpServerError;
            if (httpStatus >= HttpStatusCode.BadRequest)
                return CloudRequestStatus.HttpClientError;
            if (httpStatus >= HttpStatusCode.OK)
                return CloudRequestStatus.Ok;
            return CloudRequestStatus.UnknownError;
        }

        /// <returns>Request status and log message.</returns>
        internal static Tuple<CloudRequestStatus, string> GetStatusAndMessage(string requestSummary, WebException exception)
        {
            string message;

            if (exception.Status == WebExceptionStatus.ProtocolError)
            {
                // ProtocolError is the status that carries a server response. The cast assumes
                // that response is an HttpWebResponse.
                var httpStatus = ((HttpWebResponse)exception.Response).StatusCode;
                message = string.Format("{0} request failed with HTTP status: {1} ({2})",
                    requestSummary, httpStatus, ((HttpWebResponse)exception.Response).StatusDescription);
                return Tuple.Create(ConvertHttpStatusToCloudRequestStatus(httpStatus), message);
            }

            if (exception.Status == WebExceptionStatus.TrustFailure)
            {
                // Both trust-failure branches log the same text. Only the status differs: a
                // certificate exception thrown by ServerCertificateValidationCallback gives
                // CertificateValidationError, and any other trust failure gives
                // InvalidCertificate.
                if (exception.GetBaseException() is MtcCertificateException)
                {
                    message = string.Format("{0} request failed with status: {1}", requestSummary, WebExceptionStatus.TrustFailure);
                    return Tuple.Create(CloudRequestStatus.CertificateValidationError, message);
                }
                else
                {
                    message = string.Format("{0} request failed with status: {1}", requestSummary, WebExceptionStatus.TrustFailure);
                    return Tuple.Create(CloudRequestStatus.InvalidCertificate, message);
                }
            }

            if (exception.Status == WebExceptionStatus.Timeout)
            {
                message = string.Format("{0} request failed with status: {1}", requestSummary, WebExceptionStatus.Timeout);
                return Tuple.Create(CloudRequestStatus.TimedOut, message);
            }

            // These three statuses include the full exception in the message, and all map to
            // CannotConnect.
            if (exception.Status == WebExceptionStatus.ConnectFailure || exception.Status == WebExceptionStatus.NameResolutionFailure || exception.Status == WebExceptionStatus.SendFailure)
            {
                message = string.Format("{0} request failed with status: {1}. Details: {2}", requestSummary, exception.Status, exception);
                return Tuple.Create(CloudRequestStatus.CannotConnect, message);
            }

            // For statuses not handled above, the base exception is still checked, so a
            // certificate exception wrapped under another status keeps its specific status.
            if (exception.GetBaseException() is MtcCertificateException)
            {
                message = string.Format("{0} request failed with status: {1}", requestSummary, WebExceptionStatus.TrustFailure);
                return Tuple.Create(CloudRequestStatus.CertificateValidationError, message);
            }
            else
            {
                message = string.Format("{0} request failed with status: {1}, exception: {2}",
                requestSummary, exception.Status, exception);
                return Tuple.Create(CloudRequestStatus.UnknownError, message);
            }
        }

        /// <returns>Appropriate CloudRequestStatus value.</returns>
        public static CloudRequestStatus LogExceptionAndGetStatus(string requestSummary, WebException exception)
        {
            // The summary is capitalised before it is formatted into the message. HttpClientError
            // and UnknownError are logged as errors. Every other status, including Unauthorized
            // and server errors, is logged as a warning.
            var tuple = GetStatusAndMessage(CapitalizeFirstCharacter(requestSummary), exception);
            var requestStatus = tuple.Item1;
            var message = tuple.Item2;

            if (requestStatus == CloudRequestStatus.HttpClientError || requestStatus == CloudRequestStatus.UnknownError)
            {
                Logger.Error(message);
            }
            else
            {
                Logger.Warn(message);
            }

            return requestStatus;
        }

        /// <summary>
        /// Logs only the exception message, without capitalising the summary. It always reports
        /// ConnectionLost, which IsConnectionProblem treats as a connection problem.
        /// </summary>
        public static CloudRequestStatus LogExceptionAndGetStatus(string requestSummary, IOException exception)
        {
            Logger.WarnFormat("{0} request failed because connection was lost, exception: {1}",
                requestSummary, exception.Message);
            return CloudRequestStatus.ConnectionLost;
        }

        public static CloudRequestStatus LogExceptionAndGetStatus(string requestSummary, SocketException exception)
        {
            Logger.WarnFormat("{0} request failed because connection was lost, exception: {1}",
                requestSummary, exception.Message);
            return CloudRequestStatus.ConnectionLost;
        }

        /// <summary>
        /// Runs operation up to three times (attempts 0 to 2). Only a CentralApiCallException whose
        /// status is TooManyRequests is retried. Any other CentralApiCallException status is
        /// returned at once, and exceptions of any other type propagate to the caller. At most two
        /// 2-second waits happen, so the sleeps add about 4 seconds in the worst case.
        /// </summary>
        public static CloudRequestStatus DoOperationAndRetryIfTooManyRequests(Action operation)
        {
            if (operation == null)
            {
                throw new ArgumentNullException("operation");
            }

            //Try up to 3 times if too many request error received from central server.
            for (int attempt = 0; attempt <= 2; attempt++)
            {
                var stopWatch = Stopwatch.StartNew();
                try
                {
                    operation();
                    stopWatch.Stop();
                    Logger.DebugFormat("Successful call duration: {0} ms", stopWatch.ElapsedMilliseconds);
                    return CloudRequestStatus.Ok;
                }
                catch (CentralApiCallException centralException)
                {
                    stopWatch.Stop();
                    Logger.DebugFormat($"Failed call duration: {stopWatch.ElapsedMilliseconds} ms");
                    if (centralException.RequestStatus != CloudRequestStatus.TooManyRequests)
                    {
                        Logger.Error("Central API call exception: " + centralException.Message);
                        return centralException.RequestStatus;
                    }

                    // On the third rate-limited attempt the method returns TooManyRequests instead
                    // of sleeping again.
                    if (attempt >= 2)
                    {
                        Logger.Error("The maximum retry limit has been exceeded.");
                        return centralException.RequestStatus;
                    }

                    Logger.Warn("The server call-rate quota has been exceeded.");
                }

                // Only a rate-limited failure on an earlier attempt reaches this point. Every
                // success or other outcome has already returned.
                Logger.Debug("Waiting...");

                //Sleeping for 2s before made another attempt.
                Thread.Sleep(2000);

                Logger.Info("Retrying...");
            }

            return CloudRequestStatus.UnknownError;
        }
    }
}
