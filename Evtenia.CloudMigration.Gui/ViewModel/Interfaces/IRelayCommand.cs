namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    /// <summary>
    /// Defines the <see cref="IRelayCommand" />.
    /// </summary>
    public interface IRelayCommand
    {
        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the command is enabled.
        /// </summary>
        bool IsEnabled { get; set; }

        #endregion
    }
}
