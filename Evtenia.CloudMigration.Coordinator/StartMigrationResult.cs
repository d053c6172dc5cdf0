using Evtenia.CloudMigration.Cloud;
using System.Collections.Generic;

namespace Evtenia.CloudMigration.Coordinator
{
    /// <summary>
    /// Result of the coordinator's StartMigration method.
    /// </summary>
    public class StartMigrationResult
    {
        /// <summary>
        /// Every collection is created here, so callers never see null lists or dictionaries.
        /// </summary>
        public StartMigrationResult()
        {
            EndpointsMigrating    = new List<int>();
            EndpointsNotMigrating = new List<int>();

            // Starts with an Unknown entry under Platform.Unknown, so a lookup for that key works
            // before any real state is recorded.
            BootstrapperStates = new Dictionary<Platform, BootstrapperState>();

            // Initialize the bootstrapper states for per-host-type bootstrappers
            BootstrapperStates[Platform.Unknown] = BootstrapperState.Unknown;

            // Seeded the same way, with Unknown under Platform.Unknown.
            MigrationPackageStates = new Dictionary<Platform, MigrationPackageState>();

            // Initialize the package states for per host type packages
            MigrationPackageStates[Platform.Unknown] = MigrationPackageState.Unknown;
        }

        /// <summary>
        /// Computer IDs of the endpoints that take part in this migration.
        /// </summary>
        public List<int> EndpointsMigrating { get; internal set; }

        /// <summary>
        /// Computer IDs of the endpoints left out of this migration.
        /// </summary>
        public List<int> EndpointsNotMigrating { get; internal set; }

        /// <summary>
        /// Only internal code can swap these collections, though callers can still change their
        /// contents.
        /// </summary>
        public Dictionary<Platform, BootstrapperState> BootstrapperStates { get; internal set; }

        public Dictionary<Platform, MigrationPackageState> MigrationPackageStates { get; internal set; }
    }
}
