/*
 * Turns a filled DataCollection into one message string for the report.
 */
using Evtenia.CloudMigration.Reporting.Database;

namespace Evtenia.CloudMigration.Reporting.Message
{
    public interface IMessageCreator
    {
        string CreateMessage(DataCollection dataCollection);
    }
}
