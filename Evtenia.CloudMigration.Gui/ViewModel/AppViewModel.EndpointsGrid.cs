namespace Evtenia.CloudMigration.Gui.ViewModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using Evtenia.CloudMigration.Common;
    using Evtenia.CloudMigration.Coordinator;
    using Evtenia.CloudMigration.Gui.Properties;
    using Evtenia.CloudMigration.Gui.View.Converters;
    using Evtenia.CloudMigration.Gui.View.Windows;
    using Evtenia.CloudMigration.Gui.ViewModel.Interfaces;

    /// <summary>
    /// The endpoint grid, its filters and columns, marking for migration, exclusion, sub-estates
    /// and the agent deployment status.
    /// </summary>
    public partial class AppViewModel : IAgentStatusWindow
    {
        /// <summary>
        /// The migration states from which the coordinator starts a migration again
        /// (MigrationCoordinator.CheckEndpointsToMigrate); endpoints in any other state are
        /// already migrating or in Central.
        /// </summary>
        private static readonly EndpointMigrationState[] TheRestartableStates =
        {
            EndpointMigrationState.NotMigrating,
            EndpointMigrationState.Rejected,
            EndpointMigrationState.MigratingTimeout,
            EndpointMigrationState.RolledBack,
            EndpointMigrationState.PendingTimeout
        };

        private IList<ObservableEndpoint> multiSelectedEndpoints;
        private DataGrid targetDataGrid;
        private FilterDataCollection filterDataCollectionCached;
        private FilterDataCollection filterDataCollectionDynamic;
        private RelayCommand launchAgentStatusWindowCommandAlwaysEnabled;
        private string selectedSubEstate;
        private string agentStatusMessage;

        /// <summary>
        /// The property name of the column whose filter dialog is open.
        /// </summary>
        private string filterByColumnName;

        #region IEndpointsDataGrid

        /// <summary>
        /// Gets the endpoints shown in the grid, including the placeholder row (ComputerId -1).
        /// </summary>
        public ObservableCollection<ObservableEndpoint> Endpoints
        {
            get => this.endpoints;
            private set
            {
                this.endpoints = value;
                this.OnPropertyChanged(nameof(this.Endpoints));
            }
        }

        /// <summary>
        /// Gets the filtered and sorted view of the endpoints the grid binds to.
        /// </summary>
        public ICollectionView EndpointsView
        {
            get => this.endpointsView;
            private set
            {
                this.endpointsView = value;
                this.OnPropertyChanged(nameof(this.EndpointsView));
            }
        }

        /// <summary>
        /// Gets the command that marks every shown endpoint that can be migrated.
        /// </summary>
        public ICommand MarkAllEndpointsForMigrationCommand => this.markAllEndpointsForMigrationCommand;

        /// <summary>
        /// Gets the command that removes the migration mark from every endpoint.
        /// </summary>
        public ICommand UnmarkAllEndpointsForMigrationCommand => this.unmarkAllEndpointsForMigrationCommand;

        /// <summary>
        /// Gets the command that marks the selected endpoints for migration, or unmarks them when none
        /// can be marked.
        /// </summary>
        public ICommand ToggleMarkHighlightedEndpointsForMigrationCommand => this.toggleMarkHighlightedEndpointsForMigrationCommand;

        /// <summary>
        /// Gets the command that handles a change of the rows selected in the grid.
        /// </summary>
        public ICommand SelectionChangedCommand => this.selectionChangedCommand;

        /// <summary>
        /// Gets the command that makes the first shown row current when the grid gets the focus.
        /// </summary>
        public ICommand EndpointGridGotFocusCommand => this.gridGotFocusCommand;

        /// <summary>
        /// Gets or sets the endpoint the details are shown for: the current row of the grid.
        /// </summary>
        internal ObservableEndpoint HighlightedEndpoint
        {
            get => this.highlightedEndpoint;
            set
            {
                this.highlightedEndpoint = value;
                this.OnPropertyChanged(nameof(this.HighlightedEndpoint));
            }
        }

        /// <summary>
        /// Gets or sets the rows selected in the grid (placeholder row excluded).
        /// </summary>
        internal IList<ObservableEndpoint> MultiSelectedEndpoints
        {
            get => this.multiSelectedEndpoints;
            set => this.multiSelectedEndpoints = value ?? new List<ObservableEndpoint>();
        }

        /// <summary>
        /// Gets or sets the grid the view model builds columns for; set when the grid is loaded.
        /// </summary>
        internal DataGrid TargetDataGrid
        {
            get => this.targetDataGrid;
            set => this.targetDataGrid = value;
        }

        /// <summary>
        /// Gets the ids of the endpoints the current filter shows.
        /// </summary>
        internal IList<int> EndpointIdsCurrentFilter =>
            this.EndpointsView.Cast<object>()
                .OfType<ObservableEndpoint>()
                .Where(endpoint => endpoint.ComputerId != -1)
                .Select(endpoint => endpoint.ComputerId)
                .ToList();

        /// <summary>
        /// Gets the number of endpoints the current filter shows.
        /// </summary>
        internal int EndpointsInFilterCount => this.endpointsInViewCount ?? this.EndpointIdsCurrentFilter.Count;

        /// <summary>
        /// Gets the ids of the shown endpoints that are marked for migration.
        /// </summary>
        internal IList<int> MarkedForMigrationInViewEndpointIds =>
            this.EndpointsView.Cast<object>()
                .OfType<ObservableEndpoint>()
                .Where(endpoint => endpoint.ComputerId != -1 && endpoint.MarkedForMigration)
                .Select(endpoint => endpoint.ComputerId)
                .ToList();

        /// <summary>
        /// Gets the ids of the selected endpoints that are marked for migration.
        /// </summary>
        internal IList<int> MarkedForMigrationHighlightedEndpointIds =>
            this.MultiSelectedEndpoints.Where(endpoint => endpoint.MarkedForMigration).Select(endpoint => endpoint.ComputerId).ToList();

        /// <summary>
        /// Gets the ids of all endpoints marked for migration, shown or not.
        /// </summary>
        internal IList<int> MarkedForMigrationWithoutFilterEndpointIds =>
            this.Endpoints.Where(endpoint => endpoint.ComputerId != -1 && endpoint.MarkedForMigration).Select(endpoint => endpoint.ComputerId).ToList();

        /// <summary>
        /// Gets the ids of the selected endpoints that the administrator excluded.
        /// </summary>
        internal IList<int> CanBeReincludedEndpointsHighlightedIds =>
            this.MultiSelectedEndpoints.Where(endpoint => endpoint.ExcludedByAdministrator).Select(endpoint => endpoint.ComputerId).ToList();

        internal int CanBeReincludedEndpointsHighlightedCount
        {
            get => this.canBeReincludedEndpointsHighlightedCount ?? this.CanBeReincludedEndpointsHighlightedIds.Count;
            set => this.canBeReincludedEndpointsHighlightedCount = value;
        }

        /// <summary>
        /// Gets the ids of the selected endpoints that can be excluded: not excluded yet, not
        /// marked, and not migrating or in Central.
        /// </summary>
        internal IList<int> CanBeExcludedEndpointsHighlightedIds =>
            this.MultiSelectedEndpoints.Where(CanBeExcluded).Select(endpoint => endpoint.ComputerId).ToList();

        internal int CanBeExcludedEndpointsHighlightedCount
        {
            get => this.canBeExcludedEndpointsHighlightedCount ?? this.CanBeExcludedEndpointsHighlightedIds.Count;
            set => this.canBeExcludedEndpointsHighlightedCount = value;
        }

        /// <summary>
        /// Gets the ids of the selected endpoints that can be marked for migration.
        /// </summary>
        internal IList<int> CanBeMarkedForMigrationHighlightedEndpointIds =>
            this.MultiSelectedEndpoints.Where(CanBeMarkedForMigration).Select(endpoint => endpoint.ComputerId).ToList();

        /// <summary>
        /// Gets the ids of the shown endpoints that can be marked for migration.
        /// </summary>
        internal IList<int> CanBeMarkedForMigrationInViewEndpointIds =>
            this.EndpointsView.Cast<object>()
                .OfType<ObservableEndpoint>()
                .Where(CanBeMarkedForMigration)
                .Select(endpoint => endpoint.ComputerId)
                .ToList();

        /// <summary>
        /// Gets a value indicating whether any endpoint, shown or not, is marked for migration.
        /// </summary>
        internal bool AnyMarkedMachines => this.Endpoints.Any(endpoint => endpoint.ComputerId != -1 && endpoint.MarkedForMigration);

        /// <summary>
        /// Gets a value indicating whether a Central session is established, as the coordinator's
        /// session state says.
        /// </summary>
        internal bool IsUserLoggedIn => this.coordinator != null && this.coordinator.CloudSessionState == SessionState.Authenticated;

        /// <summary>
        /// Merges endpoint data from the coordinator into the grid's collection and refreshes the
        /// counts and the view.
        /// </summary>
        /// <param name="newEndpointData">The converted endpoints.</param>
        /// <param name="isFullRefresh">True when the data holds every endpoint, so endpoints
        /// missing from it are removed; false for the endpoints of a status change only.</param>
        public void UpdateObservableEndpointData(ObservableCollection<ObservableEndpoint> newEndpointData, bool isFullRefresh)
        {
            List<ObservableEndpoint> updatedEndpoints = newEndpointData.ToList();

            // The placeholder row stays in the collection, as the state counts expect exactly one.
            if (isFullRefresh)
            {
                updatedEndpoints.Insert(0, this.emptyDataEndpoint);
            }

            this.observableCollectionHelper.UpdateCollection(this.Endpoints, updatedEndpoints, true, isFullRefresh);

            this.UpdateEndpointStateCounts();
            this.SetActiveEndpointsFilter();
        }

        /// <summary>
        /// Records the selected rows and shows the details of the current one.
        /// </summary>
        internal void SelectionChangedCommandImplementation(IList<ObservableEndpoint> selectedEndpoints)
        {
            this.MultiSelectedEndpoints = (selectedEndpoints ?? new List<ObservableEndpoint>()).Where(endpoint => endpoint.ComputerId != -1).ToList();

            var currentRow = this.TargetDataGrid?.SelectedItem as ObservableEndpoint;
            this.HighlightedEndpoint = currentRow != null && currentRow.ComputerId != -1 ? currentRow : this.MultiSelectedEndpoints.FirstOrDefault();

            this.SelectedEndpointDetails = new DetailsDocument(
                this.HighlightedEndpoint,
                this.HighlightedEndpoint != null && this.HighlightedEndpoint.IsInCloud() ? Resources.titleEndpointDetailsInCloud : Resources.titleEndpointDetails,
                Resources.emptyEndpointDetails,
                (endpoint, hideInFilter) => hideInFilter != EndpointStateFilter.Null && this.GetEndpointStateFilter((ObservableEndpoint)endpoint) == hideInFilter);

            this.UpdateStatusForCommands();
        }

        /// <summary>
        /// When the grid gets the focus with no current row, the first shown row becomes current,
        /// so the keyboard acts on a row at once.
        /// </summary>
        internal void EndpointsGridGotFocusCommandImplementation()
        {
            if (this.HighlightedEndpoint != null || this.TargetDataGrid == null)
            {
                return;
            }

            this.firstObservableEndpoint = this.EndpointsView.Cast<object>().OfType<ObservableEndpoint>().FirstOrDefault(endpoint => endpoint.ComputerId != -1);
            if (this.firstObservableEndpoint != null)
            {
                this.TargetDataGrid.SelectedItem = this.firstObservableEndpoint;
            }
        }

        /// <summary>
        /// Marks every shown endpoint that can be migrated.
        /// </summary>
        internal void MarkAllEndpointsForMigrationCommandImplementation()
        {
            this.MarkEndpointsForMigration(this.CanBeMarkedForMigrationInViewEndpointIds);
        }

        /// <summary>
        /// Removes the migration mark from every endpoint, shown or not.
        /// </summary>
        internal void UnmarkAllEndpointsForMigrationCommandImplementation()
        {
            IList<int> markedEndpointIds = this.MarkedForMigrationWithoutFilterEndpointIds;
            Logger.InfoFormat("Unmarking {0} computers for migration.", markedEndpointIds.Count);
            this.coordinator.UnmarkEndpointsForMigration(markedEndpointIds);
        }

        /// <summary>
        /// Marks the selected endpoints that can be migrated; when none of them can, removes the
        /// mark from the selected endpoints that have one.
        /// </summary>
        internal void ToggleMarkHighlightedEndpointsForMigrationCommandImplementation()
        {
            IList<int> markableEndpointIds = this.CanBeMarkedForMigrationHighlightedEndpointIds;
            if (markableEndpointIds.Any())
            {
                this.MarkEndpointsForMigration(markableEndpointIds);
                return;
            }

            IList<int> markedEndpointIds = this.MarkedForMigrationHighlightedEndpointIds;
            if (markedEndpointIds.Any())
            {
                Logger.InfoFormat("Unmarking {0} computers for migration.", markedEndpointIds.Count);
                this.coordinator.UnmarkEndpointsForMigration(markedEndpointIds);
            }
        }

        /// <summary>
        /// Marks the endpoints the coordinator accepts as new migrations; the coordinator raises
        /// the status change that updates the grid.
        /// </summary>
        private void MarkEndpointsForMigration(IList<int> candidateEndpointIds)
        {
            this.coordinator.CheckEndpointsToMigrate(candidateEndpointIds, out IList<int> newMigratingEndpointIds, out IList<int> alreadyMigratingEndpointIds, out IList<int> notMigratingEndpointIds);
            Logger.InfoFormat(
                "Marking {0} computers for migration ({1} already migrating, {2} not migratable).",
                newMigratingEndpointIds.Count,
                alreadyMigratingEndpointIds.Count,
                notMigratingEndpointIds.Count);

            if (newMigratingEndpointIds.Any())
            {
                this.coordinator.MarkEndpointsForMigration(newMigratingEndpointIds);
            }
        }

        private static bool CanBeMarkedForMigration(ObservableEndpoint endpoint)
        {
            return endpoint.ComputerId != -1
                   && !endpoint.MarkedForMigration
                   && !endpoint.ExcludedByAdministrator
                   && endpoint.Migratable
                   && TheRestartableStates.Contains(endpoint.EndpointMigrationState);
        }

        private static bool CanBeExcluded(ObservableEndpoint endpoint)
        {
            return endpoint.ComputerId != -1
                   && !endpoint.ExcludedByAdministrator
                   && !endpoint.MarkedForMigration
                   && (endpoint.EndpointMigrationState == EndpointMigrationState.NotMigrating
                       || RuleConstants.TheMigrationErrorStates.Contains(endpoint.EndpointMigrationState));
        }

        /// <summary>
        /// Enables the commands and sets the texts that depend on the endpoints, the selection
        /// and the session.
        /// </summary>
        internal void UpdateStatusForCommands()
        {
            bool anyEndpoints = this.Endpoints.Any(endpoint => endpoint.ComputerId != -1);
            bool anyMarked = this.AnyMarkedMachines;
            bool loggedIn = this.IsUserLoggedIn;
            IList<int> markableHighlightedIds = this.CanBeMarkedForMigrationHighlightedEndpointIds;
            IList<int> markedHighlightedIds = this.MarkedForMigrationHighlightedEndpointIds;

            this.exportCommand.IsEnabled = this.EndpointsInFilterCount > 0;
            this.markAllEndpointsForMigrationCommand.IsEnabled = this.CanBeMarkedForMigrationInViewEndpointIds.Any();
            this.unmarkAllEndpointsForMigrationCommand.IsEnabled = anyMarked;
            this.toggleMarkHighlightedEndpointsForMigrationCommand.IsEnabled = markableHighlightedIds.Any() || markedHighlightedIds.Any();
            this.userMigrateEndpointsCommand.IsEnabled = anyMarked;
            this.selectExcludeEndpointsCommand.IsEnabled = this.CanBeExcludedEndpointsHighlightedCount > 0;
            this.selectReincludeEndpointsCommand.IsEnabled = this.CanBeReincludedEndpointsHighlightedCount > 0;
            this.repairPackagesCommand.IsEnabled = loggedIn;

            this.SelectButtonEnabled = anyEndpoints;
            this.ResourcesButtonToggleSelect = !markableHighlightedIds.Any() && markedHighlightedIds.Any() ? Resources.buttonDeselect : Resources.buttonSelect;
            this.MenuActionToggleHighlighted = Resources.menuActionToggleSelectHighlighted;

            this.HideInBasicMode = loggedIn ? Visibility.Visible : Visibility.Hidden;
            this.CollapseInBasicMode = loggedIn ? Visibility.Visible : Visibility.Collapsed;
            this.HideInAuthenticatedMode = loggedIn ? Visibility.Hidden : Visibility.Visible;
            this.CollapseInAuthenticatedMode = loggedIn ? Visibility.Collapsed : Visibility.Visible;

            this.OnPropertyChanged(nameof(this.EndpointsThatWillMigrateText));
            this.OnPropertyChanged(nameof(this.ResourcesMessageExcludeEndpoints));
            this.OnPropertyChanged(nameof(this.ResourcesMessageCannotExcludeEndpoints));
            this.OnPropertyChanged(nameof(this.ResourcesMessageReincludeEndpoints));
        }

        #endregion IEndpointsDataGrid

        #region IFilteringControl

        /// <summary>
        /// Gets the command that switches to another endpoint state filter.
        /// </summary>
        public ICommand FilterChangedCommand => this.filterChangedCommand;

        /// <summary>
        /// Gets the number of endpoints, the placeholder row excluded.
        /// </summary>
        public int EndpointsCountAll
        {
            get => this.endpointsCountAll;
            private set
            {
                this.endpointsCountAll = value;
                this.OnPropertyChanged(nameof(this.EndpointsCountAll));
            }
        }

        /// <summary>
        /// Gets the number of endpoints that are not ready to migrate.
        /// </summary>
        public int EndpointsCountNotReady
        {
            get => this.endpointsCountNotReady;
            private set
            {
                this.endpointsCountNotReady = value;
                this.OnPropertyChanged(nameof(this.EndpointsCountNotReady));
            }
        }

        /// <summary>
        /// Gets the number of endpoints that are ready to migrate, marked ones included.
        /// </summary>
        public int EndpointsCountReady
        {
            get => this.endpointsCountReady;
            private set
            {
                this.endpointsCountReady = value;
                this.OnPropertyChanged(nameof(this.EndpointsCountReady));
            }
        }

        /// <summary>
        /// Gets the number of endpoints marked for migration.
        /// </summary>
        public int EndpointsCountSelected
        {
            get => this.endpointsCountSelected;
            private set
            {
                this.endpointsCountSelected = value;
                this.OnPropertyChanged(nameof(this.EndpointsCountSelected));
            }
        }

        /// <summary>
        /// Gets the number of endpoints in an error state.
        /// </summary>
        public int EndpointsCountError
        {
            get => this.endpointsCountError;
            private set
            {
                this.endpointsCountError = value;
                this.OnPropertyChanged(nameof(this.EndpointsCountError));
            }
        }

        /// <summary>
        /// Gets the number of endpoints that are migrating.
        /// </summary>
        public int EndpointsCountMigrating
        {
            get => this.endpointsCountMigrating;
            private set
            {
                this.endpointsCountMigrating = value;
                this.OnPropertyChanged(nameof(this.EndpointsCountMigrating));
            }
        }

        /// <summary>
        /// Gets the number of endpoints that are in Central.
        /// </summary>
        public int EndpointsCountInCentral
        {
            get => this.endpointsCountInCentral;
            private set
            {
                this.endpointsCountInCentral = value;
                this.OnPropertyChanged(nameof(this.EndpointsCountInCentral));
            }
        }

        /// <summary>
        /// Gets or sets whether the All filter is active; setting it to true applies the filter.
        /// The same holds for the other Filter...IsActive properties.
        /// </summary>
        public bool FilterAllIsActive
        {
            get => this.currentFilter == EndpointStateFilter.All;
            set => this.ActivateFilter(value, EndpointStateFilter.All);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Not Ready filter is active.
        /// </summary>
        public bool FilterNotReadyIsActive
        {
            get => this.currentFilter == EndpointStateFilter.NotReady;
            set => this.ActivateFilter(value, EndpointStateFilter.NotReady);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Selected filter is active.
        /// </summary>
        public bool FilterSelectedIsActive
        {
            get => this.currentFilter == EndpointStateFilter.Selected;
            set => this.ActivateFilter(value, EndpointStateFilter.Selected);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Ready filter is active.
        /// </summary>
        public bool FilterReadyIsActive
        {
            get => this.currentFilter == EndpointStateFilter.Ready;
            set => this.ActivateFilter(value, EndpointStateFilter.Ready);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Migrating filter is active.
        /// </summary>
        public bool FilterMigratingIsActive
        {
            get => this.currentFilter == EndpointStateFilter.Migrating;
            set => this.ActivateFilter(value, EndpointStateFilter.Migrating);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Error filter is active.
        /// </summary>
        public bool FilterErrorIsActive
        {
            get => this.currentFilter == EndpointStateFilter.Error;
            set => this.ActivateFilter(value, EndpointStateFilter.Error);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the In Cloud filter is active.
        /// </summary>
        public bool FilterMigratedIsActive
        {
            get => this.currentFilter == EndpointStateFilter.Migrated;
            set => this.ActivateFilter(value, EndpointStateFilter.Migrated);
        }

        /// <summary>
        /// Switching a filter off does nothing by itself: one of the filters is always active.
        /// </summary>
        private void ActivateFilter(bool isActive, EndpointStateFilter filter)
        {
            if (isActive && this.currentFilter != filter)
            {
                this.FilterChangedCommandImplementation(filter);
            }
        }

        #endregion IFilteringControl

        #region IColumnFiltering

        /// <summary>
        /// Gets or sets the last value of each column filter, kept while the filter is switched off.
        /// </summary>
        public FilterDataCollection FilterDataCollectionCached
        {
            get => this.filterDataCollectionCached;
            set
            {
                this.filterDataCollectionCached = value;
                this.OnPropertyChanged(nameof(this.FilterDataCollectionCached));
            }
        }

        /// <summary>
        /// Gets or sets the column filters the grid applies. The cached collection keeps the last
        /// value of each filter, so switching a filter off and on again restores it.
        /// </summary>
        public FilterDataCollection FilterDataCollectionDynamic
        {
            get => this.filterDataCollectionDynamic;
            set
            {
                this.filterDataCollectionDynamic = value;
                this.OnPropertyChanged(nameof(this.FilterDataCollectionDynamic));
            }
        }

        /// <summary>
        /// Gets the command that opens the filter dialog for a column.
        /// </summary>
        public ICommand LaunchFilterByColumnDialogCommand => this.launchFilterByColumnDialogCommand;

        /// <summary>
        /// Gets the command that closes the column filter dialog without changing the filter.
        /// </summary>
        public ICommand CancelFilterByColumnDialogCommand => this.cancelFilterByColumnDialogCommand;

        /// <summary>
        /// Gets the command that sets the text of a column filter.
        /// </summary>
        public ICommand SetFilterCommand => this.setFilterCommand;

        /// <summary>
        /// Gets the command that switches every column filter off.
        /// </summary>
        public ICommand ClearAllFiltersCommand => this.clearAllFiltersCommand;

        /// <summary>
        /// Gets the command that switches a column filter off or on again.
        /// </summary>
        public ICommand SetFilterModeCommand => this.setFilterModeCommand;

        /// <summary>
        /// Gets the command that applies the text entered in the column filter dialog and closes it.
        /// </summary>
        public ICommand CloseFilterByColumnDialogCommand => this.closeFilterByColumnDialogCommand;

        /// <summary>
        /// Opens the filter dialog for a column; columns without a filter are ignored.
        /// </summary>
        /// <param name="filterName">The property name of the column.</param>
        internal void LaunchFilterByColumnDialogCommandImplementation(string filterName)
        {
            if (string.IsNullOrEmpty(filterName) || !this.FilterDataCollectionDynamic.Filters.ContainsKey(filterName))
            {
                return;
            }

            this.filterByColumnName = filterName;
            this.filterByColumnDialog = new FilterByColumnDialog
            {
                DataContext = this,
                Owner = this.MainWindow,
                Tag = filterName,
                ColumnName = this.FilterDataCollectionDynamic.Filters[filterName].UserPromptText,
            };

            this.ShowThisDialog(this.filterByColumnDialog);
        }

        /// <summary>
        /// Applies the text entered in the filter dialog to its column and closes the dialog. Empty
        /// text switches the column filter off.
        /// </summary>
        /// <param name="filterName">The property name of the column; the open dialog's column when
        /// empty.</param>
        internal void CloseFilterByColumnDialogCommandImplementation(string filterName)
        {
            string name = string.IsNullOrEmpty(filterName) ? this.filterByColumnName : filterName;
            if (this.filterByColumnDialog == null || name == null || !this.FilterDataCollectionDynamic.Filters.ContainsKey(name))
            {
                return;
            }

            string filterValue = this.filterByColumnDialog.UserText ?? string.Empty;
            this.SetColumnFilter(name, filterValue.Trim(), this.filterByColumnDialog.ExactMatch);
            this.filterByColumnDialog.Close();
        }

        /// <summary>
        /// Closes the filter dialog and leaves the filter as it was.
        /// </summary>
        internal void CancelFilterByColumnDialogCommandImplementation(string filterName)
        {
            this.filterByColumnDialog?.Close();
        }

        /// <summary>
        /// Sets a column filter to contain the given text (ColumnName, FilterValue).
        /// </summary>
        internal void SetFilterCommandImplementation(Tuple<string, string> columnFilter)
        {
            if (columnFilter == null || !this.FilterDataCollectionDynamic.Filters.ContainsKey(columnFilter.Item1))
            {
                return;
            }

            this.SetColumnFilter(columnFilter.Item1, columnFilter.Item2 ?? string.Empty, false);
        }

        /// <summary>
        /// Switches a column filter off, or on again with its last value (ColumnName, IsApplied).
        /// </summary>
        internal void SetFilterModeCommandImplementation(Tuple<string, bool> filterMode)
        {
            if (filterMode == null || !this.FilterDataCollectionDynamic.Filters.ContainsKey(filterMode.Item1))
            {
                return;
            }

            ObservableFilterData filter = this.FilterDataCollectionDynamic.Filters[filterMode.Item1];
            ObservableFilterData cachedFilter = this.FilterDataCollectionCached.Filters[filterMode.Item1];
            if (filterMode.Item2)
            {
                filter.FilterValue = cachedFilter.FilterValue;
                filter.ExactMatch = cachedFilter.ExactMatch;
                filter.IsApplied = !string.IsNullOrEmpty(filter.FilterValue);
            }
            else
            {
                filter.IsApplied = false;
            }

            cachedFilter.IsApplied = filter.IsApplied;
            this.ApplyColumnFilters();
        }

        /// <summary>
        /// Switches every column filter off and forgets their values.
        /// </summary>
        internal void ClearAllFiltersCommandImplementation()
        {
            foreach (ObservableFilterData filter in this.FilterDataCollectionDynamic.Filters.Values.Concat(this.FilterDataCollectionCached.Filters.Values))
            {
                filter.Clear();
            }

            this.ApplyColumnFilters();
        }

        private void SetColumnFilter(string filterName, string filterValue, bool exactMatch)
        {
            foreach (FilterDataCollection filters in new[] { this.FilterDataCollectionDynamic, this.FilterDataCollectionCached })
            {
                ObservableFilterData filter = filters.Filters[filterName];
                filter.FilterValue = filterValue;
                filter.ExactMatch = exactMatch;
                filter.IsApplied = !string.IsNullOrEmpty(filterValue);
            }

            this.ApplyColumnFilters();
        }

        /// <summary>
        /// Refilters the grid and tells the column headers that the filters changed.
        /// </summary>
        private void ApplyColumnFilters()
        {
            this.SetActiveEndpointsFilter();
            this.OnPropertyChanged(nameof(this.FilterDataCollectionDynamic));
            this.UpdateStatusForCommands();
        }

        #endregion IColumnFiltering

        #region ICustomization

        /// <summary>
        /// Gets the command that builds the grid's columns once the grid is initialized.
        /// </summary>
        public ICommand DataGridInitializedCommand => this.dataGridInitializedCommand;

        /// <summary>
        /// Gets the command that shows or hides the column of a clicked column menu item.
        /// </summary>
        public ICommand ColumnsMenuItemClickedCommand => this.columnsMenuItemClickedCommand;

        /// <summary>
        /// Gets the command that records the grid's share of the main window's width.
        /// </summary>
        public ICommand LayoutRootUpdatedCommand => this.layoutRootUpdatedCommand;

        /// <summary>
        /// Gets the command that gives the grid its saved share of the main window's width.
        /// </summary>
        public ICommand LayoutRootLoadedCommand => this.layoutRootLoadedCommand;

        /// <summary>
        /// Gets the column items of the View - Columns menu.
        /// </summary>
        public IEnumerable ColumnMenuItems => this.columnMenuItems;

        /// <summary>
        /// Gets or sets the metadata of the grid's columns.
        /// </summary>
        public List<IColumnMetaData> ColumnMetaData
        {
            get => this.columnMetaData;
            set => this.columnMetaData = value;
        }

        /// <summary>
        /// Gets the column items of the column header context menu.
        /// </summary>
        public IEnumerable ColumnContextMenuItems => this.columnContextMenuItems;

        /// <summary>
        /// Builds the column menus: one checkable item for each optional column. The View menu and
        /// the header context menu get items of their own, as a menu item can have one parent.
        /// </summary>
        internal void SetupColumnCustomizationMenus()
        {
            this.columnMenuItems = this.CreateColumnMenuItems();
            this.columnContextMenuItems = this.CreateColumnMenuItems();
            this.OnPropertyChanged(nameof(this.ColumnMenuItems));
            this.OnPropertyChanged(nameof(this.ColumnContextMenuItems));
        }

        private List<MenuItem> CreateColumnMenuItems()
        {
            var menuItems = new List<MenuItem>();
            foreach (IColumnMetaData column in this.ColumnMetaData.Where(c => c.Initialized && c.HasStyle && c.HasLocalizedHeader && c.Style.IsAdditionalColumn))
            {
                var menuItem = new MenuItem
                {
                    Header = column.LocalizedHeader.ResourceValue,
                    IsCheckable = true,
                    IsChecked = column.Style.Visibility == Visibility.Visible,
                    Tag = column.PropertyName,
                    Command = this.columnsMenuItemClickedCommand,
                };
                menuItem.CommandParameter = menuItem;
                menuItems.Add(menuItem);
            }

            return menuItems;
        }

        /// <summary>
        /// Shows or hides the column of a checked or unchecked column menu item, and keeps the
        /// other menu's item in step.
        /// </summary>
        internal void ColumnsMenuItemClickedCommandImplementation(MenuItem menuItem)
        {
            string propertyName = menuItem?.Tag as string;
            IColumnMetaData column = this.ColumnMetaData.FirstOrDefault(c => c.PropertyName == propertyName);
            if (column == null)
            {
                return;
            }

            column.Style.Visibility = menuItem.IsChecked ? Visibility.Visible : Visibility.Hidden;

            foreach (MenuItem item in ((IEnumerable<MenuItem>)this.columnMenuItems).Concat((IEnumerable<MenuItem>)this.columnContextMenuItems))
            {
                if (propertyName.Equals(item.Tag))
                {
                    item.IsChecked = menuItem.IsChecked;
                }
            }

            DataGridColumn gridColumn = this.TargetDataGrid?.Columns.FirstOrDefault(c => c.SortMemberPath == propertyName);
            if (gridColumn != null)
            {
                gridColumn.Visibility = column.Style.Visibility;
            }
        }

        /// <summary>
        /// Builds the grid's columns from the column metadata, in the saved order and widths, and
        /// applies the initial sort. Runs once per grid.
        /// </summary>
        internal void DataGridInitializedCommandImplementation(DataGrid dataGrid)
        {
            if (dataGrid == null || (this.TargetDataGrid == dataGrid && dataGrid.Columns.Count > 0))
            {
                return;
            }

            this.TargetDataGrid = dataGrid;
            dataGrid.Columns.Clear();

            List<IColumnMetaData> columns = this.ColumnMetaData.Where(c => c.Initialized && c.HasStyle && c.HasLocalizedHeader).ToList();
            foreach (IColumnMetaData column in columns)
            {
                DataGridColumn gridColumn = CreateGridColumn(column);
                column.Index = dataGrid.Columns.Count;
                dataGrid.Columns.Add(gridColumn);
            }

            // Saved positions are applied lowest first, so each lands where it was.
            foreach (IColumnMetaData column in columns.Where(c => c.DisplayIndex >= 0).OrderBy(c => c.DisplayIndex))
            {
                dataGrid.Columns[column.Index].DisplayIndex = Math.Min(column.DisplayIndex, dataGrid.Columns.Count - 1);
            }

            // Primary sort columns come before secondary ones.
            foreach (IColumnMetaData column in columns.Where(c => c.HasSorting && c.Sorting.AutoSortOnFirstInitialize).OrderBy(c => c.Sorting.SecondarySorting))
            {
                if (this.EndpointsView.SortDescriptions.Any(sort => sort.PropertyName == column.PropertyName))
                {
                    continue;
                }

                this.EndpointsView.SortDescriptions.Add(new SortDescription(column.PropertyName, ListSortDirection.Ascending));
                dataGrid.Columns[column.Index].SortDirection = ListSortDirection.Ascending;
            }
        }

        private static DataGridColumn CreateGridColumn(IColumnMetaData column)
        {
            DataGridColumn gridColumn;
            if (column.PropertyName == ObservableEndpoint.CombinedStatusProperty)
            {
                // The status column shows the severity icon, the status and its additional text.
                var panel = new FrameworkElementFactory(typeof(StackPanel));
                panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

                var icon = new FrameworkElementFactory(typeof(Image));
                icon.SetValue(FrameworkElement.WidthProperty, 20d);
                icon.SetValue(FrameworkElement.HeightProperty, 20d);
                icon.SetBinding(Image.SourceProperty, new Binding(CombinedStatus.IconBindingText) { Converter = new RuleSeverityConverter() });
                panel.AppendChild(icon);

                var status = new FrameworkElementFactory(typeof(TextBlock));
                status.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 0, 0, 0));
                status.SetBinding(TextBlock.TextProperty, new Binding(CombinedStatus.MigrationStatusBindingText));
                panel.AppendChild(status);

                var additional = new FrameworkElementFactory(typeof(TextBlock));
                additional.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 0, 0, 0));
                additional.SetBinding(TextBlock.TextProperty, new Binding(CombinedStatus.MigrationStatusAdditionalBindingText));
                panel.AppendChild(additional);

                gridColumn = new DataGridTemplateColumn { CellTemplate = new DataTemplate { VisualTree = panel } };
            }
            else
            {
                var binding = new Binding(column.PropertyName) { Mode = BindingMode.OneWay };
                if (column.HasConverter)
                {
                    binding.Converter = column.Converter.ValueConverter;
                }

                gridColumn = new DataGridTextColumn { Binding = binding };
            }

            gridColumn.Header = column.LocalizedHeader.ResourceValue;
            gridColumn.SortMemberPath = column.PropertyName;
            gridColumn.Visibility = column.Style.Visibility;
            gridColumn.CanUserResize = !column.Style.IsFixedWidth;
            gridColumn.Width = column.Style.OverrideWidthWithStringLength || !column.Style.DefaultWidth.HasValue
                ? DataGridLength.Auto
                : new DataGridLength(column.Style.DefaultWidth.Value);

            return gridColumn;
        }

        /// <summary>
        /// Gives the grid its saved share of the main window's width.
        /// </summary>
        internal void LayoutRootLoadedCommandImplementation(Grid layoutRoot)
        {
            Grid layoutInner = GetLayoutInner(layoutRoot);
            double gridPortion = this.WindowDetailsPersistence?.Settings?.GridPortion ?? 0;
            if (layoutInner == null || gridPortion <= 0 || gridPortion >= 1)
            {
                return;
            }

            layoutInner.ColumnDefinitions[0].Width = new GridLength(gridPortion, GridUnitType.Star);
            layoutInner.ColumnDefinitions[1].Width = new GridLength(1 - gridPortion, GridUnitType.Star);
        }

        /// <summary>
        /// Records the grid's share of the main window's width, so it is saved with the window.
        /// </summary>
        internal void LayoutRootUpdatedCommandImplementation(Grid layoutRoot)
        {
            Grid layoutInner = GetLayoutInner(layoutRoot);
            if (layoutInner == null || layoutInner.ActualWidth <= 0 || this.WindowDetailsPersistence?.Settings == null)
            {
                return;
            }

            this.WindowDetailsPersistence.Settings.GridPortion = layoutInner.ColumnDefinitions[0].ActualWidth / layoutInner.ActualWidth;
        }

        /// <summary>
        /// The grid holding the endpoint grid and the details side by side.
        /// </summary>
        private static Grid GetLayoutInner(Grid layoutRoot)
        {
            Grid layoutInner = layoutRoot?.FindName("LayoutInner") as Grid ?? layoutRoot;
            return layoutInner != null && layoutInner.ColumnDefinitions.Count >= 2 ? layoutInner : null;
        }

        #endregion ICustomization

        #region IExcludeEndpointsDialog

        /// <summary>
        /// Gets the command that excludes the selected computers with the reason entered.
        /// </summary>
        public ICommand ExcludeEndpointsCommand => this.excludeEndpointsCommand;

        /// <summary>
        /// Gets the command that closes the exclude endpoints dialog without excluding.
        /// </summary>
        public ICommand CancelExcludeEndpointsCommand => this.cancelExcludeEndpointsCommand;

        /// <summary>
        /// Gets the question naming how many selected computers are excluded.
        /// </summary>
        public string ResourcesMessageExcludeEndpoints
        {
            get
            {
                int count = this.CanBeExcludedEndpointsHighlightedCount;
                return count <= 1 ? Resources.messageExcludeEndpointsOne : string.Format(Resources.messageExcludeEndpoints, count);
            }
        }

        /// <summary>
        /// Gets the note on selected computers that cannot be excluded; empty when there are none.
        /// </summary>
        public string ResourcesMessageCannotExcludeEndpoints
        {
            get
            {
                int count = this.MultiSelectedEndpoints.Count - this.CanBeExcludedEndpointsHighlightedCount;
                if (count <= 0)
                {
                    return string.Empty;
                }

                return count == 1 ? Resources.messageExcludeEndpointsNotExcludableOne : string.Format(Resources.messageExcludeEndpointNotExcludable, count);
            }
        }

        /// <summary>
        /// Gets or sets the exclusion reason; Exclude is enabled only for a reason of 1 to 128
        /// characters.
        /// </summary>
        public string ReasonTextBoxText
        {
            get => this.reasonTextBoxText;
            set
            {
                this.reasonTextBoxText = value;
                int length = value?.Trim().Length ?? 0;
                this.excludeEndpointsCommand.IsEnabled = length >= MinUserInputLength && length <= MaxUserInputLength && this.CanBeExcludedEndpointsHighlightedCount > 0;
            }
        }

        /// <summary>
        /// Gets the text stating the maximum length of the exclusion reason.
        /// </summary>
        public string ResourcesMessageMaxChars => string.Format(Resources.messageMaxChars, MaxUserInputLength);

        /// <summary>
        /// Excludes the selected computers that can be excluded, with the reason entered.
        /// </summary>
        internal void ExcludeEndpointsCommandImplementation()
        {
            IList<int> computerIdsToExclude = this.CanBeExcludedEndpointsHighlightedIds;
            Logger.InfoFormat("Adding {0} computers to the exclusion list.", computerIdsToExclude.Count);

            this.coordinator.ExcludeEndpoints(this.reasonTextBoxText.Trim(), computerIdsToExclude);

            this.TargetDataGrid?.SelectedItems.Clear();
            this.ReasonTextBoxText = string.Empty;
            this.excludeEndpointsDialog.Close();
        }

        internal void CancelExcludeEndpointsCommandImplementation()
        {
            this.ReasonTextBoxText = string.Empty;
            this.excludeEndpointsDialog.Close();
        }

        #endregion IExcludeEndpointsDialog

        #region ISelectSubEstateDialog

        /// <summary>
        /// Gets the command that makes the sub-estate picked in the dialog the active one.
        /// </summary>
        public ICommand SelectSubEstateCommand => this.selectSubEstateCommand;

        /// <summary>
        /// Gets the command that closes the sub-estate dialog without switching.
        /// </summary>
        public ICommand CancelSubEstateSelectionCommand => this.cancelSubEstateCommand;

        /// <summary>
        /// Gets or sets the sub-estates offered, with the default one under its display name.
        /// </summary>
        public IList<string> SubEstates
        {
            get => this.subEstates;
            set
            {
                this.subEstates = value;
                this.OnPropertyChanged(nameof(this.SubEstates));
            }
        }

        /// <summary>
        /// Gets or sets the display name of the active sub-estate.
        /// </summary>
        public string SelectedSubEstate
        {
            get => this.selectedSubEstate;
            set
            {
                this.selectedSubEstate = value;
                this.OnPropertyChanged(nameof(this.SelectedSubEstate));
            }
        }

        /// <summary>
        /// Gets or sets the sub-estate picked in the dialog.
        /// </summary>
        public string UserSelectedSubEstate
        {
            get => this.userSelectedSubEstate;
            set
            {
                this.userSelectedSubEstate = value;
                this.OnPropertyChanged(nameof(this.UserSelectedSubEstate));
            }
        }

        /// <summary>
        /// Gets the prompt of the select sub-estate dialog.
        /// </summary>
        public string ResourceMessageSelectSubEstate => Resources.messageSelectSubEstate;

        /// <summary>
        /// Gets the title of the select sub-estate dialog.
        /// </summary>
        public string ResourceTitleSelectSubEstate => Resources.titleSelectSubEstate;

        internal void LaunchSubEstatesDialogCommandImplementation()
        {
            this.SubEstates = this.coordinator.SubEstates
                .Select(name => name == defaultSubEstateDBName ? Resources.defaultSubEstateName : name)
                .ToList();
            this.UserSelectedSubEstate = this.SelectedSubEstate;

            this.selectSubEstateWindow = new SelectSubEstateWindow
            {
                DataContext = this,
                Owner = this.MainWindow
            };

            this.ShowThisDialog(this.selectSubEstateWindow);
        }

        /// <summary>
        /// Makes the picked sub-estate the active one and shows its computers.
        /// </summary>
        internal void SelectSubEstateCommandImplementation()
        {
            this.selectSubEstateWindow?.Close();

            if (string.IsNullOrEmpty(this.UserSelectedSubEstate) || this.UserSelectedSubEstate == this.SelectedSubEstate)
            {
                return;
            }

            string subEstateName = this.UserSelectedSubEstate == Resources.defaultSubEstateName ? defaultSubEstateDBName : this.UserSelectedSubEstate;
            Logger.InfoFormat("Switching to sub-estate {0}.", subEstateName);
            this.coordinator.SetSelectedSubEstate(subEstateName);
            this.RefreshCommandImplementation(true);
        }

        internal void CancelSubEstateSelectionCommandImplementation()
        {
            this.selectSubEstateWindow?.Close();
        }

        #endregion ISelectSubEstateDialog

        #region IAgentStatusWindow

        /// <summary>
        /// Gets or sets the agent deployment status rows.
        /// </summary>
        public ObservableCollection<PackageDeploymentStatusRecord> AgentStatusDataGridItemSource
        {
            get => this.dataGridItemSource;
            set
            {
                this.dataGridItemSource = value;
                this.OnPropertyChanged(nameof(this.AgentStatusDataGridItemSource));
            }
        }

        /// <summary>
        /// Gets the command that opens the agent status window, enabled only when there is status
        /// to show.
        /// </summary>
        public ICommand LaunchAgentStatusWindowCommand => this.launchAgentStatusWindowCommand;

        /// <summary>
        /// Gets the command that opens the agent status window whatever the status.
        /// </summary>
        public ICommand LaunchAgentStatusWindowCommandAlwaysEnabled =>
            this.launchAgentStatusWindowCommandAlwaysEnabled ?? (this.launchAgentStatusWindowCommandAlwaysEnabled = new RelayCommand(this.LaunchAgentStatusWindowCommandImplementation, true));

        /// <summary>
        /// Gets the View - Agent Deployment Status menu text.
        /// </summary>
        public string MenuItemAgentDeploymentStatus => Resources.menuViewAgentStatus;

        /// <summary>
        /// Gets the Close button text.
        /// </summary>
        public string ResourcesCloseButtonText => Resources.CloseButtonText;

        /// <summary>
        /// Gets the title of the agent status window.
        /// </summary>
        public string AgentStatusWindowTitle => Resources.titleAgentStatus;

        /// <summary>
        /// Gets the introduction of the agent status window, with the latest rollout.
        /// </summary>
        public string MessageAgentStatus
        {
            get => this.agentStatusMessage;
            private set
            {
                this.agentStatusMessage = value;
                this.OnPropertyChanged(nameof(this.MessageAgentStatus));
            }
        }

        /// <summary>
        /// Gets or sets the most severe deployment status of all agents; Undefined when none
        /// reported.
        /// </summary>
        public PackageDeploymentStatus SeverestPackageDeploymentStatus
        {
            get => this.severestPackageDeploymentStatus;
            set
            {
                this.severestPackageDeploymentStatus = value;
                this.OnPropertyChanged(nameof(this.SeverestPackageDeploymentStatus));
                this.OnPropertyChanged(nameof(this.DeploymentStatusIconVisibility));
                this.OnPropertyChanged(nameof(this.DeploymentStatusCursor));
            }
        }

        /// <summary>
        /// Gets the visibility of the deployment status icon; collapsed when no agent reported.
        /// </summary>
        public Visibility DeploymentStatusIconVisibility =>
            this.SeverestPackageDeploymentStatus == PackageDeploymentStatus.Undefined ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Gets the cursor over the deployment status icon: a hand when there is status to show.
        /// </summary>
        public Cursor DeploymentStatusCursor =>
            this.SeverestPackageDeploymentStatus == PackageDeploymentStatus.Undefined ? Cursors.Arrow : Cursors.Hand;

        /// <summary>
        /// Gets the header of the agent status window's computer name column.
        /// </summary>
        public string NameHeader => Resources.agentNameColumnText;

        /// <summary>
        /// Gets the header of the agent status window's domain column.
        /// </summary>
        public string DomainHeader => Resources.agentDomainColumnText;

        /// <summary>
        /// Gets the header of the agent status window's status column.
        /// </summary>
        public string StatusHeader => Resources.agentStatusColumnText;

        /// <summary>
        /// Gets the header of the agent status window's details column.
        /// </summary>
        public string DetailsHeader => Resources.agentDetailsColumnText;

        /// <summary>
        /// Refreshes the agent status and opens a window listing it.
        /// </summary>
        internal void LaunchAgentStatusWindowCommandImplementation()
        {
            this.RefreshAgentStatusSummaryData(this.GetAgentStatusData());

            Tuple<int, DateTime> latestMigrationJob = this.coordinator.GetLatestMigrationJob();
            this.MessageAgentStatus = Resources.messageAgentStatus + " " + string.Format(Resources.messageLatestRolloutNumber, latestMigrationJob.Item1, latestMigrationJob.Item2.ToLocalTime());

            var agentStatusWindow = new AgentDeploymentStatusWindow
            {
                DataContext = this,
                Owner = this.MainWindow
            };
            agentStatusWindow.Show();
        }

        /// <summary>
        /// Reads the agent status and the latest rollout from the coordinator.
        /// </summary>
        internal ObservableCollection<PackageDeploymentStatusRecord> GetAgentStatusData()
        {
            return this.GetAgentStatusData(this.coordinator.GetPackageDeploymentStatus().ToList(), this.coordinator.GetRolloutNumber());
        }

        /// <summary>
        /// Turns the agents' reports into status rows. An agent that reported an error shows it;
        /// one that last reported success for an older rollout is waiting, and once the pending
        /// package timeout has passed it counts as timed out (an error with no detail).
        /// </summary>
        /// <param name="agents">The status each migration agent reported.</param>
        /// <param name="latestRollout">The number of the latest rollout.</param>
        internal ObservableCollection<PackageDeploymentStatusRecord> GetAgentStatusData(IList<MigrationAgentStatus> agents, int latestRollout)
        {
            // The agents run on managed computers; their names come from the coordinator's lists
            // rather than the grid, as this may run off the UI thread.
            List<Endpoint> knownEndpoints = new List<Endpoint>();
            if (this.coordinator?.SubestateEndpoints != null)
            {
                knownEndpoints.AddRange(this.coordinator.SubestateEndpoints);
            }

            if (this.coordinator?.HiddenEndpoints != null)
            {
                knownEndpoints.AddRange(this.coordinator.HiddenEndpoints);
            }

            var records = new ObservableCollection<PackageDeploymentStatusRecord>();
            foreach (MigrationAgentStatus agent in agents ?? new List<MigrationAgentStatus>())
            {
                Endpoint endpoint = knownEndpoints.FirstOrDefault(e => e.Sec != null && e.Sec.ComputerId == agent.ComputerID);
                var detail = (MigrationAgentError)agent.Status;

                PackageDeploymentStatus status;
                if (!Enum.IsDefined(typeof(MigrationAgentError), detail))
                {
                    status = PackageDeploymentStatus.UnknownError;
                }
                else if (detail != MigrationAgentError.Success)
                {
                    status = PackageDeploymentStatus.Error;
                }
                else if (agent.Rollout >= latestRollout)
                {
                    status = PackageDeploymentStatus.Success;
                }
                else if (DateTime.UtcNow - agent.LastUpdated > this.pendingPackageTimeout)
                {
                    status = PackageDeploymentStatus.Error;
                }
                else
                {
                    status = PackageDeploymentStatus.OutOfDate;
                }

                // The detail is set before the status, whose setter derives the description from it.
                records.Add(new PackageDeploymentStatusRecord
                {
                    Name = endpoint?.Sec.Name ?? agent.ComputerID.ToString(),
                    Domain = endpoint?.Sec.DomainName ?? string.Empty,
                    Rollout = agent.Rollout,
                    LastUpdatedTime = agent.LastUpdated,
                    PackageDeploymentDetail = detail,
                    PackageDeploymentStatus = status,
                });
            }

            return records;
        }

        /// <summary>
        /// Shows the agent status rows and sums them up for the main window: the most severe
        /// status and how many computers need action.
        /// </summary>
        internal void RefreshAgentStatusSummaryData(ObservableCollection<PackageDeploymentStatusRecord> deploymentStatusRecords)
        {
            deploymentStatusRecords = deploymentStatusRecords ?? new ObservableCollection<PackageDeploymentStatusRecord>();
            this.AgentStatusDataGridItemSource = deploymentStatusRecords;

            // The enum runs from Success to UnknownError in rising severity.
            this.SeverestPackageDeploymentStatus = deploymentStatusRecords.Any()
                ? deploymentStatusRecords.Max(record => record.PackageDeploymentStatus)
                : PackageDeploymentStatus.Undefined;

            int needActionCount = deploymentStatusRecords.Count(record => record.PackageDeploymentStatus != PackageDeploymentStatus.Success);
            this.AgentsNotMigratingComputersText = needActionCount == 0
                ? string.Empty
                : needActionCount == 1 ? Resources.messageAgentTotalNeedActionSingular : string.Format(Resources.messageAgentTotalNeedActionPlural, needActionCount);

            this.AgentSummaryVisibility = deploymentStatusRecords.Any() ? Visibility.Visible : Visibility.Collapsed;
            this.launchAgentStatusWindowCommand.IsEnabled = deploymentStatusRecords.Any();
        }

        #endregion IAgentStatusWindow
    }
}
