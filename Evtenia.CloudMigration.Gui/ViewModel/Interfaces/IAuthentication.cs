namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Defines the <see cref="IAuthentication" />.
    /// </summary>
    public interface IAuthentication
    {
        #region Properties

        /// <summary>
        /// Gets or sets the AuthenticationContent.
        /// </summary>
        UserControl AuthenticationContent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the CentralDialog is shown in the Taskbar.
        /// </summary>
        bool ShowCentralDialogInTaskbar { get; set; }

        /// <summary>
        /// Gets or sets the AuthenticationTitle.
        /// </summary>
        string AuthenticationTitle { get; set; }

        /// <summary>
        /// Gets or sets the ContinueButtonText.
        /// </summary>
        string ContinueButtonText { get; set; }

        /// <summary>
        /// Gets or sets the AuthenticationDialogExitButtonText.
        /// </summary>
        string AuthenticationDialogExitButtonText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether CanContinue.
        /// </summary>
        bool CanContinue { get; set; }

        /// <summary>
        /// Gets the AuthenticationDialogExitCommand.
        /// </summary>
        ICommand AuthenticationDialogExitCommand { get; }

        /// <summary>
        /// Gets the AuthenticationDialogContinueCommand.
        /// </summary>
        ICommand AuthenticationDialogContinueCommand { get; }

        #endregion
    }
}
