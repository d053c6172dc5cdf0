namespace Evtenia.CloudMigration.Coordinator
{
    /// <summary>
    /// Available status items when checking the environment for fatal errors.
    /// </summary>
    public enum EnvironmentStatus
    {
        /// <summary>
        /// No issues found with environment.
        /// </summary>
        Ok,

        /// <summary>
        /// SEC server isn't discoverable.
        /// </summary>
        NoSecServer,

        /// <summary>
        /// Configuration indicates that internet isn't available.
        /// </summary>
        NoInternet,

        /// <summary>
        /// Sec local database does not exist or SQL Express is not installed.
        /// </summary>
        NoLocalSecDatabase,

        /// <summary>
        /// We have no access to the SEC database.
        /// </summary>
        NoDatabaseAccess,

        /// <summary>
        /// Migration Toolkit for Cloud Migration was not detected.
        /// </summary>
        MigrationAgentNotInstalled,

        /// <summary>
        /// Server has insufficient permission to open a connection to Evtenia Central
        /// This ia a likely scenario with Data Privacy Acceptance enabled server side
        /// </summary>
        NoCloudConnection
    }
}
