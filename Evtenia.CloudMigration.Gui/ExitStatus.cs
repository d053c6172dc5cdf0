namespace Evtenia.CloudMigration.Gui
{
    /// <summary>
    /// Defines the GUI's app exit codes.
    /// </summary>
    public static class ExitStatus
    {
        /// <summary>
        /// The successful exit status of the application.
        /// </summary>
        public const int Ok = 0;

        /// <summary>
        /// The application was unable to launch for any reason.
        /// </summary>
        public const int CannotLaunch = -1;

        /// <summary>
        /// The application was unable to run as required by the database.
        /// </summary>
        public const int DatabaseError = -2;

        /// <summary>
        /// The application had unexepected problems and aborted.
        /// </summary>
        public const int UnexpectedError = -3;

        /// <summary>
        /// The application detected another istance running.
        /// </summary>
        public const int AnotherInstanceRunning = -4;

        /// <summary>
        /// The application could not read the criteria file.
        /// </summary>
        public const int CriteriaFileError = -5;
    }
}
