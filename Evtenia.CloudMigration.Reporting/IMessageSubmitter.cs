#region

using System.Collections.Generic;

#endregion

namespace Evtenia.CloudMigration.Reporting
{
    /// <summary>
    ///     This interface wraps the call to submit messages and convert the returned UIntPtr to int.
    /// </summary>
    public interface IMessageSubmitter
    {
        /// <summary>
        /// Returns the count of messages that could not be shortened enough to be sent.
        /// </summary>
        int SubmitMessages(IEnumerable<string> messageList, bool logFeedbackToFile);
    }
}
