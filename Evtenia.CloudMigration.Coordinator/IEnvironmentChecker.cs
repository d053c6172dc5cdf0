namespace Evtenia.CloudMigration.Coordinator
{
    /// <summary>
    /// Contains checks related to the status of the environment in the context of an IMigrationCoordinator.
    /// </summary>
    public interface IEnvironmentChecker
    {
        /// <summary>
        /// Checks the environment for completely preventative issues that can be checked without starting a
        /// session with the migration coordinator.
        /// </summary>
        /// <returns>result of the check</returns>
        EnvironmentStatus PreliminaryEnvironmentCheck();

        /// <summary>
        /// Checks the environment for any potentially fatal issues that user should be alerted to.
        /// </summary>
        /// <param name="coordinator">Coordinator the checks will be run against.</param>
        /// <returns>result of the check</returns>
        EnvironmentStatus GetEnvironmentStatus(IMigrationCoordinator coordinator);
    }
}
