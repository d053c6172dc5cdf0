namespace Evtenia.CloudMigration.Coordinator
{
    /// <summary>
    /// Possible states of a migration session.
    /// </summary>
    public enum SessionState
    {
        /// <summary>
        /// No session is in progress.
        /// </summary>
        None,

        /// <summary>
        /// User authentication was supplied but not successful.
        /// </summary>
        AuthenticationError,

        /// <summary>
        /// Session in-progress.
        /// </summary>
        Authenticated
    }
}
