using System;
using System.Net;
using System.Reflection;
using System.Threading;
using log4net;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// This class is used for getting an HTTP response but discarding it after a timeout is reached.
    /// This ensures only one thread is blocked waiting on a response from the server.
    /// </summary>
    public class WebRequestHandler : IWebRequestHandler
    {
        /// <summary>
        /// Gets the logger.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private delegate WebResponse GetResponseDelegate(HttpWebRequest request);

        /// <summary>
        /// Initializes a new instance of the WebRequestHandler class.
        /// </summary>
        public WebRequestHandler()
        {
            this.RequestReturned404 = false;
            this.RequestTimedOut = false;
            this.TokenCancelTriggered = false;
        }

        public CancellationToken Token { get; set; }

        /// <summary>
        /// Indicate whether the request timedout waiting for a response.
        /// </summary>
        public bool RequestTimedOut { get; set; }

        /// <summary>
        /// Indicate whether the specific request returned a 404.
        /// </summary>
        public bool RequestReturned404 { get; set; }

        /// <summary>
        /// The HttpRequest may have taken too long due to a network disconnection.
        /// This sets if the token was responsible for the request being cancelled.
        /// </summary>
        public bool TokenCancelTriggered { get; set; }

        /// <summary>
        /// Executes the given request and returns the response.
        /// If an exception is thrown/handled then RequestTimedOut or Request404 will be set accordingly.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The response or null if an error occurs.</returns>
        public WebResponse ExecuteAndGetResponse(HttpWebRequest request)
        {
            // GetResponse runs through delegate BeginInvoke on a thread-pool thread, so the
            // calling thread can stop waiting on cancellation; this relies on .NET Framework
            // delegate async support.
            GetResponseDelegate dlgt = this.GetResponse;
            var handle = dlgt.BeginInvoke(request, null, null);

            // Index 0 means the response finished first. On cancellation the worker keeps running
            // and is never ended, and its response is never disposed.
            if (WaitHandle.WaitAny(new WaitHandle[] { handle.AsyncWaitHandle, this.Token.WaitHandle }) == 0)
            {
                Logger.Debug("Response thread finished.");
                // EndInvoke returns the worker's result, which is null or the error response when
                // GetResponse caught an exception.
                return dlgt.EndInvoke(handle);
            }

            Logger.Debug("Cancel event triggered.");
            this.TokenCancelTriggered = true;
            return null;
        }

        private WebResponse GetResponse(HttpWebRequest request)
        {
            try
            {
                return request.GetResponse();
            }
            catch (WebException e)
            {
                Logger.DebugFormat("WebException status: {0}", e.Status);

                // Any failure other than an HTTP status, such as DNS, connection or timeout, is
                // flagged as a timeout.
                if (e.Status != WebExceptionStatus.ProtocolError)
                {
                    Logger.Warn("The HTTP request was unsuccessful. Possible timeout.");
                    this.RequestTimedOut = true;
                }
                else
                {
                    HttpWebResponse response = e.Response as HttpWebResponse;
                    if (response != null)
                    {
                        Logger.DebugFormat("HTTP request status code: {0}.", response.StatusCode);
                        // The flag is ORed, so once a 404 is seen it stays set for this handler
                        // until it is cleared from outside.
                        this.RequestReturned404 = this.RequestReturned404 || (response.StatusCode == HttpStatusCode.NotFound);
                    }
                }

                // An error response such as a 404 is handed back to the caller, not swallowed, so
                // the caller is responsible for disposing it.
                return e.Response;
            }
            catch (Exception e)
            {
                Logger.DebugFormat("Unexpected exception encountered when getting response. Exception type: '{0}', message: '{1}'", e.GetType(), e.Message);
                return null;
            }
        }
    }
}
