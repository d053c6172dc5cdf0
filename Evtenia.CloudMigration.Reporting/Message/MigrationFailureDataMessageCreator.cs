using Evtenia.CloudMigration.Reporting.Database;
using System;
using System.Text;

namespace Evtenia.CloudMigration.Reporting.Message
{
    /// <summary>
    /// Message creator for building the migration failure feedback message.
    /// </summary>
    public class MigrationFailureDataMessageCreator : IMessageCreator
    {
        /// <summary>
        /// Identifies the message as a migration failure count; it is the first path segment after
        /// the leading slash.
        /// </summary>
        private const string StartTag = "mf";
        private const string Slash = "/";

        public MigrationFailureDataMessageCreator(Tuple<string, ComputerTotal> migrationFailureTotals)
        {
            MigrationFailureTotals = migrationFailureTotals;
        }

        internal Tuple<string, ComputerTotal> MigrationFailureTotals { get; }

        /// <summary>
        /// Build the migration failure feedback message.
        /// Format the message as:
        /// format:  /mf/PasswordProtected/computer.singleoccurrence/computer.multiple/
        /// example: /mf/PasswordProtected/3/4/
        /// </summary>
        /// <param name="dataCollection"> collection-type item to be parsed</param>
        /// <returns>The message to post to Feedback</returns>
        public string CreateMessage(DataCollection dataCollection)
        {
            var builder = new StringBuilder();

            // Every field is wrapped in slashes, so the reason name must not itself contain a
            // slash or the server sees extra segments.
            builder.Append(Slash);
            builder.Append(StartTag);
            builder.Append(Slash);
            // The failure reason, for example "PasswordProtected", which with totals of 3 and 4
            // gives "/mf/PasswordProtected/3/4/".
            builder.Append(MigrationFailureTotals.Item1);
            builder.Append(Slash);
            // Single and multiple counts keep this order; the server reads them by position.
            builder.Append(MigrationFailureTotals.Item2.SingleOccurrence);
            builder.Append(Slash);
            builder.Append(MigrationFailureTotals.Item2.MultipleOccurrence);
            builder.Append(Slash);

            return builder.ToString();
        }
    }
}
