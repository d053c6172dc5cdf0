/*
 * Turns one DataCollection into the status path by plain string concatenation, so each value
 * appears as its text form and is told apart only by its position. ReportManager builds it for
 * EndpointStatus events when the collection has changed, and at ExecutionEnd when a first report
 * was already sent.
 */
using Evtenia.CloudMigration.Reporting.Database;

namespace Evtenia.CloudMigration.Reporting.Message
{
    /// <summary>
    /// Builds the computer status path: the "st" tag, the data feed version and twelve counts, each
    /// followed by a slash.
    /// </summary>
    public class EndpointStatusMessageCreator : IMessageCreator
    {
        private const string StartTag = "st";
        private const string Slash = "/";

        public string CreateMessage(DataCollection dataCollection)
        {
            // Each field is known only by its place, so inserting, removing or reordering a term
            // shifts every field after it. The result starts and ends with a slash, as in
            // "/st/<version>/0/.../0/" when every count is 0.
            return Slash +
                          StartTag +
                          Slash +
                          dataCollection.DataFeedVersion +
                          Slash +
                          dataCollection.CloudManagedEndpoints +
                          Slash +
                          dataCollection.ComputersWithCloudErrors +
                          Slash +
                          dataCollection.ComputersWithCloudCriticalErrors +
                          Slash +
                          dataCollection.CloudReadySecManagedEndpoints +
                          Slash +
                          dataCollection.NotCloudReadySecManagedEndpoints +
                          Slash +
                          dataCollection.UnmanagedEndpoints +
                          Slash +
                          dataCollection.InvestigationNeededEndpoints +
                          Slash +
                          dataCollection.MigratingEndpoints +
                          Slash +
                          dataCollection.PendingEndpoints +
                          Slash +
                          dataCollection.DormantComputers +
                          Slash +
                          dataCollection.DeletedMigratedComputers +
                          Slash +
                          dataCollection.DeletedMigratedWithErrComputers +
                          Slash;
        }
    }
}
