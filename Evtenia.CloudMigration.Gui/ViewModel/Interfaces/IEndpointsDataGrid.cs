namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows.Input;

    /// <summary>
    /// Defines the <see cref="IEndpointsDataGrid" />.
    /// </summary>
    public interface IEndpointsDataGrid
    {
        #region Properties

        /// <summary>
        /// Gets the list of endpoints for the view.
        /// </summary>
        ICollectionView EndpointsView { get; }

        /// <summary>
        /// Gets the MarkAllEndpointsForMigrationCommand.
        /// </summary>
        ICommand MarkAllEndpointsForMigrationCommand { get; }

        /// <summary>
        /// Gets the UnmarkAllEndpointsForMigrationCommand.
        /// </summary>
        ICommand UnmarkAllEndpointsForMigrationCommand { get; }

        /// <summary>
        /// Gets the ToggleMarkHighlightedEndpointsForMigrationCommand.
        /// </summary>
        ICommand ToggleMarkHighlightedEndpointsForMigrationCommand { get; }

        /// <summary>
        /// Gets the SelectionChangedCommand.
        /// </summary>
        ICommand SelectionChangedCommand { get; }

        /// <summary>
        /// Gets the EndpointGridGotFocusCommand.
        /// </summary>
        ICommand EndpointGridGotFocusCommand { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Updated the view source.
        /// </summary>
        /// <param name="newEndpointData">The new set of data to update.</param>
        /// <param name="isFullRefresh">An indicator of whether to perform a full refresh or not.</param>
        void UpdateObservableEndpointData(ObservableCollection<ObservableEndpoint> newEndpointData, bool isFullRefresh);

        #endregion
    }
}
