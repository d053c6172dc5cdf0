namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    using System.Windows.Input;

    /// <summary>
    /// Defines the <see cref="ISecondTime" />.
    /// </summary>
    public interface ISecondTime
    {
        #region Properties

        /// <summary>
        /// Gets the ForgotPassphraseCommand.
        /// </summary>
        ICommand ForgotPassphraseCommand { get; }

        #endregion
    }
}
