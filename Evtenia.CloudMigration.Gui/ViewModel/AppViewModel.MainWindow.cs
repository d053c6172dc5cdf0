namespace Evtenia.CloudMigration.Gui.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Input;
    using Evtenia.CloudMigration.Common;
    using Evtenia.CloudMigration.Cloud;
    using Evtenia.CloudMigration.Coordinator;
    using Evtenia.CloudMigration.Gui.ViewModel.Interfaces;
    using Evtenia.CloudMigration.Reporting;
    using Evtenia.CloudMigration.Rules;

    /// <summary>
    /// The view model.
    /// </summary>
    public partial class AppViewModel : 
        AppViewModelBase,
        IAboutDialog,
        IAuthentication,
        IFirstTime,
        ISecondTime,
        IToken,
        IRemoteSumWindow,
        ISelectSubEstateDialog,
        IColumnFiltering,
        ICustomization,
        IEndpointsDataGrid,
        IExcludeEndpointsDialog,
        IFilteringControl,
        IHyperlinkDialog,
        IMainWindow,
        IMenu,
        IMigrateEndpointsDialog,
        IRebootOptions,
        IReincludeEndpointsDialog,
        IWaitingDialog,
        IWarningWindow
    {
        /// <summary>
        /// Keep track of how many endpoints there are in each state.
        /// </summary>
        internal void UpdateEndpointStateCounts()
        {
            // Every state except All starts at zero, so the indexing below has a key for each
            // state this method adds to.
            endpointStateCounts = new Dictionary<EndpointStateFilter, int>
            {
                { EndpointStateFilter.NotReady, 0 },
                { EndpointStateFilter.Ready, 0 },
                { EndpointStateFilter.Selected, 0 },
                { EndpointStateFilter.Migrating, 0 },
                { EndpointStateFilter.Error, 0 },
                { EndpointStateFilter.Migrated, 0 }
            };

            foreach (ObservableEndpoint endpoint in Endpoints)
            {
                // Entries with a ComputerId of -1 are left out of every per-state count.
                if (endpoint.ComputerId != -1)
                {
                    EndpointStateFilter endpointStateFilter = GetEndpointStateFilter(endpoint);
                    // A marked endpoint counts as Selected ahead of its migration state, as
                    // GetEndpointStateFilter decides.
                    endpointStateCounts[endpointStateFilter]++;
                    // Selected endpoints are also counted as Ready, matching ReadyEndpointsFilter,
                    // which shows both. With 4 Ready and 2 Selected endpoints, the Ready count is
                    // 6 and the Selected count is 2.
                    if (endpointStateFilter == EndpointStateFilter.Selected)
                    {
                        endpointStateCounts[EndpointStateFilter.Ready]++;
                    }
                }
            }

            // One is subtracted from the total for the entry the loop skips by its ComputerId of
            // -1. This matches the per-state counts only while exactly one such entry is in
            // Endpoints.
            EndpointsCountAll = Endpoints.Count - 1;
            EndpointsCountNotReady = endpointStateCounts[EndpointStateFilter.NotReady];
            EndpointsCountReady = endpointStateCounts[EndpointStateFilter.Ready];
            EndpointsCountSelected = endpointStateCounts[EndpointStateFilter.Selected];
            EndpointsCountMigrating = endpointStateCounts[EndpointStateFilter.Migrating];
            EndpointsCountError = endpointStateCounts[EndpointStateFilter.Error];
            EndpointsCountInCentral = endpointStateCounts[EndpointStateFilter.Migrated];
        }

        /// <summary>
        /// Set the endpoint filter that is currently active
        /// </summary>
        internal void SetActiveEndpointsFilter()
        {
            // Each state gets its own predicate. All still applies the column filters held in
            // FilterDataCollectionDynamic.
            switch (currentFilter)
            {
                case EndpointStateFilter.All:
                    EndpointsView.Filter = AllEndpointsFilter;
                    break;
                case EndpointStateFilter.NotReady:
                    EndpointsView.Filter = NotReadyEndpointsFilter;
                    break;
                case EndpointStateFilter.Ready:
                    EndpointsView.Filter = ReadyEndpointsFilter;
                    break;
                case EndpointStateFilter.Selected:
                    EndpointsView.Filter = SelectedEndpointsFilter;
                    break;
                case EndpointStateFilter.Migrating:
                    EndpointsView.Filter = MigratingEndpointsFilter;
                    break;
                case EndpointStateFilter.Error:
                    EndpointsView.Filter = ErrorEndpointsFilter;
                    break;
                case EndpointStateFilter.Migrated:
                    EndpointsView.Filter = InCloudEndpointsFilter;
                    break;
            }

            // Setting Filter already refreshes a collection view in WPF. The explicit Refresh
            // keeps the view current when the same predicate is assigned again after the endpoints
            // or column filters change.
            EndpointsView.Refresh();
            // The selection text depends on which rows the new filter leaves visible, so it is
            // rebuilt after the view refresh.
            RefreshSelectionText();
        }

        /// <summary>
        /// Filter for - no filter other than any study filter - displays all endpoints.
        /// </summary>
        internal bool AllEndpointsFilter(object o)
        {
            // Every state predicate below follows the same rule: an item that is not an
            // ObservableEndpoint throws rather than being hidden, so a wrong item type in the view
            // shows up at once.
            ObservableEndpoint e = o as ObservableEndpoint;
            if (e == null)
            {
                throw new ArgumentException("Wrong type passed to computers filter.");
            }

            // This predicate applies only the column filter criteria, with no state test.
            return endpointStateFilterer.ObjectMeetsFilterCriteria(e, FilterDataCollectionDynamic);
        }

        /// <summary>
        /// Filter for not ready endpoints.
        /// </summary>
        /// <param name="o">
        /// The object to be tested.
        /// </param>
        /// <returns>
        /// True if the endpoint is not ready.
        /// </returns>
        internal bool NotReadyEndpointsFilter(object o)
        {
            ObservableEndpoint e = o as ObservableEndpoint;
            if (e == null)
            {
                throw new ArgumentException("Wrong type passed to computers filter.");
            }

            return endpointStateFilterer.ObjectMeetsFilterCriteria(e, FilterDataCollectionDynamic) &&
                   GetEndpointStateFilter(e) == EndpointStateFilter.NotReady;
        }

        /// <summary>
        /// Filter for ready endpoints.
        /// </summary>
        /// <param name="o">
        /// The object to be tested.
        /// </param>
        /// <returns>
        /// True if the endpoint is ready.
        /// </returns>
        internal bool ReadyEndpointsFilter(object o)
        {
            ObservableEndpoint e = o as ObservableEndpoint;
            if (e == null)
            {
                throw new ArgumentException("Wrong type passed to computers filter.");
            }

            // Column criteria and state are both worked out before the combined test, and both
            // must hold.
            bool endpointMeetsAllFilterCriteria = endpointStateFilterer.ObjectMeetsFilterCriteria(e, FilterDataCollectionDynamic);
            EndpointStateFilter endpointStateFilter = GetEndpointStateFilter(e);
            // Selected endpoints are included because a selected endpoint is still ready. This
            // matches the doubled count in UpdateEndpointStateCounts.
            return endpointMeetsAllFilterCriteria &&
                   (endpointStateFilter == EndpointStateFilter.Ready || endpointStateFilter == EndpointStateFilter.Selected);
        }

        /// <summary>
        /// Filter for endpoints that have been selected to be migrated.
        /// </summary>
        /// <param name="o">
        /// The object to be tested.
        /// </param>
        /// <returns>
        /// True if the endpoint is selected.
        /// </returns>
        internal bool SelectedEndpointsFilter(object o)
        {
            ObservableEndpoint e = o as ObservableEndpoint;
            if (e == null)
            {
                throw new ArgumentException("Wrong type passed to computers filter.");
            }

            return endpointStateFilterer.ObjectMeetsFilterCriteria(e, FilterDataCollectionDynamic) &&
                   GetEndpointStateFilter(e) == EndpointStateFilter.Selected;
        }

        /// <summary>
        /// Filter for migrating endpoints
        /// </summary>
        /// <param name="o">
        /// The object to be tested.
        /// </param>
        /// <returns>
        /// True if the endpoint is migrating.
        /// </returns>
        internal bool MigratingEndpointsFilter(object o)
        {
            ObservableEndpoint e = o as ObservableEndpoint;
            if (e == null)
            {
                throw new ArgumentException("Wrong type passed to computers filter.");
            }

            return endpointStateFilterer.ObjectMeetsFilterCriteria(e, FilterDataCollectionDynamic) &&
                   GetEndpointStateFilter(e) == EndpointStateFilter.Migrating;
        }

        /// <summary>
        /// Filter for error endpoints
        /// </summary>
        /// <param name="o">
        /// The object to be tested.
        /// </param>
        /// <returns>
        /// True if the endpoint is in error.
        /// </returns>
        internal bool ErrorEndpointsFilter(object o)
        {
            ObservableEndpoint e = o as ObservableEndpoint;
            if (e == null)
            {
                throw new ArgumentException("Wrong type passed to computers filter.");
            }

            return endpointStateFilterer.ObjectMeetsFilterCriteria(e, FilterDataCollectionDynamic) &&
                   GetEndpointStateFilter(e) == EndpointStateFilter.Error;
        }

        /// <summary>
        /// Filter for in cloud endpoints
        /// </summary>
        /// <param name="o">
        /// The object to be tested.
        /// </param>
        /// <returns>
        /// True if the endpoint is in the cloud.
        /// </returns>
        internal bool InCloudEndpointsFilter(object o)
        {
            ObservableEndpoint e = o as ObservableEndpoint;
            if (e == null)
            {
                throw new ArgumentException("Wrong type passed to computers filter.");
            }

            return endpointStateFilterer.ObjectMeetsFilterCriteria(e, FilterDataCollectionDynamic) &&
                   GetEndpointStateFilter(e) == EndpointStateFilter.Migrated;
        }

        /// <summary>
        /// Gets the EndpointState that takes precedence with regards to various endpoint properties.
        /// </summary>
        /// <param name="endpoint">
        /// The endpoint to calculate the EndpointState for
        /// </param>
        /// <returns>
        /// The current EndpointState
        /// </returns>
        internal EndpointStateFilter GetEndpointStateFilter(ObservableEndpoint endpoint)
        {
            // When the filterer reports a non-default behaviour for the endpoint, the endpoint
            // takes the active state filter as its state. It then passes whichever state predicate
            // is active, and is counted under that state.
            IFilterable filterable = endpoint;
            if (filterable != null && filterable.GetFilterBehaviour() != default(FilterBehaviour))
            {
                // endpoint ignored by filterer
                return currentFilter;
            }

            // A mark for migration overrides the migration state, so a marked endpoint is Selected
            // even if it errored or already migrated. GetMigrationStatusText checks the error
            // states first, so the status column can differ from this state.
            if (endpoint.MarkedForMigration)
            {
                return EndpointStateFilter.Selected;
            }

            switch (endpoint.EndpointMigrationState)
            {
                // All three completed outcomes, including those with errors or remediation
                // failure, count as Migrated.
                case EndpointMigrationState.Migrated:
                    return EndpointStateFilter.Migrated;
                case EndpointMigrationState.MigratedWithErrors:
                    return EndpointStateFilter.Migrated;
                case EndpointMigrationState.CloudAvailableWithErrors:
                    return EndpointStateFilter.Migrated;
                // EndpointError, Rejected and PendingTimeout are shown as errors unless the administrator
                // excluded the endpoint; excluded endpoints count as NotReady.
                case EndpointMigrationState.EndpointError:
                case EndpointMigrationState.Rejected:
                case EndpointMigrationState.PendingTimeout:
                    return endpoint.ExcludedByAdministrator ? EndpointStateFilter.NotReady : EndpointStateFilter.Error;
                case EndpointMigrationState.Migrating:
                    return EndpointStateFilter.Migrating;
                case EndpointMigrationState.NotMigrating:
                    // A NotMigrating endpoint is Ready only when it is not excluded and its
                    // severity is neither Unfixable nor Fixable.
                    bool notReady = endpoint.ExcludedByAdministrator || endpoint.Severity == RuleSeverity.Unfixable || endpoint.Severity == RuleSeverity.Fixable;
                    return notReady ? EndpointStateFilter.NotReady : EndpointStateFilter.Ready;
                // Any migration state not listed here falls into Error, so a newly added state
                // appears under the error filter until it is mapped.
                default:
                    return EndpointStateFilter.Error;
            }
        }

        /// <summary>
        /// filter changed handler
        /// </summary>
        internal void FilterChangedCommandImplementation(EndpointStateFilter selectedFilter)
        {
            // Row selection is cleared before switching, so rows hidden by the new filter do not
            // stay selected.
            TargetDataGrid?.SelectedItems.Clear();
            FilterChangedCommand.CanExecute(false);

            // The filter must be stored before the property notifications, because the
            // Filter...IsActive properties are read back as soon as they are raised.
            currentFilter = selectedFilter;
            OnPropertyChanged("FilterAllIsActive");
            OnPropertyChanged("FilterNotReadyIsActive");
            OnPropertyChanged("FilterReadyIsActive");
            OnPropertyChanged("FilterSelectedIsActive");
            OnPropertyChanged("FilterMigratingIsActive");
            OnPropertyChanged("FilterErrorIsActive");
            OnPropertyChanged("FilterMigratedIsActive");

            // The view is refiltered only after currentFilter is set, since
            // SetActiveEndpointsFilter switches on it.
            SetActiveEndpointsFilter();

            // The highlighted endpoint is dropped because it may no longer be visible. Command
            // states are then recomputed for the empty selection.
            HighlightedEndpoint = null;
            UpdateStatusForCommands();
            FilterChangedCommand.CanExecute(true);
        }

        /// <summary>
        /// Gets the close hyperlink dialog command.
        /// </summary>
        public ICommand CloseHyperlinkDialogCommand { get; private set; }

        /// <summary>
        /// The close hyperlink dialog command.
        /// </summary>
        private void CloseHyperlinkDialogCommandImplementation()
        {
            hyperlinkDialog.Close();
        }

        /// <summary>
        /// Gets the create cloud account command.
        /// </summary>
        /// <value>
        /// The create cloud account command.
        /// </value>
        public ICommand CreateCloudAccountCommand => createCloudAccountCommand;

        /// <summary>
        /// Gets the go to central command.
        /// </summary>
        /// <value>
        /// The go to central command.
        /// </value>
        public ICommand GoToCentralCommand => goToCentralCommand;

        /// <summary>
        /// Gets the display about dialog command.
        /// </summary>
        /// <value>
        /// The display about dialog command.
        /// </value>
        public ICommand DisplayAboutDialogCommand => displayAboutDialogCommand;

        /// <summary>
        /// Gets the display help command.
        /// </summary>
        /// <value>
        /// The display help command.
        /// </value>
        public ICommand DisplayHelpCommand => displayHelpCommand;

        /// <summary>
        /// Gets the export command.
        /// </summary>
        /// <value>
        /// The export command.
        /// </value>
        public ICommand ExportCommand => exportCommand;

        /// <summary>
        /// Export CSV button text property.
        /// </summary>
        /// <value>
        /// The export button text.
        /// </value>
        public string ExportText { get; private set; }

        /// <summary>
        /// Gets the launch authentication dialog command.
        /// </summary>
        /// <value>
        /// The launch authentication dialog command.
        /// </value>
        public ICommand LaunchAuthenticationDialogCommand => launchAuthenticationDialogCommand;

        /// <summary>
        /// Gets the launch reboot dialog command.
        /// </summary>
        /// <value>
        /// The launch reboot dialog command.
        /// </value>
        public ICommand LaunchRebootDialogCommand => launchRebootOptionsDialogCommand;
 
        /// <summary>
        /// Gets the launch sub estates dialog command.
        /// </summary>
        /// <value>
        /// The launch sub estates dialog command.
        /// </value>
        public ICommand LaunchSubEstatesDialogCommand => launchSubEstatesDialogCommand;
    
        /// <summary>
        /// Gets or sets a value indicating whether the agent summary dialog is visible.
        /// </summary>
        /// <value>
        /// The agent summary dialog visibility.
        /// </value>
        public Visibility AgentSummaryVisibility
        {
            get => agentSummaryVisibility;
            private set
            {
                agentSummaryVisibility = value;
                OnPropertyChanged("AgentSummaryVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the description of the new version available link.
        /// </summary>
        /// <value>
        /// The description of the banner text link.
        /// </value>
        public string NewVersionAvailableLink
        {
            get
            {
                // An empty or null stored link falls back to the built-in default address, so the
                // banner link is never empty.
                if (!String.IsNullOrEmpty(newVersionAvailableLink))
                {
                    return newVersionAvailableLink;
                }

                return "https://www.vendor.example/";
            }
            private set
            {
                // An unchanged value returns without raising PropertyChanged, so bindings are not
                // refreshed needlessly.
                if (value == newVersionAvailableLink)
                {
                    return;
                }

                newVersionAvailableLink = value;
                OnPropertyChanged("NewVersionAvailableLink");
            }
        }

        /// <summary>
        /// Gets or sets the description of the new version available text.
        /// </summary>
        /// <value>
        /// The description of the new version available text.
        /// </value>
        public string NewVersionAvailableText
        {
            get => newVersionAvailableText;
            private set
            {
                // An unchanged value returns without raising PropertyChanged.
                if (value == newVersionAvailableText)
                {
                    return;
                }

                newVersionAvailableText = value;
                OnPropertyChanged("NewVersionAvailableText");
            }
        }

        /// <summary>
        /// The toggle select button text
        /// </summary>
        /// <value>
        /// The resources button toggle select text.
        /// </value>
        public string ResourcesButtonToggleSelect
        {
            get => resourcesButtonToggleSelect;
            private set
            {
                resourcesButtonToggleSelect = value;
                OnPropertyChanged("ResourcesButtonToggleSelect");
            }
        }

        /// <summary>
        /// Gets the exit command.
        /// </summary>
        /// <value>
        /// The exit command.
        /// </value>
        public ICommand OnExitCommand => onExitCommand;

        /// <summary>
        /// Gets the agent dialog exit command.
        /// </summary>
        /// <value>
        /// The agent dialog exit command.
        /// </value>
        public ICommand AgentDialogExitCommand => agentDialogExitCommand;

        /// <summary>
        /// Gets the command for the view refresh
        /// </summary>
        /// <value>
        /// The command for the view refresh.
        /// </value>
        public ICommand RefreshCommand => refreshCommand;

        /// <summary>
        /// Refresh button text property.
        /// </summary>
        /// <value>
        /// The refresh button text.
        /// </value>
        public string RefreshText { get; private set; }

        /// <summary>
        /// Gets the agent status button text from the resource file.
        /// </summary>
        /// <value>
        /// The agent status button text.
        /// </value>
        public string ResourcesButtonAgentStatus => Properties.Resources.buttonAgentStatus;

        /// <summary>
        /// Gets the login button text from the resource file.
        /// </summary>
        /// <value>
        /// The login button text.
        /// </value>
        public string ResourcesButtonLogin => Properties.Resources.buttonLogin;

        /// <summary>
        /// Gets the "No" button text from the resource file.
        /// </summary>
        /// <value>
        /// The "No" button text.
        /// </value>
        public string ResourcesButtonNo => Properties.Resources.buttonNo;

        /// <summary>
        /// Gets the "Yes" button text from the resource file.
        /// </summary>
        /// <value>
        /// The "Yes" button text.
        /// </value>
        public string ResourcesButtonYes => Properties.Resources.buttonYes;
        
        /// <summary>
        /// Gets or sets the tile string.
        /// </summary>
        /// <value>
        /// The title string.
        /// </value>
        public string ResourcesTitle
        {
            get => titleStr;
            set
            {
                titleStr = value;
                OnPropertyChanged("ResourcesTitle");
            }
        }
        
        /// <summary>
        /// Gets or sets the details about the currently selected endpoint
        /// </summary>
        /// <value>
        /// The details about the currently selected endpoint.
        /// </value>
        public FlowDocument SelectedEndpointDetails
        {
            get => selectedEndpointDetails;
            set
            {
                selectedEndpointDetails = value;
                OnPropertyChanged("SelectedEndpointDetails");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the select button is enabled.
        /// </summary>
        /// <value>
        /// The select button enabled.
        /// </value>
        public bool SelectButtonEnabled
        {
            get => selectButtonEnabled;
            private set
            {
                selectButtonEnabled = value;
                OnPropertyChanged("SelectButtonEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the whether we should hide ui components that are accessible in basic mode
        /// </summary>
        /// <value>
        /// The visibility value.
        /// </value>
        public Visibility HideInBasicMode
        {
            get => hideInBasicMode;
            private set
            {
                hideInBasicMode = value;
                OnPropertyChanged("HideInBasicMode");
            }
        }

        /// <summary>
        /// Gets or sets the whether we should collapse ui components that are accessible in basic mode
        /// </summary>
        /// <value>
        /// The visibility value.
        /// </value>
        public Visibility CollapseInBasicMode
        {
            get => collapseInBasicMode;
            private set
            {
                collapseInBasicMode = value;
                OnPropertyChanged("CollapseInBasicMode");
            }
        }

        /// <summary>
        /// Gets or sets the whether we should hide ui components that are accessible in basic mode
        /// </summary>
        /// <value>
        /// The visibility value.
        /// </value>
        public Visibility HideInAuthenticatedMode
        {
            get => hideInAuthenticatedMode;
            private set
            {
                hideInAuthenticatedMode = value;
                OnPropertyChanged("HideInAuthenticatedMode");
            }
        }

        /// <summary>
        /// Gets or sets the whether we should collapse ui components that are accessible in basic mode
        /// </summary>
        /// <value>
        /// The visibility value.
        /// </value>
        public Visibility CollapseInAuthenticatedMode
        {
            get => collapseInAuthenticatedMode;
            private set
            {
                collapseInAuthenticatedMode = value;
                OnPropertyChanged("CollapseInAuthenticatedMode");
            }
        }

        /// <summary>
        /// Gets or sets the whether we should offer GroupHierarchy migration
        /// </summary>
        /// <value>
        /// The visibility value for GroupHiereachy migration.
        /// </value>
        public Visibility EnableGroupHierarchyMigration
        {
            get => enableGroupHierarchyMigration;
            set
            {
                enableGroupHierarchyMigration = value;
                OnPropertyChanged("EnableGroupHierarchyMigration");
            }
        }

        /// <summary>
        /// Gets the select exclude endpoints command.
        /// </summary>
        /// <value>
        /// The select exclude endpoints command.
        /// </value>
        public ICommand SelectExcludeEndpointsCommand => selectExcludeEndpointsCommand;

        /// <summary>
        /// Gets or sets the selection text for displaying how many selected vs how many migratable.
        /// </summary>
        /// <value>
        /// The selection text.
        /// </value>
        public string SelectionText
        {
            get => selectionText;
            private set
            {
                selectionText = value;
                OnPropertyChanged("SelectionText");
            }
        }

        /// <summary>
        /// Gets the select re-include endpoints command.
        /// </summary>
        /// <value>
        /// The select re-include endpoints command.
        /// </value>
        public ICommand SelectReincludeEndpointsCommand => selectReincludeEndpointsCommand;

        /// <summary>
        /// Gets or sets the ui text at the top displaying current session information
        /// </summary>
        /// <value>
        /// The session information text.
        /// </value>
        public string SessionText
        {
            get => sessionText;
            private set
            {
                sessionText = value;
                OnPropertyChanged("SessionText");
            }
        }

        /// <summary>
        /// Gets or sets the string to display in the generator tab of dlgAgentStatus.
        /// </summary>
        /// <value>
        /// value indicating whether Do you want to configure machines.
        /// </value>
        public string AgentsNotMigratingComputersText
        {
            get => agentsNotMigratingComputersText;
            internal set
            {
                agentsNotMigratingComputersText = value;
                OnPropertyChanged("AgentsNotMigratingComputersText");
            }
        }

        /// <summary>
        /// Gets the click handler for the "migrate" button
        /// </summary>
        /// <value>
        /// The migrate endpoints command.
        /// </value>
        public ICommand UserMigrateEndpointsCommand => userMigrateEndpointsCommand;

        /// <summary>
        /// Gets or sets the warning code
        /// </summary>
        /// <value>
        /// The warning code.
        /// </value>
        public int WarningCode
        {
            get => warningCode;
            private set
            {
                warningCode = value;
                OnPropertyChanged("WarningCode");
            }
        }

        /// <summary>
        /// Gets or sets the warning text
        /// </summary>
        /// <value>
        /// The warning text.
        /// </value>
        public string WarningText
        {
            get => warningText;
            private set
            {
                warningText = value;
                OnPropertyChanged("WarningText");
            }
        }

        /// <summary>
        /// Gets the Export button command.
        /// </summary>
        /// <value>
        /// The Export button command.
        /// </value>
        internal virtual IRelayCommand InternalExportCommand => exportCommand;

        /// <summary>
        /// Gets the refresh button command.
        /// </summary>
        /// <value>
        /// The refresh button command.
        /// </value>
        internal virtual IRelayCommand InternalRefreshCommand => refreshCommand;

        /// <summary>
        /// Gets the click handler for the "migrate" button.
        /// </summary>
        /// <value>
        /// The migrate endpoints command.
        /// </value>
        internal virtual IRelayCommand InternalUserMigrateEndpointsCommand => userMigrateEndpointsCommand;

        /// <summary>
        /// Handles the version status event and updates the new version banner.
        /// </summary>
        public void VersionStatusEventHandler(object sender, VersionEventArgs eventArgs)
        {
            // The running assembly's version is compared with the latest version reported in the
            // event metadata.
            Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            // The banner text is set only once, while it is still empty, and only when the
            // reported version is newer. It is never cleared here.
            if (String.IsNullOrEmpty(NewVersionAvailableText) && eventArgs.MtcMetadata.LatestVersion > currentVersion)
            {
                NewVersionAvailableText = Properties.Resources.newVersionAvailableText;
            }

            // The link is replaced on every event. A null DownloadUri stores null, and the getter
            // then returns its default address.
            NewVersionAvailableLink = eventArgs.MtcMetadata.DownloadUri == null ? null : eventArgs.MtcMetadata.DownloadUri.AbsoluteUri;
        }

        /// <summary>
        /// The concatenate Rules And Remediations.
        /// </summary>
        /// <param name="endpoint">
        /// The endpoint with the Rules and Remediation.
        /// </param>
        /// <param name="presentationType">
        /// The tool tip type.
        /// </param>
        /// <param name="combineMultipleReasons">
        /// A value indicating whether reasons are combined.
        /// </param>
        /// <param name="verticalList">
        /// A value indicating whether to cut out new lines.
        /// </param>
        /// <returns>
        /// A string of the concatenated reasons.
        /// </returns>
        internal static string ConcatenateRulesAndRemediations(Endpoint endpoint, RuleSetPresentation presentationType, bool combineMultipleReasons, bool verticalList)
        {
            // strictly speaking the reason the endpoint failed to migrate might be due to failure of the agent install, not the cloud upgrade
            // and replace, so this string should really be conditional on the error type, but the descriptions of the errors that prevent
            // migration to cloud are a subset of those that would cause a cloud install/upgrade/replace to fail, so for now we'll assume
            // the endpoint timed out because of a transport/SaaS issue
            if (presentationType == RuleSetPresentation.Errors && (endpoint.Sec.MigrationState == EndpointMigrationState.Rejected
                                                                   || endpoint.Sec.MigrationState == EndpointMigrationState.EndpointError
                                                                   || endpoint.Sec.MigrationState == EndpointMigrationState.PendingTimeout))
            {
                // EndpointError, Rejected and PendingTimeout are handled before the cloud error states, so these
                // three always get the timed-out text in the Errors view, even if they are also
                // listed as cloud error states.
                return Properties.Resources.timedOut;
            }

            // Cloud error states show a fixed installation error text instead of the individual
            // rule texts.
            if (presentationType == RuleSetPresentation.Errors && RuleConstants.TheCloudErrorStates.Contains(endpoint.Sec.MigrationState))
            {
                // Operating system codes 8 and 9 get their own installation error resource text.
                return endpoint.Sec.OperatingSystemCode == (int)OperatingSystemCode.Windows2003 || endpoint.Sec.OperatingSystemCode == (int)OperatingSystemCode.WindowsXp
                           ? Properties.Resources.installationError2003Xp
                           : Properties.Resources.installationError;
            }

            StringBuilder sb = new StringBuilder();
            // The separator starts empty and is set after the first appended reason, so the result
            // has no leading separator.
            string sep = string.Empty;

            // Get the rule set results based on the presentation type.
            RuleTextResource[] ruleSetResult = endpoint.RuleDescriptionAndRemediations.ToArray();

            // Only descriptions that pass the rule-set checks are counted, so count is the number
            // of reasons actually appended.
            int count = 0;

            // Build the rule string and remediation string
            foreach (RuleTextResource rule in ruleSetResult)
            {
                // Rules with a blank failure description are skipped entirely and add neither text
                // nor a separator.
                if (!string.IsNullOrWhiteSpace(rule.FailureDescription))
                {
                    // If the presentation type is "Errors", then only display rules from the Upgrade Ruleset, which are titled Bootstraper Errors
                    if (presentationType == RuleSetPresentation.Errors && rule.RuleSetName != "Bootstrapper errors")
                    {
                        continue;
                    }

                    // If the presentation type is not Errors, then skip rules from the Upgrade Ruleset
                    if (presentationType != RuleSetPresentation.Errors && rule.RuleSetName == "Bootstrapper errors")
                    {
                        continue;
                    }

                    sb.Append(sep);

                    // A vertical list separates reasons with a newline; otherwise the shared
                    // ListItemSeparator is used.
                    sep = verticalList ? VerticalListItemSeparator : ListItemSeparator;

                    sb.Append(rule.FailureDescription);
                    ++count;
                    // Only the reasons-and-remediations view appends a remedy, and only when the
                    // rule has one. It is written after the description, between
                    // BeginRemediationTextSeparator and a closing parenthesis.
                    if (presentationType == RuleSetPresentation.NotCloudReadyReasonsAndRemediations && !string.IsNullOrWhiteSpace(rule.FailureRemedy))
                    {
                        // If there is something in the rule remediation, add it
                        sb.Append(BeginRemediationTextSeparator);
                        sb.Append(rule.FailureRemedy);
                        sb.Append(EndRemediationTextSeparator);
                    }
                }
            }

            // With combining on and two or more reasons, only the count is returned. For example,
            // three reasons give the multipleReasons text formatted with 3. A single reason is
            // returned as its own text, and no reasons give an empty string.
            return count > 1 && combineMultipleReasons
                       ? string.Format(CultureInfo.CurrentUICulture, Properties.Resources.multipleReasons, count)
                       : sb.ToString();
        }

        /// <summary>
        /// Converts/copies a collection of Endpoints from the coordinator into the format needed for the GUI
        /// </summary>
        /// <param name="coordinatorEndpoints">
        /// The endpoints provided by the coordinator
        /// </param>
        /// <returns>
        /// The copy of the endpoints in the format the GUI needs
        /// </returns>
        internal static ObservableCollection<ObservableEndpoint> ConvertEndpointCollection(IEnumerable<Endpoint> coordinatorEndpoints)
        {
            ObservableCollection<ObservableEndpoint> endpoints = new ObservableCollection<ObservableEndpoint>();

            foreach (Endpoint endpoint in coordinatorEndpoints)
            {
                // Null feature lists are replaced with empty ones here, so the Except below never
                // gets a null. InstalledFeatures itself is still copied as is.
                List<EndpointFeature> activeFeatures = endpoint.Sec.ActiveFeatures ?? new List<EndpointFeature>();
                List<EndpointFeature> installedFeatures = endpoint.Sec.InstalledFeatures ?? new List<EndpointFeature>();

                // All three reason texts use a vertical list without combining, so they hold every
                // reason on its own line.
                endpoints.Add(new ObservableEndpoint
                {
                    ComputerId = endpoint.Sec.ComputerId,
                    Name = endpoint.Sec.Name,
                    DomainName = endpoint.Sec.DomainName,
                    Description = endpoint.Sec.Description,
                    DnsName = endpoint.Sec.DnsName,
                    Ip4Address = endpoint.Sec.Ip4Address,
                    OperatingSystemCode = endpoint.Sec.OperatingSystemCode,
                    ServicePack = endpoint.Sec.ServicePack,
                    IdentityTag = endpoint.Sec.IdentityTag,
                    LastMessageTime = endpoint.Sec.LastMessageTime,
                    LastLoggedOnUser = endpoint.Sec.LastLoggedOnUser,
                    SavVersion = endpoint.Sec.SavVersion,
                    IsAdSyncAutoProtected = endpoint.Sec.IsAdSyncAutoProtected,
                    InstalledFeatures = endpoint.Sec.InstalledFeatures,
                    ActiveFeatures = activeFeatures,
                    InactiveFeatures = installedFeatures.Except(activeFeatures).ToList(),
                    ServerRoles = endpoint.Sec.ServerRoles,
                    PrimaryUpdateLocationIsUncPath = endpoint.Sec.PrimaryUpdateLocationIsUncPath,
                    PrimaryUpdateLocation = endpoint.Sec.PrimaryUpdateLocation,
                    ExcludedByAdministrator = endpoint.Sec.ExcludedByAdministrator,
                    ExclusionReason = endpoint.Sec.ExclusionReason,
                    Migratable = endpoint.MigrationAbility.IsCloudReady(),

                    NotCloudReadyReasons = ConcatenateRulesAndRemediations(endpoint, RuleSetPresentation.NotCloudReadyReasons, false, true),
                    NotCloudReadyReasonsAndRemediations = ConcatenateRulesAndRemediations(endpoint, RuleSetPresentation.NotCloudReadyReasonsAndRemediations, false, true),
                    Errors = ConcatenateRulesAndRemediations(endpoint, RuleSetPresentation.Errors, false, true),

                    EndpointMigrationState = endpoint.Sec.MigrationState,
                    GroupPath = endpoint.Sec.GroupPath,
                    Severity = endpoint.Severity,
                    MarkedForMigration = endpoint.Migrate,

                    CombinedStatus = new CombinedStatus
                    {
                        Endpoint = endpoint,
                        Icon = GetRuleSeverityIcon(endpoint),
                        MigrationStatus = GetMigrationStatusText(endpoint),
                        MigrationStatusAdditional = GetMigrationStatusAdditional(endpoint)
                    }
                });
            }

            return endpoints;
        }

        /// <summary>
        /// create cloud account command implementation.
        /// </summary>
        internal static void CreateCloudAccountCommandImplementation()
        {
            Browser.Launch(Properties.Resources.createCloudAccountLink);
        }

        /// <summary>
        /// go to central command implementation.
        /// </summary>
        internal void GoToCentralCommandImplementation()
        {
            Browser.Launch(configurationOptions.CloudUrl.AbsoluteUri);
        }

        /// <summary>
        /// The display cloud license info command implementation.
        /// </summary>
        internal static void DisplayCloudLicenseInfoCommandImplementation()
        {
        }

        /// <summary>
        /// The display help command implementation.
        /// </summary>
        internal static void DisplayHelpCommandImplementation()
        {
            Browser.Launch(Properties.Resources.helpUrl);
        }

        /// <summary>
        /// Gets an additional migration status text for the endpoint.
        /// </summary>
        /// <param name="endpoint">
        /// The endpoint to get the status for.
        /// </param>
        /// <returns>
        /// A string that says what the current migration status is.
        /// </returns>
        internal static string GetMigrationStatusAdditional(Endpoint endpoint)
        {
            // While migration is running, the extra text shows when it started, in local time,
            // formatted with the current culture.
            if (endpoint.Sec.MigrationState == EndpointMigrationState.Migrating)
            {
                // display time elapsed in migration state Migrating
                DateTime t = endpoint.Sec.MigrationStateTimestamp.ToLocalTime();
                return string.Format(CultureInfo.CurrentUICulture, "({0} {1})", Properties.Resources.since, t.ToShortDateString() + " " + t.ToShortTimeString());
            }

            // Error states show the combined error reasons in parentheses. An empty result stays
            // empty rather than becoming "()".
            if (RuleConstants.TheMigrationErrorStates.Contains(endpoint.Sec.MigrationState) || RuleConstants.TheCloudErrorStates.Contains(endpoint.Sec.MigrationState))
            {
                // include the reasons why it's an error
                string errors = ConcatenateRulesAndRemediations(endpoint, RuleSetPresentation.Errors, true, false);
                if (errors != string.Empty)
                {
                    errors = string.Format(CultureInfo.CurrentUICulture, "({0})", errors);
                }

                return errors;
            }

            // All other states show the not-cloud-ready reasons in parentheses, or nothing when
            // there are none.
            string reasons = ConcatenateRulesAndRemediations(endpoint, RuleSetPresentation.NotCloudReadyReasons, true, false);
            if (reasons != string.Empty)
            {
                return string.Format(CultureInfo.CurrentUICulture, "({0})", reasons);
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the text to display in the migration status column for the provided endpoint.
        /// </summary>
        /// <param name="endpoint">
        /// The endpoint to get the status for.
        /// </param>
        /// <returns>
        /// A string that says what the current migration status is.
        /// </returns>
        internal static string GetMigrationStatusText(Endpoint endpoint)
        {
            // Error states are checked before the migration mark, so an endpoint that failed still
            // shows an error here even when it is marked.
            if (endpoint.Sec.MigrationState == EndpointMigrationState.EndpointError ||
                endpoint.Sec.MigrationState == EndpointMigrationState.Rejected ||
                endpoint.Sec.MigrationState == EndpointMigrationState.PendingTimeout)
            {
                return Properties.Resources.migrationStatusError;
            }

            if (RuleConstants.TheCloudErrorStates.Contains(endpoint.Sec.MigrationState))
            {
                return Properties.Resources.migrationStatusCloudError;
            }

            // A marked endpoint shows as selected whatever its non-error migration state is.
            if (endpoint.Migrate)
            {
                // Overriding the state here allows us to show if the endpoint is selected for migration or not.
                return Properties.Resources.migrationStatusSelected;
            }

            // The resource key is built from the enum name, so each state needs a matching
            // "migrationStatus" resource entry. A missing entry yields null, which is handled
            // below.
            string state = Properties.Resources.ResourceManager.GetString(string.Format("migrationStatus{0}", endpoint.Sec.MigrationState));

            // Test for cloud readiness... we should always be in a known state in the
            // gui with respect to migration status and migration ability
            if (endpoint.Sec.MigrationState == EndpointMigrationState.NotMigrating || string.IsNullOrEmpty(state))
            {
                // Exclusion by the administrator always shows NotReady. Otherwise the text follows
                // IsCloudReady, so a NotMigrating state can still show as Ready.
                state = endpoint.Sec.ExcludedByAdministrator
                            ? Properties.Resources.migrationStatusNotReady
                            : endpoint.MigrationAbility.IsCloudReady() ? Properties.Resources.migrationStatusReady : Properties.Resources.migrationStatusNotReady;
            }

            return state;
        }
    }
}
