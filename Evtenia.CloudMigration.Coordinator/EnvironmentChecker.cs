/*
 * Reports whether the machine is ready for migration work by running checks in a fixed order and
 * returning the first failing status, or Ok when all pass.
 */
using System;
using Evtenia.CloudMigration.Common;

namespace Evtenia.CloudMigration.Coordinator
{
    public class EnvironmentChecker : IEnvironmentChecker
    {
        private readonly ISystemEnvironment systemEnvironment;

        public EnvironmentChecker(ISystemEnvironment systemEnvironment)
        {
            this.systemEnvironment = systemEnvironment;
        }

        public EnvironmentStatus PreliminaryEnvironmentCheck()
        {
            if (systemEnvironment.IgnoreStartupChecks())
            {
                return EnvironmentStatus.Ok;
            }

            if (!systemEnvironment.IsServiceInstalled("Evtenia Management Service"))
            {
                return EnvironmentStatus.NoSecServer;
            }

            if (!systemEnvironment.IsAgentInstalled())
            {
                return EnvironmentStatus.MigrationAgentNotInstalled;
            }

            return EnvironmentStatus.Ok;
        }

        /// <summary>
        /// Full check built on PreliminaryEnvironmentCheck, adding network and cloud tests after
        /// it; a null coordinator throws ArgumentNullException.
        /// </summary>
        public EnvironmentStatus GetEnvironmentStatus(IMigrationCoordinator coordinator)
        {
            if (coordinator == null)
            {
                throw new ArgumentNullException(nameof(coordinator));
            }

            // Runs before the skip flag, so NoDatabaseAccess is reported even when startup checks
            // are ignored.
            if (coordinator.DatabaseNotAccessible())
            {
                return EnvironmentStatus.NoDatabaseAccess;
            }

            if (systemEnvironment.IgnoreStartupChecks())
            {
                return EnvironmentStatus.Ok;
            }

            var outcome = PreliminaryEnvironmentCheck();
            if (outcome != EnvironmentStatus.Ok)
            {
                return outcome;
            }

            // Network availability is tested before the cloud connection, so a machine with no
            // network reports NoInternet rather than NoCloudConnection.
            if (!systemEnvironment.IsNetworkAvailable())
            {
                return EnvironmentStatus.NoInternet;
            }

            if (!coordinator.isCloudConnectionAvailable())
            {
                return EnvironmentStatus.NoCloudConnection;
            }

            return EnvironmentStatus.Ok;
        }
    }
}
