namespace Evtenia.CloudMigration.InstallBootstrapper
{
    /// <summary>
    /// Database type enumeration
    /// </summary>
    internal enum DatabaseType
    {
        /// <summary>
        /// Local database
        /// </summary>
        LOCAL,
        /// <summary>
        /// Remote database
        /// </summary>
        REMOTE,
        /// <summary>
        /// Unknown database
        /// </summary>
        UNKNOWN
    }
}
