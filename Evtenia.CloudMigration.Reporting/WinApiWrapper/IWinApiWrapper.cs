using System.Collections.Generic;
using System.Threading;

namespace Evtenia.CloudMigration.Reporting.WinApiWrapper
{
    public interface IWinApiWrapper
    {
        CancellationToken Token { get; set; }

        /// <summary>
        ///     Submits the provided messages to Evtenia through its reporting feature.
        /// </summary>
        /// <param name="messages">Collection of messages to be sent to evtenia.</param>
        /// <param name="logFeedbackToFile">Specifies should feedback sent be logged to a txt file.</param>
        /// <returns>Number of unusable messages which could not get shorten to maximum length of message.</returns>
        int SubmitMessages(IEnumerable<string> messages, bool logFeedbackToFile);
    }
}
