/*
 * Builds short failure code strings. Tool-side codes are the "cmt" prefix followed by a fixed
 * digit from 3 to 9. Bootstrapper codes are the "ebs" prefix followed by whatever code string the
 * caller supplies.
 */
namespace Evtenia.CloudMigration.Reporting.Message
{
    internal static class MigrationFailure
    {
        private const string CloudMigrationTool = "cmt";
        private const string EndpointBootstrapper = "ebs";

        private const int PendingTimeoutInt = 3;
        private const int LegacyTimeoutInt = 4;
        private const int EvteniaCentralInt = 5;
        private const int EvteniaCentralIntCritical = 6;
        private const int MigrationStateOnlineTimeout = 7;
        private const int MigrationStateOfflineTimeout = 8;
        private const int MigrationStateMigratingTimeout = 9;

        /// <summary>
        /// Plain concatenation with no validation: "12" gives "ebs12", and an empty or null code
        /// gives just "ebs".
        /// </summary>
        internal static string GetBootstrapperCode(string code)
        {
            return EndpointBootstrapper + code;
        }

        /// <summary>
        /// These are computed once when the type is initialized, from the constants above. For
        /// example, PendingTimeout is "cmt3" and MigratingTimeout is "cmt9".
        /// </summary>
        internal static readonly string PendingTimeout = $"{CloudMigrationTool}{PendingTimeoutInt}";
        internal static readonly string LegacyTimeout = $"{CloudMigrationTool}{LegacyTimeoutInt}";
        internal static readonly string EvteniaCentral = $"{CloudMigrationTool}{EvteniaCentralInt}";
        internal static readonly string EvteniaCentralCritical = $"{CloudMigrationTool}{EvteniaCentralIntCritical}";
        internal static readonly string OnlineTimeout = $"{CloudMigrationTool}{MigrationStateOnlineTimeout}";
        internal static readonly string OfflineTimeout = $"{CloudMigrationTool}{MigrationStateOfflineTimeout}";
        internal static readonly string MigratingTimeout = $"{CloudMigrationTool}{MigrationStateMigratingTimeout}";

    }
}
