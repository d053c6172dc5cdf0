namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    using System.Windows.Input;

    /// <summary>
    /// Defines the <see cref="IRemoteSumWindow" />.
    /// </summary>
    public interface IRemoteSumWindow
    {
        #region Properties

        /// <summary>
        /// Gets or sets whether RemoteSum dialog has been checked.
        /// </summary>
        bool RemoteSumCheckboxChecked { get; set; }

        /// <summary>
        /// Gets the RemoteSumDialogClosedCommand.
        /// </summary>
        ICommand RemoteSumDialogClosedCommand { get; }

        #endregion
    }
}
