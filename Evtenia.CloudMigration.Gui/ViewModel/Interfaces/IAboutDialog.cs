namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    /// <summary>
    /// Defines the <see cref="IAboutDialog" />.
    /// </summary>
    public interface IAboutDialog
    {
        #region Properties

        /// <summary>
        /// Gets the AboutVersion.
        /// </summary>
        string AboutVersion { get; }

        /// <summary>
        /// Gets the AboutCopyright.
        /// </summary>
        string AboutCopyright { get; }

        #endregion
    }
}
