namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    using System.Windows.Input;

    /// <summary>
    /// Defines the <see cref="IHyperlinkDialog" />.
    /// </summary>
    public interface IHyperlinkDialog
    {
        #region Properties

        /// <summary>
        /// Gets the CloseHyperlinkDialogCommand.
        /// </summary>
        ICommand CloseHyperlinkDialogCommand { get; }

        #endregion
    }
}
