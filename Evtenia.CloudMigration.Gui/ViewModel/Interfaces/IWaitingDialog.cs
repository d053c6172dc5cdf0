namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    /// <summary>
    /// Defines the <see cref="IWaitingDialog" />.
    /// </summary>
    public interface IWaitingDialog
    {
        #region Properties

        /// <summary>
        /// Gets the WaitingDialogText.
        /// </summary>
        string WaitingDialogText { get; }

        #endregion
    }
}
