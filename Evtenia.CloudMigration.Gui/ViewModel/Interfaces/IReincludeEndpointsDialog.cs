namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    using System.Windows.Input;

    /// <summary>
    /// Defines the <see cref="IReincludeEndpointsDialog" />.
    /// </summary>
    public interface IReincludeEndpointsDialog
    {
        #region Properties

        /// <summary>
        /// Gets the ReincludeEndpointsCommand.
        /// </summary>
        ICommand ReincludeEndpointsCommand { get; }

        /// <summary>
        /// Gets the CancelReincludeEndpointsCommand.
        /// </summary>
        ICommand CancelReincludeEndpointsCommand { get; }

        /// <summary>
        /// Gets the resource message from the localized resource file.
        /// </summary>
        string ResourcesMessageReincludeEndpoints { get; }

        /// <summary>
        /// Gets the resource title from the localized resource file.
        /// </summary>
        string ResourcesTitleReincludeEndpoints { get; }

        #endregion
    }
}
