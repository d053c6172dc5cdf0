using Evtenia.CloudMigration.Reporting.WinApiWrapper;
using System.Collections.Generic;
using System.Linq;

namespace Evtenia.CloudMigration.Reporting.Message
{
    /// <summary>
    /// Submitter that sends a list of messages to feedback domain.
    /// </summary>
    public class MessageSubmitter : IMessageSubmitter
    {
        // Feedback URL
        private const string FeedbackDomainUrlEnd = "x.xml";
        private const uint SchemaId = 3;
        private readonly string feedbackDomainUrlBegin;
        private readonly IWinApiWrapper httpClient;

        public MessageSubmitter(string serverId, IWinApiWrapper httpClient, string feedbackUrl)
        {
            this.httpClient = httpClient;
            // Each message already starts with a slash, so joining gives
            // feedbackUrl/3/serverId/mf/.../x.xml with no separator added here.
            feedbackDomainUrlBegin = $"{feedbackUrl}/{SchemaId}/{serverId}";
        }

        /// <summary>
        /// SubmitMessages Assigns the WebRequest properties and opens a request stream to send messages
        /// </summary>
        /// <param name="messageList"></param>
        /// <param name="logFeedbackToFile"></param>
        /// <returns>HTTP response code</returns>
        public int SubmitMessages(IEnumerable<string> messageList, bool logFeedbackToFile)
        {
            // One URL per message; an empty list yields an empty URL list, still passed to the
            // wrapper.
            var urlList = messageList.Select(message => feedbackDomainUrlBegin + message + FeedbackDomainUrlEnd).ToList();

            // The wrapper returns a single HTTP response code for the whole batch.
            return this.httpClient.SubmitMessages(urlList, logFeedbackToFile);

        }
    }
}
