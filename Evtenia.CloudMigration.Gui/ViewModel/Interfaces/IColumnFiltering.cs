namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    using System.Windows.Input;

    /// <summary>
    /// Defines the <see cref="IColumnFiltering" />.
    /// </summary>
    public interface IColumnFiltering
    {
        #region Properties

        /// <summary>
        /// Gets or sets The cache for the information on filtering.
        /// </summary>
        FilterDataCollection FilterDataCollectionCached { get; set; }

        /// <summary>
        /// Gets or sets The cache for the information on filtering.
        /// </summary>
        FilterDataCollection FilterDataCollectionDynamic { get; set; }

        /// <summary>
        /// Gets the LaunchFilterByColumnDialogCommand.
        /// </summary>
        ICommand LaunchFilterByColumnDialogCommand { get; }

        /// <summary>
        /// Gets the CancelFilterByColumnDialogCommand.
        /// </summary>
        ICommand CancelFilterByColumnDialogCommand { get; }

        /// <summary>
        /// Gets the SetFilterCommand.
        /// </summary>
        ICommand SetFilterCommand { get; }

        /// <summary>
        /// Gets the ClearAllFiltersCommand.
        /// </summary>
        ICommand ClearAllFiltersCommand { get; }

        /// <summary>
        /// Gets the SetFilterModeCommand.
        /// </summary>
        ICommand SetFilterModeCommand { get; }

        /// <summary>
        /// Gets the CloseFilterByColumnDialogCommand.
        /// </summary>
        ICommand CloseFilterByColumnDialogCommand { get; }

        #endregion
    }
}
