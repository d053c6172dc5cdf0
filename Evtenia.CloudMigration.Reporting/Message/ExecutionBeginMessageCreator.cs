/*
 * Builds the "bx" feedback segment sent at execution start, "/bx/{ToolVersion}/{OpmId}/{old cloud
 * ID}/", taking all three values from the DataCollection.
 */
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Reporting.Database;

namespace Evtenia.CloudMigration.Reporting.Message
{
    public class ExecutionBeginMessageCreator : IMessageCreator
    {
        private const string StartTag = "bx";

        public string CreateMessage(DataCollection dataCollection)
        {
            // An old cloud ID equal to "notAvailable" is written literally; any other value goes
            // through HashHelper.Sha256AsString first.
            string oldCloudIdSha = dataCollection.OldCloudId == "notAvailable" ? "notAvailable" : HashHelper.Sha256AsString(dataCollection.OldCloudId);

            return "/" +
                           StartTag +
                           "/" +
                           dataCollection.ToolVersion +
                           "/" +
                           dataCollection.OpmId +
                           "/" +
                           oldCloudIdSha +
                           "/";
        }
    }
}
