/*
 * Builds the run end path from its stored count plus one and ignores the DataCollection, so a
 * creator made with 4 gives "/ex/5/".
 */
using Evtenia.CloudMigration.Reporting.Database;

namespace Evtenia.CloudMigration.Reporting.Message
{
    /// <summary>
    /// Builds the run end path carrying a message count.
    /// </summary>
    public class ExecutionEndMessageCreator : IMessageCreator
    {
        private const string StartTag = "ex";
        private readonly int submittedMessages;

        public ExecutionEndMessageCreator(int submittedMessages)
        {
            this.submittedMessages = submittedMessages;
        }

        public string CreateMessage(DataCollection dataCollection)
        {
            // The added one covers this end message itself, since ReportManager passes a count
            // read before its batch is added to the shared total.
            return "/" +
                          StartTag +
                          "/" +
                          (submittedMessages + 1) +
                          "/";
        }
    }
}
