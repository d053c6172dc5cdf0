/*
 * Builds the "cl" feedback segment for a cloud ID change as "/cl/{old}/{new}/", with both IDs
 * passed through HashHelper.Sha256AsString before they are written.
 */
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Reporting.Database;

namespace Evtenia.CloudMigration.Reporting.Message
{
    public class CloudLicenseChangeMessageCreator : IMessageCreator
    {
        private const string StartTag = "cl";

        public string CreateMessage(DataCollection dataCollection)
        {
            // The literal "notAvailable" is kept as it is rather than hashed, so an unknown old ID
            // appears as that word. The new ID is always hashed.
            string oldCloudIdSha = dataCollection.OldCloudId == "notAvailable" ? "notAvailable" : HashHelper.Sha256AsString(dataCollection.OldCloudId);
            string newCloudIdSha = HashHelper.Sha256AsString(dataCollection.NewCloudId);

            return "/" +
                          StartTag +
                          "/" +
                          oldCloudIdSha +
                          "/" +
                          newCloudIdSha +
                          "/";
        }
    }
}
