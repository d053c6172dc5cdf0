/*
 * Builds one slash-delimited feedback path segment for a single blocked-reason key and its two
 * endpoint counts, and ignores the DataCollection argument of CreateMessage. For key "k" with
 * counts 2 and 5 it returns "/nr/k/2/5/", with slashes at both ends.
 */
using System;
using System.Text;
using Evtenia.CloudMigration.Reporting.Database;

namespace Evtenia.CloudMigration.Reporting.Message
{
    public class BlockedReasonMessageCreator : IMessageCreator
    {
        private const string StartTag = "nr";
        private const string Slash = "/";

        /// <summary>
        /// The tuple is stored as given. Item2 must be non-null by the time CreateMessage reads the
        /// two count strings.
        /// </summary>
        public BlockedReasonMessageCreator(Tuple<string, ComputerTotal> blockedReason)
        {
            BlockedReason = blockedReason;
        }

        internal Tuple<string, ComputerTotal> BlockedReason { get; }
        
        public string CreateMessage(DataCollection dataCollection)
        {
            var messageBuilder = new StringBuilder();
            messageBuilder.Append(Slash);
            messageBuilder.Append(StartTag);
            messageBuilder.Append(Slash);
            messageBuilder.Append(BlockedReason.Item1);
            messageBuilder.Append(Slash);
            messageBuilder.Append(BlockedReason.Item2.SingleOccurrence);
            messageBuilder.Append(Slash);
            messageBuilder.Append(BlockedReason.Item2.MultipleOccurrence);
            messageBuilder.Append(Slash);
            return messageBuilder.ToString();
        }
    }
}
