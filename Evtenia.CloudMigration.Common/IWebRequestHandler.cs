using System.Net;
using System.Threading;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Classes implementing this interface can execute a web request and obtain a response.
    /// </summary>
    public interface IWebRequestHandler
    {
        /// <summary>
        /// Gets or sets a value indicating whether the Cloud server response timed out.
        /// </summary>
        bool RequestTimedOut { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Cloud server returned a Not Found
        /// error for the given URL.
        /// </summary>
        bool RequestReturned404 { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the OperationCancelled token has been triggered.
        /// </summary>
        bool TokenCancelTriggered { get; set; }

        /// <summary>
        /// Gets or sets the cancellation token.
        /// </summary>
        CancellationToken Token { get; set; }

        /// <summary>
        /// Execute the specified web request and returns the response.
        /// Any exception thrown by the web request is handled internally through providing
        /// log messages.
        /// </summary>
        /// <param name="request">Valid web request object.</param>
        /// <returns>Valid web response object.</returns>
        WebResponse ExecuteAndGetResponse(HttpWebRequest request);
    }
}
