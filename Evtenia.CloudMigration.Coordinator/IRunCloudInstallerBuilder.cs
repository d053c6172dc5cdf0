namespace Evtenia.CloudMigration.Coordinator
{
    /// <summary>
    /// Builds the text of the script that runs the cloud installer.
    /// </summary>
    public interface IRunCloudInstallerBuilder
    {
        /// <summary>
        /// True if the user-specified parameters contain command separators or redirections.
        /// </summary>
        bool DangerousParametersDetected { get; }

        /// <summary>
        /// The full script text with the parameters applied.
        /// </summary>
        string Text { get; }

        /// <summary>
        /// The parameters passed to the installer.
        /// </summary>
        string Parameters { get; }
    }
}
