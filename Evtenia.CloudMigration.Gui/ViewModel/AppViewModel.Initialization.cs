/*
 * Builds the main view model that the WPF windows bind to. The constructor stores the coordinator,
 * configuration options, environment checker and persisted window details, calls Initialize to
 * create the endpoint collection, its default view, the relay commands and the reusable dialog
 * windows, and then subscribes to coordinator events. The handlers queue their property and
 * warning updates onto the WPF dispatcher with BeginInvoke. Endpoint status changes are subscribed
 * only when StartUpFinished ends start-up mode. Static helpers turn environment status into launch
 * notices and diagnostic codes, and ShowThisDialog makes a modal dialog the application's
 * MainWindow while it is open.
 */
#define CODE_ANALYSIS

namespace Evtenia.CloudMigration.Gui.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Web;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using Evtenia.CloudMigration.Common;
    using Evtenia.CloudMigration.Coordinator;
    using Evtenia.CloudMigration.Gui.Properties;
    using Evtenia.CloudMigration.Gui.View.Windows;
    using Evtenia.CloudMigration.Gui.ViewModel.Interfaces;

    public partial class AppViewModel : AppViewModelBase, IAboutDialog, IAuthentication, IFirstTime, ISecondTime, IToken, IRemoteSumWindow, ISelectSubEstateDialog, IColumnFiltering,
        ICustomization, IEndpointsDataGrid, IExcludeEndpointsDialog, IFilteringControl, IHyperlinkDialog, IMainWindow, IMenu, IMigrateEndpointsDialog, IRebootOptions,
        IReincludeEndpointsDialog, IWaitingDialog, IWarningWindow
    {
        private readonly CidUpdater cidUpdater = new CidUpdater(true);

        /// <summary>
        /// Starts true, so a success event that arrives before any loss changes nothing. The lost
        /// handler clears it, and the next success event restores the session text and the warning,
        /// then sets it back to true.
        /// </summary>
        private bool lastSessionWasSuccess = true;

        public AppViewModel(
            IMigrationCoordinator coordinator,
            IConfigurationOptions configurationOptions,
            IEnvironmentChecker environmentChecker,
            WindowDetailsPersistence windowDetailsPersistence)
        {
            // Start-up mode lasts until StartUpFinished clears it. The test constructor never sets
            // it, so there it stays false.
            IsStartUpMode = true;

            this.coordinator = coordinator;
            this.configurationOptions = configurationOptions;
            this.environmentChecker = environmentChecker;
            this.WindowDetailsPersistence = windowDetailsPersistence;
            // Initialize has to run after the fields above are assigned. It reads
            // configurationOptions.PendingPackageTimeoutHours and hands the coordinator to the
            // ReportWriter, so calling it earlier would hit null fields.
            this.Initialize();

            // Acts only on a recovery, when the previous event was a loss. The text then depends
            // on whether the coordinator has a cloud session state, with None giving the basic
            // assessment mode text.
            this.coordinator.CloudSessionSuccessEvent += (sender, e) =>
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!this.lastSessionWasSuccess)
                    {
                        this.SessionText = this.coordinator.CloudSessionState == SessionState.None ? Resources.basicAssessmentMode : Resources.cloudSessionConnected;
                        this.UpdateWarning((int)DiagnosticCode.Ok, true, string.Empty);
                        this.lastSessionWasSuccess = true;
                    }
                }));
            };

            // Records the loss and shows the disconnected text, which is empty if that resource is
            // missing. It raises the disconnected diagnostic and re-enables the authentication
            // command so the user can sign in again.
            this.coordinator.CloudSessionLostEvent += (sender, e) =>
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.lastSessionWasSuccess = false;
                    this.SessionText = Resources.ResourceManager.GetString("cloudSessionDisconnected") ?? string.Empty;
                    this.UpdateWarning((int)DiagnosticCode.DisconnectedFromCentral, true, null);
                    this.launchAuthenticationDialogCommand.IsEnabled = true;
                }));
            };

            // Each download status event sets two diagnostics at once. The connection flag drives
            // the possibly-out-of-date warning and the download flag drives the download-problem
            // warning.
            this.coordinator.CloudAssessmentDataDownloadStatusEvent += (sender, e) =>
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.UpdateWarning((int)DiagnosticCode.CloudAssessmentDataPossiblyOutOfDate, e.ConnectionProblem, null);
                    this.UpdateWarning((int)DiagnosticCode.CloudAssessmentDataDownloadProblem, e.DownloadProblem, null);
                }));
            };

            this.coordinator.CloudEndpointDataDownloadStatusEvent += (sender, e) =>
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.UpdateWarning((int)DiagnosticCode.CloudEndpointDataPossiblyOutOfDate, e.ConnectionProblem, null);
                    this.UpdateWarning((int)DiagnosticCode.CloudEndpointDataDownloadProblem, e.DownloadProblem, null);
                }));
            };

            // These two handlers forward to named methods that do their own dispatcher
            // marshalling.
            this.coordinator.AgentStatusChangeEvent += (sender, e) =>
            {
                this.OnCoordinatorAgentStatusChangeEvent(sender, e);
            };

            this.coordinator.SessionExpiredEvent += (sender, e) =>
            {
                this.OnCoordinatorSessionExpiredEvent(sender, e);
            };
        }

        // Constructor used for test classes
        internal AppViewModel(WindowDetailsPersistence windowDetailsPersistence, IConfigurationOptions configurationOptions, IMigrationCoordinator coordinator = null)
        {
            // Test-only path: no coordinator events are subscribed, the environment checker stays
            // null and the coordinator may be null, so Initialize hands a null coordinator to the
            // ReportWriter.
            this.WindowDetailsPersistence = windowDetailsPersistence;
            this.configurationOptions = configurationOptions;
            this.coordinator = coordinator;
            this.Initialize();
        }

        internal IDataPersistence DataPersistence { get; set; }

        internal bool IsStartUpMode { get; set; }

        /// <summary>
        /// Set to true when the coordinator reports an expired session, just before the
        /// authentication dialog is launched again.
        /// </summary>
        internal bool Disconnected { get; set; }

        private WindowDetailsPersistence WindowDetailsPersistence { get; set; }

        /// <summary>
        /// Raises PropertyChanged on every assignment, including when the value has not changed.
        /// </summary>
        public bool RemoteSumCheckboxChecked
        {
            get => this.remoteSumCheckboxChecked;

            set
            {
                this.remoteSumCheckboxChecked = value;
                this.OnPropertyChanged("RemoteSumCheckboxChecked");
            }
        }

        public ICommand RemoteSumDialogClosedCommand => this.remoteSumDialogClosedCommand;

        /// <summary>
        /// Maps a status to its resource text, with empty text when a resource is missing.
        /// NoCloudConnection uses the strongly typed resource property, and any unlisted value
        /// falls back to the enum name, so an unmapped status still gives readable text.
        /// </summary>
        internal static string DecodedStatus(EnvironmentStatus status)
        {
            switch (status)
            {
                case EnvironmentStatus.Ok:
                    return Resources.ResourceManager.GetString("envStatusOk") ?? string.Empty;
                case EnvironmentStatus.NoSecServer:
                    return Resources.ResourceManager.GetString("envStatusNoSecServer") ?? string.Empty;
                case EnvironmentStatus.NoInternet:
                    return Resources.ResourceManager.GetString("envStatusNoInternet") ?? string.Empty;
                case EnvironmentStatus.NoDatabaseAccess:
                    return Resources.ResourceManager.GetString("envStatusNoDatabaseConnection") ?? string.Empty;
                case EnvironmentStatus.MigrationAgentNotInstalled:
                    return Resources.ResourceManager.GetString("envStatusNoMigrationAgent") ?? string.Empty;
                case EnvironmentStatus.NoCloudConnection:
                    return Resources.envStatusCloudUnavailable;
                default:
                    return status.ToString();
            }
        }

        /// <summary>
        /// The resource key is built from the enum name, so NoInternet looks up
        /// "envStatusNoInternet". Those keys are separate from the hand-picked keys in
        /// DecodedStatus.
        /// </summary>
        internal static Tuple<string, int> GetEnvironmentStatusText(EnvironmentStatus status)
        {
            string statusString = Resources.ResourceManager.GetString($"envStatus{status}") ?? string.Empty;

            if (status == EnvironmentStatus.Ok)
            {
                return Tuple.Create(statusString, (int)DiagnosticCode.Ok);
            }

            // Non-Ok codes are offsets from HostEnvironmentProblem. A status whose underlying
            // value is 3 gives HostEnvironmentProblem + 3.
            int errorId = (int)DiagnosticCode.HostEnvironmentProblem + (int)status;
            return Tuple.Create(statusString, errorId);
        }

        /// <summary>
        /// Returns null when launching may go ahead, and otherwise returns a formatted notice that
        /// has already been logged as a warning.
        /// </summary>
        internal static string IsLaunchable(IEnvironmentChecker checker, IMigrationCoordinator coordinator)
        {
            var status = checker.GetEnvironmentStatus(coordinator);

            if (status == EnvironmentStatus.Ok)
            {
                return null;
            }

            // A missing internet connection does not block launching, so it is treated like Ok.
            if (status == EnvironmentStatus.NoInternet)
            {
                return null;
            }

            // User can't configure what tools we need so we just tell them we can't launch without that component
            string msg = string.Format(Resources.cannotLaunchNotice, DecodedStatus(status));
            Logger.Warn(msg);
            return msg;
        }

        /// <summary>
        /// Same null-or-notice result as IsLaunchable, but it uses the checker's preliminary check
        /// without a coordinator, and only Ok lets the launch go ahead.
        /// </summary>
        internal static string PreliminaryCheck(IEnvironmentChecker checker)
        {
            var status = checker.PreliminaryEnvironmentCheck();

            if (status == EnvironmentStatus.Ok)
            {
                return null;
            }

            // User can't configure what tools we need so we just tell them we can't launch without that component
            string msg = string.Format(Resources.cannotLaunchNotice, DecodedStatus(status));
            Logger.Warn(msg);
            return msg;
        }

        internal void Initialize()
        {
            // Shared by both constructors. It builds every command, collection and dialog the
            // bindings rely on, so anything that reads these members needs Initialize to have run
            // first.
            this.ResourcesTitle = Resources.title;

            this.HighlightedEndpoint = null;

            this.currentFilter = EndpointStateFilter.All;

            // A placeholder row with ComputerId -1 and no icon, marked Hide so that filtering
            // keeps it out of view.
            this.emptyDataEndpoint = new ObservableEndpoint()
                {
                    ComputerId = -1,
                    Name = string.Empty,
                    CombinedStatus = new CombinedStatus { Icon = RuleSeverityIcon.Null },
                };

            this.emptyDataEndpoint.SetFilterBehaviour(FilterBehaviour.Hide);

            this.Endpoints = new ObservableCollection<ObservableEndpoint>();
            // EndpointsView is the default collection view over Endpoints. Filters applied to it
            // decide what ExcludedFromMigrationInViewEndpointIds and the other in-view queries
            // see.
            this.EndpointsView = CollectionViewSource.GetDefaultView(this.Endpoints);

            this.MultiSelectedEndpoints = new List<ObservableEndpoint>();

            // Refresh rechecks the host environment before asking the coordinator to refresh the
            // endpoint data.
            this.refreshCommand = new RelayCommand(
                () =>
                    {
                        this.UpdateStatusFromEnvironment();
                        this.RefreshCommandImplementation(refreshTheCoordinator: true);
                    },
                true);

            // Only whole hours come from the options; a value of 48 gives a two-day timeout.
            this.pendingPackageTimeout = new TimeSpan(hours: this.configurationOptions.PendingPackageTimeoutHours, 0, 0);

            this.launchAgentStatusWindowCommand = new RelayCommand(this.LaunchAgentStatusWindowCommandImplementation, true);

            // The second RelayCommand argument is the starting enabled state. Export, exclude,
            // migrate, mark and repair commands start with false and the rest with true.
            this.exportCommand = new RelayCommand(this.ExportCommandImplementation, false);
            this.launchAuthenticationDialogCommand = new RelayCommand(this.LaunchAuthenticationDialogCommandImplementation, true);
            this.authenticationDialogSwitchModeCommand = new RelayCommand<bool>(this.AuthenticationDialogSwitchModeCommandImplementation, true);
            this.authenticationDialogExitCommand = new RelayCommand(this.AuthenticationDialogExitCommandImplementation, true);
            this.authenticationDialogContinueCommand = new RelayCommand<bool>(this.AuthenticationDialogContinueCommandImplementation, true);
            this.tokenDialogStepCompleteCommand = new RelayCommand(this.TokenDialogStepCompleteCommandImplementation, true);
            // Shown in the taskbar only during start-up; StartUpFinished sets it to false.
            this.ShowCentralDialogInTaskbar = true;

            this.forgotPassphraseCommand = new RelayCommand(this.ForgotPassphraseCommandImplementation, true);
            this.launchRebootOptionsDialogCommand = new RelayCommand(this.LaunchRebootOptionsDialogCommandImplementation, true);

            this.selectExcludeEndpointsCommand = new RelayCommand(this.SelectExcludeEndpointsImplementation, false);
            this.selectReincludeEndpointsCommand = new RelayCommand(this.SelectReincludeEndpointsImplementation, false);

            this.launchSubEstatesDialogCommand = new RelayCommand(this.LaunchSubEstatesDialogCommandImplementation, true);
            this.selectSubEstateCommand = new RelayCommand(this.SelectSubEstateCommandImplementation, true);
            this.cancelSubEstateCommand = new RelayCommand(this.CancelSubEstateSelectionCommandImplementation, true);

            this.selectionChangedCommand = new RelayCommand<IList<ObservableEndpoint>>(this.SelectionChangedCommandImplementation, true);
            this.gridGotFocusCommand = new RelayCommand(this.EndpointsGridGotFocusCommandImplementation, true);

            this.onExitCommand = new RelayCommand(OnExitImplementation, true);
            this.agentDialogExitCommand = new RelayCommand(AgentDialogExitCommandImplementation, true);

            // Don't disable HelpCommand because it makes F1 greyed but non-functioning (bug 416752).
            this.displayHelpCommand = new RelayCommand(DisplayHelpCommandImplementation, true);
            this.displayAboutDialogCommand = new RelayCommand(this.DisplayAboutDialogCommandImplementation, true);

            this.createCloudAccountCommand = new RelayCommand(CreateCloudAccountCommandImplementation, true);
            this.goToCentralCommand = new RelayCommand(this.GoToCentralCommandImplementation, true);

            // These two lookups have no ?? fallback, so a missing resource leaves the text null.
            this.RefreshText = Resources.ResourceManager.GetString("buttonRefresh");
            this.ExportText = Resources.ResourceManager.GetString("buttonExport");

            this.SelectedSubEstate = Resources.defaultSubEstateName;

            this.excludeEndpointsCommand = new RelayCommand(this.ExcludeEndpointsCommandImplementation, false);
            this.reincludeEndpointsCommand = new RelayCommand(this.ReincludeEndpointsCommandImplementation, true);
            this.userMigrateEndpointsCommand = new RelayCommand(this.UserMigrateEndpointsCommandImplementation, false);

            this.ConfirmMigrateEndpointsCommand = new RelayCommand(this.ConfirmMigrateEndpointsCommandImplementation, true);
            this.CancelMigrateEndpointsCommand = new RelayCommand(this.CancelMigrateEndpointsCommandImplementation, true);
            this.cancelExcludeEndpointsCommand = new RelayCommand(this.CancelExcludeEndpointsCommandImplementation, true);
            this.cancelReincludeEndpointsCommand = new RelayCommand(this.CancelReincludeEndpointsCommandImplementation, true);

            this.filterChangedCommand = new RelayCommand<EndpointStateFilter>(this.FilterChangedCommandImplementation, true);

            this.optionsCancelCommand = new RelayCommand(this.OptionsCancelCommandImplementation, true);

            this.ResourcesButtonToggleSelect = Resources.buttonSelect;

            this.markAllEndpointsForMigrationCommand = new RelayCommand(this.MarkAllEndpointsForMigrationCommandImplementation, false);
            this.toggleMarkHighlightedEndpointsForMigrationCommand = new RelayCommand(this.ToggleMarkHighlightedEndpointsForMigrationCommandImplementation, false);
            this.unmarkAllEndpointsForMigrationCommand = new RelayCommand(this.UnmarkAllEndpointsForMigrationCommandImplementation, false);
            this.dataGridInitializedCommand = new RelayCommand<DataGrid>(this.DataGridInitializedCommandImplementation, true);
            this.columnsMenuItemClickedCommand = new RelayCommand<MenuItem>(this.ColumnsMenuItemClickedCommandImplementation, true);

            this.CloseHyperlinkDialogCommand = new RelayCommand(this.CloseHyperlinkDialogCommandImplementation, true);

            this.WarningWindowCancelCommand = new RelayCommand(this.WarningWindowCancelCommandImplementation, true);
            this.WarningWindowOkCommand = new RelayCommand(this.WarningWindowOkCommandImplementation, true);

            this.repairPackagesCommand = new RelayCommand(this.RepairPackagesCommandImplementation, false);
            this.keyGestureSpace = new KeyGesture(Key.Space);

            // Undefined until deployment data is loaded.
            this.SeverestPackageDeploymentStatus = PackageDeploymentStatus.Undefined;

            this.rebootOptionsOkCommand = new RelayCommand(this.RebootOptionsOkCommandImplementation, true);

            this.layoutRootLoadedCommand = new RelayCommand<Grid>(this.LayoutRootLoadedCommandImplementation, true);
            this.layoutRootUpdatedCommand = new RelayCommand<Grid>(this.LayoutRootUpdatedCommandImplementation, true);

            // Order matters: column metadata must exist before the customization menus and both
            // filter collections are built from it.
            this.PopulateColumnMetaData();
            this.SetupColumnCustomizationMenus();
            this.endpointStateFilterer = new StringPropertyFilterer<ObservableEndpoint>();
            // The cached and dynamic filter collections are separate instances over the same
            // column metadata.
            this.FilterDataCollectionCached = new FilterDataCollection(this.ColumnMetaData);
            this.FilterDataCollectionDynamic = new FilterDataCollection(this.ColumnMetaData);

            this.launchFilterByColumnDialogCommand = new RelayCommand<string>(this.LaunchFilterByColumnDialogCommandImplementation, true);
            this.closeFilterByColumnDialogCommand = new RelayCommand<string>(this.CloseFilterByColumnDialogCommandImplementation, true);
            this.cancelFilterByColumnDialogCommand = new RelayCommand<string>(this.CancelFilterByColumnDialogCommandImplementation, true);
            this.setFilterCommand = new RelayCommand<Tuple<string, string>>(this.SetFilterCommandImplementation, true);
            this.setFilterModeCommand = new RelayCommand<Tuple<string, bool>>(this.SetFilterModeCommandImplementation, true);
            this.clearAllFiltersCommand = new RelayCommand(this.ClearAllFiltersCommandImplementation, true);

            this.remoteSumDialogClosedCommand = new RelayCommand(this.RemoteSumDialogClosedCommandImplementation, true);

            this.observableCollectionHelper = new ObservableCollectionHelper<ObservableEndpoint>();

            this.reportWriter = new ReportWriter(this.coordinator);

            this.RefreshSelectionText();

            // These dialogs are created once, bound to this view model and reused. The RemoteSum
            // window, by contrast, is created anew on each showing.
            this.excludeEndpointsDialog = new ExcludeEndpointsWindow { DataContext = this, };
            this.migrateEndpointsDialog = new MigrateEndpointsWindow { DataContext = this, };
            this.reincludeEndpointsDialog = new ReincludeEndpointsWindow { DataContext = this, };
            this.excludeEndpointsDialog = new ExcludeEndpointsWindow { DataContext = this, };
            this.filterByColumnDialog = new FilterByColumnDialog { DataContext = this, ColumnName = string.Empty };
        }

        internal void OnCoordinatorStatusChangeEvent(object sender, EndpointEventArgs e)
        {
            // Chooses singular or plural for the log line: a single endpoint logs "1 computer",
            // three log "3 computers".
            var endpointOrEndpoints = e.Endpoints.Count() == 1 ? "computer" : "computers";
            Logger.DebugFormat("Handling status changed event for {0} {1}.", e.Endpoints.Count(), endpointOrEndpoints);
            // Conversion, the grid update, command enabling and selection text all run on the UI
            // thread. Clearing OverrideCursor afterwards restores the normal pointer.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var endpoints = ConvertEndpointCollection(e.Endpoints);

                    this.UpdateObservableEndpointData(endpoints, false);

                    this.UpdateStatusForCommands();
                    this.RefreshSelectionText();
                    Mouse.OverrideCursor = null;
                }));
        }

        internal void PopulateColumnMetaData()
        {
            // Builds one column entry per public instance property of ObservableEndpoint. Index
            // and DisplayIndex start at -1 as a sentinel until a persisted layout or the grid
            // assigns real positions.
            this.ColumnMetaData = new List<IColumnMetaData>();

            var propInfoArray = typeof(ObservableEndpoint).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

            foreach (var property in propInfoArray)
            {
                // Passing typeof(object) returns every attribute declared directly on the
                // property, not inherited ones, and ColumnMetaData reads the column's style from
                // them.
                var customAttributes = property.GetCustomAttributes(typeof(object), false);

                var column = new ColumnMetaData(customAttributes)
                {
                    Index = -1,
                    DisplayIndex = -1,
                    PropertyName = property.Name,
                };

                // A missing persistence object, settings, column list or matching column name all
                // lead to the defaults. There, columns marked as additional size themselves from
                // their string length.
                if (this.WindowDetailsPersistence?.Settings?.Columns == null
                    || !this.WindowDetailsPersistence.Settings.Columns.Any(c => c.Name == property.Name))
                {
                    Logger.Debug($"Persisted columns data not found. Using default settings for {property.Name}.");
                    column.Style.OverrideWidthWithStringLength = column.Style.IsAdditionalColumn;
                    this.ColumnMetaData.Add(column);

                    continue;
                }

                var columnDetails = this.WindowDetailsPersistence.Settings.Columns.FirstOrDefault(c => c.Name == property.Name);

                // The Any check above guarantees a match, so the result is not null here. If the
                // persisted list holds duplicate names, the first entry wins, and a persisted
                // column is always made visible.
                column.DisplayIndex = columnDetails!.DisplayIndex;
                column.Style.DefaultWidth = columnDetails.Width;
                column.Style.Visibility = Visibility.Visible;

                this.ColumnMetaData.Add(column);
            }
        }

        internal void OnCoordinatorAgentStatusChangeEvent(object sender, AgentEventArgs e)
        {
            // Agent status data is gathered on the calling thread and only the summary refresh is
            // queued to the dispatcher.
            var latestData = this.GetAgentStatusData(e.Agents, e.LatestRollout);
            Application.Current.Dispatcher.BeginInvoke(new Action(() => this.RefreshAgentStatusSummaryData(latestData)));
        }

        internal void OnCoordinatorSessionExpiredEvent(object sender, EventArgs e)
        {
            // Skips the work while the application is missing or shutting down, because there is
            // then no dispatcher or window to show a dialog in.
            if (App.IsNullOrShuttingDown())
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Disconnected = true;
                    this.LaunchAuthenticationDialogCommandImplementation();
                }));
        }

        /// <summary>
        /// Call once, when start-up ends. Each call adds another subscription to endpoint status
        /// changes, and status events raised before the first call are not handled here.
        /// </summary>
        internal void StartUpFinished()
        {
            this.IsStartUpMode = false;
            this.coordinator.EndpointStatusChangeEvent += this.OnCoordinatorStatusChangeEvent;
            this.ShowCentralDialogInTaskbar = false;
        }

        /// <summary>
        /// Makes the dialog the application's MainWindow while it is shown modally, then puts the
        /// previous window back. A null dialog skips ShowDialog but still briefly replaces
        /// MainWindow.
        /// </summary>
        internal void ShowThisDialog(Window dialog)
        {
            Window mainWindowSave = null;

            if (Application.Current != null)
            {
                mainWindowSave = Application.Current.MainWindow;
                Application.Current.MainWindow = dialog;
            }

            try
            {
                dialog?.ShowDialog();

                if (Application.Current != null)
                {
                    Application.Current.MainWindow = mainWindowSave;
                }
            }
            catch (Exception)
            {
                // If NoDatabaseConnectionStopApplication returns true, the exception is swallowed
                // and MainWindow is not restored. Otherwise the previous MainWindow is put back
                // and the exception is rethrown with its original stack.
                if (!this.NoDatabaseConnectionStopApplication())
                {
                    if (Application.Current != null)
                    {
                        Application.Current.MainWindow = mainWindowSave;
                    }

                    throw;
                }
            }
        }

        private void WriteAndOpenSelectedEndpointXmlReport()
        {
            // Uses a fixed folder under CommonApplicationData. If the folder does not exist, it is
            // not created and the user gets a warning dialog instead.
            var reportFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evtenia", "Cloud Migration Tool", "Report");
            if (Directory.Exists(reportFolder))
            {
                // Covers only the endpoints passing the current filter. The opened file name is
                // the report name with ".xml" replaced by ".html", so a report named x.xml opens
                // x.html.
                this.reportWriter.ProduceHtmlReport(this.EndpointIdsCurrentFilter, Path.Combine(reportFolder, EndpointReportFileName));
                var fileUri = new Uri(Path.Combine(reportFolder, EndpointReportFileName.Replace(".xml", ".html")));
                Browser.Launch(fileUri.AbsoluteUri);
            }
            else
            {
                this.LaunchHyperlinkDialog(Resources.reportGenerationFailedWarning, string.Empty, string.Empty, this.MainWindow, string.Empty);
            }
        }

        #region Migration Dialog methods/properties

        internal bool UserHasMigratedAtLeastOnce { get; set; }

        #endregion

        #region Exclude Endpoints Dialog methods/properties

        /// <summary>
        /// Walks the filtered view, not the whole collection, so only visible endpoints excluded by
        /// the administrator are counted. It is virtual so tests can supply fixed IDs.
        /// </summary>
        internal virtual List<int> ExcludedFromMigrationInViewEndpointIds =>
            this.EndpointsView.Cast<object>()
                .Select(filteredEndpoint => filteredEndpoint as ObservableEndpoint)
                .Where(endpoint => endpoint!.ExcludedByAdministrator)
                .Select(endpoint => endpoint!.ComputerId)
                .ToList();

        internal int ExcludedFromMigrationInViewEndpointCount
        {
            // Once a value has been assigned it is returned in place of counting the view, and the
            // setter cannot clear it again.
            get => this.excludedFromMigrationInViewEndpointCount ?? this.ExcludedFromMigrationInViewEndpointIds.Count();

            set => this.excludedFromMigrationInViewEndpointCount = value;
        }

        #endregion

        #region ICloudDialog

        /// <summary>
        /// Parses the user's token text and, on success, stores both the parsed token and the raw
        /// text used for authentication. Both are assigned only after ParseToken returns, so a
        /// failed parse leaves the earlier values untouched.
        /// </summary>
        internal bool CacheToken(bool enforceHttpsCheck)
        {
            try
            {
                this.ParsedTokenNew = this.ParseToken(this.UserTokenText, enforceHttpsCheck);
                this.TokenTextForAuthentication = this.UserTokenText;
            }
            catch (ArgumentException e)
            {
                // Argument and URI format errors are both treated as a malformed token: the
                // entered-text indicator is hidden, a blocking notice is shown and false is
                // returned. Any other exception propagates to the caller.
                Logger.Debug("Token with invalid format entered: " + e.Message);
                this.UserHasEnteredTokenText = Visibility.Hidden;
                this.ShowBlockerDialog();
                return false;
            }
            catch (UriFormatException e)
            {
                Logger.Debug("Token with invalid format entered: " + e.Message);
                this.UserHasEnteredTokenText = Visibility.Hidden;
                this.ShowBlockerDialog();
                return false;
            }

            return true;
        }

        internal void TokenDialogStepCompleteCommandImplementation()
        {
            this.UserHasClickedCentralLink = Visibility.Visible;
        }

        internal virtual bool IsValidTokenText(string theTokenText)
        {
            // Null or empty text is rejected before the length check.
            if (string.IsNullOrEmpty(theTokenText))
            {
                return false;
            }

            // Both bounds are inclusive, so text exactly MinTokenText or MaxTokenText characters
            // long is valid.
            return theTokenText.Length >= AppViewModel.MinTokenText && theTokenText.Length <= AppViewModel.MaxTokenText;
        }

        internal void ShowBlockerDialog()
        {
            // Owned by the authentication dialog so that it stays over the dialog where the token
            // was typed, and shown modally through ShowThisDialog.
            var dialog = new View.Windows.BlockingWindow
            {
                BlockingWindowText = Resources.tokenInvalidFormat,
                Owner = this.authenticationDialog
            };
            this.ShowThisDialog(dialog);
        }

        internal virtual ITokenInfo ParseToken(string theTokenText, bool enforceHttpsCheck)
        {
            // Virtual so tests can substitute parsing; enforceHttpsCheck is passed straight
            // through to TokenInfo.ParseToken.
            return TokenInfo.ParseToken(theTokenText, enforceHttpsCheck);
        }

        #endregion

        #region IRemoteSumWindow

        internal void RemoteSumDialogClosedCommandImplementation()
        {
            // Only a checked box is written to the coordinator, so closing with it unchecked never
            // turns alerting back on.
            if (this.RemoteSumCheckboxChecked)
            {
                this.coordinator.UserDeactivatedRemoteSumAlerting = this.RemoteSumCheckboxChecked;
            }

            // Relies on ShowRemoteSumDialog having created the window first.
            this.remoteSumDialog.Close();
        }

        internal virtual bool ShouldAlertAboutRemoteSumsNeedingAction()
        {
            // Passing null makes the overload below fetch current agent status data itself.
            return this.ShouldAlertAboutRemoteSumsNeedingAction(null);
        }

        internal bool ShouldAlertAboutRemoteSumsNeedingAction(ObservableCollection<PackageDeploymentStatusRecord> packageDeployments)
        {
            // No alert unless the user is logged in and the coordinator has not recorded that
            // alerts were switched off.
            if (!this.IsUserLoggedIn)
            {
                return false;
            }

            // if user has clicked the checkbox in the popup window, do not alert.
            if (this.coordinator.UserDeactivatedRemoteSumAlerting)
            {
                return false;
            }

            if (packageDeployments == null)
            {
                packageDeployments = this.GetAgentStatusData();
            }

            // There is one 'record' to represent all endpoints in a normal situation where there are endpoints but no TIP deployment requested yet.
            // Only warn the user if more than that, because it means that some remoteSUMs are waiting for approval.
            return packageDeployments.Count > 1;
        }

        internal virtual void ShowRemoteSumDialog()
        {
            // A new window is built for each showing, owned by MainWindow and shown modally, so
            // this call blocks until the dialog closes.
            this.remoteSumDialog = new RemoteSumWindow { DataContext = this, Owner = this.MainWindow };
            this.ShowThisDialog(this.remoteSumDialog);
        }

        // Allows MachineName to be overridden by unit tests
        internal virtual string MachineName()
        {
            // Returns the NetBIOS name of the local computer.
            return Environment.MachineName;
        }
        #endregion
    }
}
