/*
 * Builds the "eo" feedback segment for one operating-system key and its EndpointsStatusTotalForOS,
 * laid out as "/eo/{key}/{total}/{migrated}/{ready}/". The DataCollection passed to CreateMessage
 * is not read.
 */
using System;
using System.Text;
using Evtenia.CloudMigration.Reporting.Database;

namespace Evtenia.CloudMigration.Reporting.Message
{
    public class OperatingSystemMessageCreator : IMessageCreator
    {
        private const string StartTag = "eo";
        private const string Slash = "/";

        /// <summary>
        /// The tuple is kept as given and only dereferenced in CreateMessage, so a null tuple or
        /// null totals fails there rather than here.
        /// </summary>
        public OperatingSystemMessageCreator(Tuple<string, EndpointsStatusTotalForOS> operatingSystemTotals)
        {
            OperatingSystemTotals = operatingSystemTotals;
        }

        internal Tuple<string, EndpointsStatusTotalForOS> OperatingSystemTotals { get; }
        
        public string CreateMessage(DataCollection dataCollection)
        {
            var messageBuilder = new StringBuilder();
            messageBuilder.Append(Slash);
            messageBuilder.Append(StartTag);
            messageBuilder.Append(Slash);
            // For key "w" with counts 10, 4 and 3, the result is "/eo/w/10/4/3/".
            messageBuilder.Append(OperatingSystemTotals.Item1);
            messageBuilder.Append(Slash);
            messageBuilder.Append(OperatingSystemTotals.Item2.Total);
            messageBuilder.Append(Slash);
            messageBuilder.Append(OperatingSystemTotals.Item2.Migrated);
            messageBuilder.Append(Slash);
            messageBuilder.Append(OperatingSystemTotals.Item2.Ready);
            messageBuilder.Append(Slash);
            return messageBuilder.ToString();
        }

    }
}
