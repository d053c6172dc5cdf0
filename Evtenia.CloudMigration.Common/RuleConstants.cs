using System.Collections.ObjectModel;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Groups of migration states used by the rules.
    /// </summary>
    public static class RuleConstants
    {
        /// <summary>
        /// States of endpoints that are in Central, with or without errors.
        /// </summary>
        public static readonly ReadOnlyCollection<EndpointMigrationState> TheInCloudStates =
            new ReadOnlyCollection<EndpointMigrationState>(new[]
            {
                EndpointMigrationState.Migrated,
                EndpointMigrationState.MigratedWithErrors,
                EndpointMigrationState.CloudAvailableWithErrors
            });

        /// <summary>
        /// States of endpoints that are in Central with errors reported by Central.
        /// </summary>
        public static readonly ReadOnlyCollection<EndpointMigrationState> TheCloudErrorStates =
            new ReadOnlyCollection<EndpointMigrationState>(new[]
            {
                EndpointMigrationState.MigratedWithErrors,
                EndpointMigrationState.CloudAvailableWithErrors
            });

        /// <summary>
        /// States of endpoints whose migration failed, timed out or was undone.
        /// </summary>
        public static readonly ReadOnlyCollection<EndpointMigrationState> TheMigrationErrorStates =
            new ReadOnlyCollection<EndpointMigrationState>(new[]
            {
                EndpointMigrationState.PendingTimeout,
                EndpointMigrationState.PendingTimeoutOffline,
                EndpointMigrationState.MigratingTimeout,
                EndpointMigrationState.RolledBack,
                EndpointMigrationState.Rejected,
                EndpointMigrationState.EndpointError
            });
    }
}
