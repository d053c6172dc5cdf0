/*
 * Sends each feedback string as an HTTP request to the URL it contains, through an injected
 * request handler. It counts how many the handler reports as answered with 404, which this code
 * treats as a successful submit. With file logging on, each request and its outcome go through the
 * file writer. Failures are logged and the loop moves on to the next message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using log4net;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Reporting.Message;

namespace Evtenia.CloudMigration.Reporting.WinApiWrapper
{
    public class WinApiWrapper : IWinApiWrapper
    {
        /// <summary>
        /// Selects the label FileWriter puts on each log line.
        /// </summary>
        public enum MessageType
        {
            Request,
            Response,
            Error
        }

        private readonly static ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IWebRequestHandler requestHandler;
        private readonly IFileWriter fileWriter;
        /// <summary>
        /// Success tally for the current SubmitMessages call. It is reset at the start of every
        /// call, and overlapping calls on one instance share it.
        /// </summary>
        private int submittedMessages;
        
        public WinApiWrapper(IWebRequestHandler requestHandler, IFileWriter fileWriter)
        {
            submittedMessages = 0;
            this.requestHandler = requestHandler;
            this.fileWriter = fileWriter;
        }

        public CancellationToken Token
        {
            get { return requestHandler.Token; }
            set { requestHandler.Token = value; }
        }

        public int SubmitMessages(IEnumerable<string> messages, bool logFeedbackToFile)
        {
            // Materializes the sequence once unless it is already a list; a null sequence throws
            // here from ToList.
            var messageList = messages as IList<string> ?? messages.ToList();

            PostGetMessages(messageList, logFeedbackToFile);
            return submittedMessages;
        }

        #region Get/Post methods

        private void PostGetMessages(IEnumerable<string> messages, bool logFeedbackToFile)
        {
            submittedMessages = 0;

            foreach (var message in messages)
            {
                try
                {
                    // WebRequest.Create parses the message as a URI, so each string must be an
                    // absolute URL; a malformed one lands in the catch below. With no Method set,
                    // the request is a GET.
                    HttpWebRequest message_request = (HttpWebRequest)WebRequest.Create(message);

                    using (HttpWebResponse message_response = requestHandler.ExecuteAndGetResponse(message_request) as HttpWebResponse)
                    {
                        if (logFeedbackToFile)
                        {
                            // The request is logged only after the handler returns, so a request
                            // that throws is recorded only by the error line in the catch.
                            fileWriter.WriteMessagesToFile(message, WinApiWrapper.MessageType.Request);
                        }

                        if (message_response == null)
                        {
                            // -- Request sent, but no proper response received
                            if (logFeedbackToFile)
                            {
                                fileWriter.WriteMessagesToFile("Failed to send feedback message.", WinApiWrapper.MessageType.Error);
                            }

                            Logger.Warn("Failed to send feedback message.");
                            continue;
                        }

                        // Success comes from the handler's RequestReturned404 flag, not from the
                        // response's status code. Any other outcome is logged as unexpected and
                        // not counted.
                        if (requestHandler.RequestReturned404)
                        {
                            if (logFeedbackToFile)
                            {
                                fileWriter.WriteMessagesToFile("Status code \"404 - Not Found\" received, submit was successful", WinApiWrapper.MessageType.Response);
                            }

                            submittedMessages++;
                        }
                        else
                        {
                            if (logFeedbackToFile)
                            {
                                fileWriter.WriteMessagesToFile($"Unexpected feedback HTTP status code received: {message_response.StatusCode}", WinApiWrapper.MessageType.Error);
                            }

                            Logger.WarnFormat("Unexpected feedback HTTP status code received: {0}", message_response.StatusCode);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (logFeedbackToFile)
                    {
                        fileWriter.WriteMessagesToFile("Error occurred during message submission.", WinApiWrapper.MessageType.Error);
                    }

                    Logger.Warn("Error during feedback message submission.", ex);
                }
            }
        }

        #endregion
    }
}
