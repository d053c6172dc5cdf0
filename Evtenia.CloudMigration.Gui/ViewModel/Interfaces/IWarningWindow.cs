namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    using System.Windows.Input;

    /// <summary>
    /// Defines the <see cref="IWarningWindow" />.
    /// </summary>
    public interface IWarningWindow
    {
        #region Properties

        /// <summary>
        /// Gets the WarningWindowOkCommand.
        /// </summary>
        ICommand WarningWindowOkCommand { get; }

        /// <summary>
        /// Gets the WarningWindowCancelCommand.
        /// </summary>
        ICommand WarningWindowCancelCommand { get; }

        /// <summary>
        /// Gets the WarningDialogTitle.
        /// </summary>
        string WarningDialogTitle { get; }

        /// <summary>
        /// Gets or sets the WarningText.
        /// </summary>
        string WarningWindowText { get; set; }

        /// <summary>
        /// Gets  a value indicating whether ignore option was chosen.
        /// </summary>
        bool WarningWindowIgnored { get; }

        #endregion
    }
}
