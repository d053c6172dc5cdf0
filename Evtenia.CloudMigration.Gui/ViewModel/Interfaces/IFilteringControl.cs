namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    using System.Windows.Input;

    /// <summary>
    /// Defines the <see cref="IFilteringControl" />.
    /// </summary>
    public interface IFilteringControl
    {
        #region Properties

        /// <summary>
        /// Gets the FilterChangedCommand.
        /// </summary>
        ICommand FilterChangedCommand { get; }

        /// <summary>
        /// Gets The number of endpoints in the endpoints list after the "All" filter is applied.
        /// </summary>
        int EndpointsCountAll { get; }

        /// <summary>
        /// Gets The number of endpoints in the endpoints list after the "Not Ready" filter is applied.
        /// </summary>
        int EndpointsCountNotReady { get; }

        /// <summary>
        /// Gets The number of endpoints in the endpoints list after the "Ready" filter is applied.
        /// </summary>
        int EndpointsCountReady { get; }

        /// <summary>
        /// Gets The number of endpoints in the endpoints list after the "Selected" filter is applied.
        /// </summary>
        int EndpointsCountSelected { get; }

        /// <summary>
        /// Gets The number of endpoints in the endpoints list after the "Error" filter is applied.
        /// </summary>
        int EndpointsCountError { get; }

        /// <summary>
        /// Gets The number of endpoints in the endpoints list after the "Migrating" filter is applied.
        /// </summary>
        int EndpointsCountMigrating { get; }

        /// <summary>
        /// Gets The number of endpoints that have been migrated.
        /// </summary>
        int EndpointsCountInCentral { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the filter for "Hide excluded endpoints" property.
        /// </summary>
        bool FilterAllIsActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the filter for "Not Ready" property is active.
        /// </summary>
        bool FilterNotReadyIsActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the filter for "Selected" property is active.
        /// </summary>
        bool FilterSelectedIsActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the filter for "Ready" property is active.
        /// </summary>
        bool FilterReadyIsActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the filter for "Migrating" property is active.
        /// </summary>
        bool FilterMigratingIsActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the filter for "Error" property is active.
        /// </summary>
        bool FilterErrorIsActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the filter for "In Cloud" property is active.
        /// </summary>
        bool FilterMigratedIsActive { get; set; }

        #endregion
    }
}
