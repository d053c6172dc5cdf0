#define CODE_ANALYSIS

namespace Evtenia.CloudMigration.Gui.ViewModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using Evtenia.CloudMigration.Cloud;
    using Evtenia.CloudMigration.Common;
    using Evtenia.CloudMigration.Coordinator;
    using Evtenia.CloudMigration.Gui.Properties;
    using Evtenia.CloudMigration.Gui.View.Windows;
    using Evtenia.CloudMigration.Gui.View.Windows.Authentication.Content;
    using Evtenia.CloudMigration.Gui.ViewModel.Interfaces;
    using Evtenia.CloudMigration.Reporting;
    using TokenStatus = Evtenia.CloudMigration.Cloud.CloudRequestStatus;

    /// <summary>
    /// The ViewModel object that encapsulates the presentation logic.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "StyleCop.CSharp.DocumentationRules",
        "SA1650:ElementDocumentationMustBeSpelledCorrectly",
        Justification = "Can't use hyphen in names")]
    public partial class AppViewModel : AppViewModelBase,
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
        #region Fields

        /// <summary>
        /// Indicates whether the Central Connection Dialog should be shown in the taskbar.
        /// Typically, this value is set to true when the Central Connection Dialog is the first visible window. This value should always be false after the authentication
        /// completes.
        /// </summary>
        private bool showCentralDialogInTaskbar;

        private bool isBasicMode;

        private bool isAuthenticationDialogClosing;

        private bool canContinue;

        private string authenticationTitle;
        private string continueButtonText;
        private string authenticationDialogExitButtonText;

        /// <summary>
        /// The current content of the authentication dialog.
        /// </summary>
        private UserControl authenticationContent;

        /// <summary>
        /// Internal representation of the state of the fake state machine.
        /// </summary>
        private AuthenticationState authenticationState;

        /// <summary>
        /// Command bound to Exit button in Authentication dialog.
        /// </summary>
        private RelayCommand authenticationDialogExitCommand;

        /// <summary>
        /// Command bound to Continue button in Authentication dialog.
        /// </summary>
        private RelayCommand<bool> authenticationDialogContinueCommand;

        /// <summary>
        /// Command bound toggling between Basic/Full Authentication mode.
        /// </summary>
        private RelayCommand<bool> authenticationDialogSwitchModeCommand;

        /// <summary>
        /// Determines if eleements of token prompt are visible.
        /// </summary>
        private Visibility tokenPromptVisibility;

        /// <summary>
        /// Minimum value of text box for passphrase.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed. Suppression is OK here.")]
        private const int MinPassphraseInputLength = 1;

        /// <summary>
        /// Maximum length of the passphrase.
        /// </summary>
        private const int MaxPassphraseInputLength = 1024;

        /// <summary>
        /// Command to launch forgot passphrase flow.
        /// </summary>
        private RelayCommand forgotPassphraseCommand;

        /// <summary>
        /// Minimum value of text box for token.
        /// </summary>
        private const int MinTokenText = 1;

        /// <summary>
        /// Maximum value of text box for token.
        /// </summary>
        /// <remarks>Max 64 characters per API key<br/>Max 15 API keys per data transmission<br/>1 comma between API keys<br/>Max 2048 characters per data transmission</remarks>
        private const int MaxTokenText = 2048;

        /// <summary>
        /// The string currently entered into the input text box for token.
        /// </summary>
        private string tokenText;

        /// <summary>
        /// Command bound to Enter button (see first screen or Connect button (seconds screen).
        /// </summary>
        private RelayCommand tokenDialogStepCompleteCommand;

        /// <summary>
        /// Indicates if passphrase warning text-block is displayed or not.
        /// </summary>
        private Visibility passphraseWarningVisibility;

        /// <summary>
        /// Value bound to IsChecked property of Central Account Creation Link, Indicates whether to display Central link or not.
        /// </summary>
        private Visibility userHasClickedCentralLink;

        /// <summary>
        /// Indicates whether or not to the display token text-block.
        /// </summary>
        private Visibility userHasEnteredTokenText;

        /// <summary>
        /// The value is true if the checkbox in the Remote SUM dialog is checked at the time the dialog is closed; otherwise false.
        /// </summary>
        private bool remoteSumCheckboxChecked;

        /// <summary>
        /// The command invoked when the user closes the dialog through the X button. This command is not invoked by the dialog's command buttons.
        /// </summary>
        private RelayCommand remoteSumDialogClosedCommand;

        /// <summary>
        /// This is a close representation of the dialog window to act as a context for MessageBox. The window must be set through the DialogWindow setter.
        /// </summary>
        private Window remoteSumDialog;

        /// <summary>
        /// <see cref="MainWindow"/> is assigned during <see cref="App.OnStartup" />. <see cref="MainWindow"/> is used when token is needed for core operations.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed. Suppression is OK here.")]
        internal MainWindow MainWindow;

        /// <summary>
        /// Name for the report file with endpoint data.
        /// </summary>
        private const string EndpointReportFileName = "report.xml";
        private readonly IConfigurationOptions configurationOptions;
        /// <summary>
        /// Coordinator<see cref="IMigrationCoordinator"/> object providing assessment and reports between this view model and the coordination layer.
        /// </summary>
        private readonly IMigrationCoordinator coordinator;

        /// <summary>
        /// Environment checker to see if the environment is valid for migration.
        /// </summary>
        private readonly IEnvironmentChecker environmentChecker;

        /// <summary>
        /// A Utility class to assist filtering, sorting the observable collectio
        /// </summary>
        private StringPropertyFilterer<ObservableEndpoint> endpointStateFilterer;

        /// <summary>
        /// A utility class to assist updating the observable collection
        /// </summary>
        private ObservableCollectionHelper<ObservableEndpoint> observableCollectionHelper;

        /// <summary>
        /// Writes end point details to an XML file.
        /// </summary>
        private ReportWriter reportWriter;

        #region Windows

        /// <summary>
        /// Displays the Evtenia logo, version, copyright information, and close button.
        /// </summary>
        private View.Windows.AboutDialog aboutDialog;

        /// <summary>
        /// Warn User of remaining marked migrating notifications before exclusion.
        /// </summary>
        private ExcludeEndpointsWindow excludeEndpointsDialog;

        /// <summary>
        /// Hyperlink Communication Handler.
        /// </summary>
        private View.Windows.HyperlinkDialog hyperlinkDialog;

        private Window authenticationDialog;

        /// <summary>
        /// Warn User of remaining marked migrating notifications before launch core agent.
        /// </summary>
        private MigrateEndpointsWindow migrateEndpointsDialog;

        /// <summary>
        /// Generic warning dialog with yes/no.
        /// </summary>
        private Window warningWindow;

        /// <summary>
        /// Warn User of remaining marked migrating notifications before reboot each endpoint.
        /// </summary>
        private RebootOptionsDialog rebootOptionsDialog;

        /// <summary>
        /// Warn User of remaining marked migrating notifications before re-inclusion.
        /// </summary>
        private ReincludeEndpointsWindow reincludeEndpointsDialog;

        /// <summary>
        /// Displays a list of sub estates detected.
        /// </summary>
        private View.Windows.SelectSubEstateWindow selectSubEstateWindow;

        #endregion Windows

        private RelayCommand userMigrateEndpointsCommand;
        private RelayCommand selectExcludeEndpointsCommand;
        private RelayCommand selectReincludeEndpointsCommand;
        private RelayCommand markAllEndpointsForMigrationCommand;
        private RelayCommand unmarkAllEndpointsForMigrationCommand;
        private RelayCommand toggleMarkHighlightedEndpointsForMigrationCommand;

        private RelayCommand exportCommand;
        private RelayCommand refreshCommand;

        private EndpointStateFilter? endpointStateFilter;
        private int? highlightedEndpointsCount;
        private int? markedForMigrationInViewEndpointCount;
        private int? excludedFromMigrationHighlightedEndpointCount;
        private int? endpointsInViewCount;
        private int? canBeMarkedForMigrationEndpointCount;
        private int? excludedFromMigrationInViewEndpointCount;
        private int? canBeReincludedEndpointsHighlightedCount;
        private int? canBeExcludedEndpointsHighlightedCount;
        private int? markedForMigrationHighlightedEndpointCount;
        private int? canBeMarkedForMigrationHighlightedEndpointCount;

        /// <summary>
        /// Monitors background agent setup status and provides the data for the monitoring window.
        /// </summary>
        private ObservableCollection<PackageDeploymentStatusRecord> dataGridItemSource;

        /// <summary>
        /// Handles user request to launch view of background agent deployment status.
        /// </summary>
        private RelayCommand launchAgentStatusWindowCommand;

        /// <summary>
        /// A timeout value used to determine when to mark packages as timed out.
        /// </summary>
        private TimeSpan pendingPackageTimeout;

        private PackageDeploymentStatus severestPackageDeploymentStatus;

        #region SubEstates

        private RelayCommand selectSubEstateCommand;

        private RelayCommand cancelSubEstateCommand;

        /// <summary>
        /// A list of sub-estates that should be displayed to the user. This is not a list of migration sub-estates.
        /// </summary>
        private IList<string> subEstates;

        /// <summary>
        /// Holds the sub-estate that the user has selected as the migration sub-estate.
        /// </summary>
        private string userSelectedSubEstate;

        /// <summary>
        /// Holds the default sub-estate value. Used to represent the user's selection of the default sub-estate
        /// </summary>
        private const string defaultSubEstateDBName = "EvteniaDefined_SubEstates_Default";
        #endregion

        #region Column Filtering
        /// <summary>
        /// Signals the ViewModel to perform a column filtering action.
        /// ColumnName, FilterValue tuple.
        /// </summary>
        private RelayCommand<Tuple<string, string>> setFilterCommand;

        /// <summary>
        /// Signals the ViewModel to perform a column filtering action.
        /// ColumnName, IsInclusionFilter tuple.
        /// </summary>
        private RelayCommand<Tuple<string, bool>> setFilterModeCommand;

        /// <summary>
        /// Signals the ViewModel to perform a column filtering action.
        /// </summary>
        private RelayCommand<string> launchFilterByColumnDialogCommand;

        /// <summary>
        /// Signals the ViewModel to perform a column filtering action.
        /// </summary>
        private RelayCommand<string> closeFilterByColumnDialogCommand;

        /// <summary>
        /// Signals the ViewModel to perform a column filtering action.
        /// </summary>
        private RelayCommand<string> cancelFilterByColumnDialogCommand;

        /// <summary>
        /// Binds to the button in the UI that triggers clearing all column filters
        /// </summary>
        private RelayCommand clearAllFiltersCommand;

        /// <summary>
        /// The filter-by-column dialog
        /// </summary>
        private FilterByColumnDialog filterByColumnDialog;

        /// <summary>
        /// Binds to the UI event that indicates the DataGrid is completely initialized.
        /// </summary>
        private RelayCommand<DataGrid> dataGridInitializedCommand;

        /// <summary>
        /// Command to bind the clicked menu item.
        /// </summary>
        private RelayCommand<MenuItem> columnsMenuItemClickedCommand;

        /// <summary>
         /// Binds to the UI event that the user has clicked the Columns dropdown button and the menu is ready to be populated.
         /// </summary>
        private RelayCommand<Grid> layoutRootLoadedCommand;

        /// <summary>
        /// Binds to the UI event that the user has clicked the Columns dropdown button and the menu is ready to be populated.
        /// </summary>
        private RelayCommand<Grid> layoutRootUpdatedCommand;

        /// <summary>
        /// Meta data associated with the DataGrid columns.
        /// </summary>
        private List<IColumnMetaData> columnMetaData;

        /// <summary>
        /// Binding to the column filter menu
        /// </summary>
        private IEnumerable columnMenuItems;

        /// <summary>
        /// Binding to the column context menu
        /// </summary>
        private IEnumerable columnContextMenuItems;

        #endregion Column Filtering

        #region IEndpointsDataGrid

        private ObservableCollection<ObservableEndpoint> endpoints;

        private ICollectionView endpointsView;

        private ObservableEndpoint highlightedEndpoint;

        private ObservableEndpoint firstObservableEndpoint;

        private ObservableEndpoint emptyDataEndpoint;

        private RelayCommand gridGotFocusCommand;
        #endregion IEndpointsDataGrid

        /// <summary>
        /// Minimum value of text box for user to enter Reason.
        /// </summary>
        private const int MinUserInputLength = 1;

        /// <summary>
        /// Maximum value of text box for user to enter Reason.
        /// </summary>
        private const int MaxUserInputLength = 128;

        /// <summary>
        /// Text that can be seen in a UI input text box for user to enter Reason.
        /// </summary>
        private string reasonTextBoxText;

        /// <summary>
        /// Binds to many visible elements of UI for transform within Selected Excluded state.
        /// </summary>
        private RelayCommand excludeEndpointsCommand;

        /// <summary>
        /// Binds to visible elements of UI for transform within Selected Excluded state.
        /// </summary>
        private RelayCommand cancelExcludeEndpointsCommand;

        /// <summary>
        /// Bound to a ComboBox in the xaml. Users will submit this for the view model to apply
        /// </summary>
        private RelayCommand<EndpointStateFilter> filterChangedCommand;

        /// <summary>
        /// Current state of filter applied.
        /// </summary>
        private EndpointStateFilter currentFilter;

        /// <summary>
        /// The total number of endpoints that exist.
        /// </summary>
        private int endpointsCountAll;

        /// <summary>
        /// The total number of endpoints that are not ready to be migrated.
        /// </summary>
        private int endpointsCountNotReady;

        /// <summary>
        /// The total number of endpoints that are ready to be migrated.
        /// </summary>
        private int endpointsCountReady;

        /// <summary>
        /// The total number of endpoints that are total selected for migration
        /// </summary>
        private int endpointsCountSelected;

        /// <summary>
        /// The total number of endpoints that have a authentication error, source for these errors are from FetchEndpoints.
        /// </summary>
        private int endpointsCountError;

        /// <summary>
        /// The total number of endpoints that are currently migrating.
        /// </summary>
        private int endpointsCountMigrating;

        /// <summary>
        /// The total number of endpoints that the user has chosen to manually include within central.
        /// </summary>
        private int endpointsCountInCentral;

        private Dictionary<EndpointStateFilter, int> endpointStateCounts;

        internal const string BeginRemediationTextSeparator = " (";
        internal const string EndRemediationTextSeparator = ")";
        internal const string ItemSeparator = " ";
        internal const string ListItemSeparator = ", ";
        internal const string VerticalListItemSeparator = "\n";

        private int warningCode;

        private string newVersionAvailableLink;
        private string newVersionAvailableText;
        private string selectionText;
        private string sessionText;
        private string agentsNotMigratingComputersText;
        private string titleStr;
        private string warningText;
        private string resourcesButtonToggleSelect;

        private RelayCommand createCloudAccountCommand;
        private RelayCommand goToCentralCommand;

        /// <summary>
        /// Command bound to open Help menu option.
        /// </summary>
        private RelayCommand displayAboutDialogCommand;

        private RelayCommand displayHelpCommand;
       
        private RelayCommand launchAuthenticationDialogCommand;

        private RelayCommand launchRebootOptionsDialogCommand;

        /// <summary>
        /// Command to launch sub estates dialog.
        /// </summary>
        private RelayCommand launchSubEstatesDialogCommand;

        /// <summary>
        /// Command to exit from UI.
        /// </summary>
        private RelayCommand onExitCommand;

        /// <summary>
        /// Command exiting dialog data grid of current state.
        /// </summary>
        private RelayCommand agentDialogExitCommand;

        #region Data Grid Properties

        /// <summary>
        /// Command bound for when the selection changes in the AgentGridView data grid.
        /// </summary>
        private RelayCommand<IList<ObservableEndpoint>> selectionChangedCommand;

        /// <summary>
        /// Message detailing list of endpoint data model.
        /// </summary>
        private FlowDocument selectedEndpointDetails;

        /// <summary>
        /// Determines whether the user should be allowed to select all.
        /// True when there are items in the datagrid, else false.
        /// </summary>
        private bool selectButtonEnabled;
        #endregion

        /// <summary>
        /// Display visibility in application for basic mode.
        /// </summary>
        private Visibility hideInBasicMode;

        /// <summary>
        /// Collapse contents in migrated endpoint group box.
        /// </summary>
        private Visibility collapseInBasicMode;

        /// <summary>
        /// Display visibility in application for Authenticated mode.
        /// </summary>
        private Visibility hideInAuthenticatedMode;

        /// <summary>
        /// Collapse contents in migrated endpoint group box.
        /// </summary>
        private Visibility collapseInAuthenticatedMode;

        /// <summary>
        /// Show visibility only if License feature is On.
        /// </summary>
        private Visibility enableGroupHierarchyMigration;

        /// <summary>
        /// Visibility for the agent summary display box in the main window
        /// </summary>
        private Visibility agentSummaryVisibility;

        /// <summary>
        /// Raw <see cref="KeyGesture" /> object for the SPACE key required to assign the input binding.
        /// </summary>
        private KeyGesture keyGestureSpace;

        private string menuActionToggleHighlighted;
        private int patchMachinesMigratingCount;
        private int firewallMachinesMigratingCount;
        private int firewallAndPatchMachinesMigratingCount;
        private Visibility migrationPatchVisibility;
        private Visibility migrationFirewallVisibility;
        private Visibility migrationFirewallAndPatchVisibility;
        private string migrationFirewallMigratingText;
        private string migrationPatchMigratingText;
        private string migrationFirewallAndPatchMigratingText;
        private RelayCommand repairPackagesCommand;

        #region ModifyOptions
        private RelayCommand rebootOptionsOkCommand;

        /// <summary>
        /// Provides command for Options Dialog Cancel button
        /// </summary>
        private RelayCommand optionsCancelCommand;

        /// <summary>
        /// Flag to determine whether we need to migrate group hierarchy
        /// </summary>
        private bool attemptMigrateGroups;
        #endregion

        #region ExcludeReincludeEndpoints
        /// <summary>
        /// Binds to visible elements of UI for transform within Selected Excluded state.
        /// </summary>
        private RelayCommand reincludeEndpointsCommand;
        
        /// <summary>
        /// Binds to visible elements of UI for transform within Selected Excluded state.
        /// </summary>
        private RelayCommand cancelReincludeEndpointsCommand;
        #endregion ExcludeReincludeEndpoints
        #endregion

        #region Properties

        /// <summary>Gets the application name and version suitable for displaying in the About dialog.</summary>
        public string AboutVersion {
            get => this.FormatAssemblyVersion(AppViewModel.GetAsmAttrib<AssemblyFileVersionAttribute>()?.Version ?? "");
        }

        /// <summary>Gets the application copyright suitable for displaying in the About dialog.</summary>
        public string AboutCopyright { get => AppViewModel.GetAsmAttrib<AssemblyCopyrightAttribute>()?.Copyright ?? ""; }

        /// <summary>
        /// Reads the attribute from the entry assembly, not from this one, and returns null when
        /// the attribute is missing.
        /// </summary>
        private static T GetAsmAttrib<T>() where T: class => Assembly.GetEntryAssembly().GetCustomAttributes(typeof(T), false).FirstOrDefault() as T;

        private string FormatAssemblyVersion(string version) => "Version " + string.Join(".", version.Split('.').Take(3));

        /// <summary>
        /// Current content of the Authentication Dialog. Setting this value will change what is currently displayed in the authentication dialog.
        /// </summary>
        public UserControl AuthenticationContent
        {
            get => this.authenticationContent;
            set
            {
                Logger.Debug("Setting new authentication content.");
                this.authenticationContent = value;
                this.OnPropertyChanged("AuthenticationContent");

                // Set the Authentication dialog title accordingly
                this.AuthenticationTitle = this.GetDialogTitle();
                this.ContinueButtonText = this.GetContinueButtonText();
            }
        }

        /// <summary>
        /// Returns a value indicating whether the Central Connection Dialog should be shown in the taskbar. Typically, this value is set to true when the Central Connection
        /// Dialog is the first visible window. This value should always be false after the authentication completes.
        /// </summary>
        public bool ShowCentralDialogInTaskbar
        {
            get => this.showCentralDialogInTaskbar;
            set
            {
                this.showCentralDialogInTaskbar = value;
                this.OnPropertyChanged("ShowCentralDialogInTaskbar");
            }
        }

        public string AuthenticationTitle
        {
            get => this.authenticationTitle;
            set
            {
                this.authenticationTitle = value;
                this.OnPropertyChanged("AuthenticationTitle");
            }
        }

        public string ContinueButtonText
        {
            get => this.continueButtonText;
            set
            {
                this.continueButtonText = value;
                this.OnPropertyChanged("ContinueButtonText");
            }
        }

        public string AuthenticationDialogExitButtonText
        {
            get => this.authenticationDialogExitButtonText;
            set
            {
                this.authenticationDialogExitButtonText = value;
                this.OnPropertyChanged("AuthenticationDialogExitButtonText");
            }
        }

        /// <summary>
        /// Determines whether a user can proceed past the current state of the dialog.
        /// </summary>
        public bool CanContinue
        {
            get => this.canContinue;

            set
            {
                this.canContinue = value;
                this.OnPropertyChanged("CanContinue");
            }
        }

        /// <summary>
        /// Command bound to Exit button in Authentication dialog.
        /// </summary>
        public ICommand AuthenticationDialogExitCommand
        {
            get => this.authenticationDialogExitCommand;
        }

        /// <summary>
        /// Command bound to Continue button in Authentication dialog.
        /// </summary>
        public ICommand AuthenticationDialogContinueCommand
        {
            get => this.authenticationDialogContinueCommand;
        }

        /// <summary>
        /// Note that we're cheating with settings of the internal authentication state. Ideally we would refactor to remove all of the state machinery and finish the code;
        /// however we're taking the cheap route here. The only impact this will have on things down the line is a discrepancy in the Authentication Type property.
        /// </summary>
        internal AuthenticationState AuthenticationState
        {
            get => this.authenticationState;

            set
            {
                this.authenticationState = value;
                // Setting the state also decides whether the Continue button is enabled: only
                // Basic, FirstTime and Authenticate allow continuing, so entering Token or
                // SecondTime disables it until the token or passphrase handlers enable it again.
                this.CanContinue = (this.authenticationState == AuthenticationState.Basic || this.authenticationState == AuthenticationState.FirstTime || this.authenticationState == AuthenticationState.Authenticate);
            }
        }

        /// <summary>
        /// Gets the generated CLOUD link with subdomain to open via browser based on currently stored ApiHostName in configuration.
        /// </summary>
        internal string CentralLoginLink
        {
            // The login link is built by appending to the coordinator's base address, so that
            // address must end with a slash.
            get => this.coordinator.CloudBaseAddress + "login";
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// A helper method for centralized mapping of CloudRequestStatus values to UI display text.
        /// </summary>
        /// <param name="connectionResult">The CloudRequestStatus result with which to access a localizable display text.</param>
        /// <returns>A tuple where the first item is the display message, the second item is an optional display link to FAQ, and the third item is the display text of the FAQ link.</returns>
        internal static Tuple<string, string, string> ConvertCentralConnectionResult(CloudRequestStatus connectionResult)
        {
            string message = string.Empty;
            string uriKba = string.Empty;
            string uriDisplayKba = string.Empty;

            switch (connectionResult)
            {
                case TokenStatus.Unauthorized:
                    message = Gui.Properties.Resources.invalidCloudCredentialsError;
                    break;
                case TokenStatus.InvalidCertificate:
                    message = Gui.Properties.Resources.invalidCertificateError;
                    break;
                case TokenStatus.TimedOut:
                    message = Gui.Properties.Resources.timeoutWhenConnectingToCloudError;
                    break;
                case TokenStatus.CannotConnect:
                    message = Gui.Properties.Resources.unableToConnectToCloudError;
                    break;
                case TokenStatus.Cancelled:
                    message = Gui.Properties.Resources.internetConnectionLost;
                    break;
                case TokenStatus.CertificateValidationError:
                    message = Gui.Properties.Resources.uriMessageCertificateValidationError;
                    uriKba = Gui.Properties.Resources.uriKba122286;
                    uriDisplayKba = Gui.Properties.Resources.uriDisplayKba122286;
                    break;
                case TokenStatus.Ok:
                    break;
                default:
                    message = Gui.Properties.Resources.unknownLogInError;
                    break;
            }

            // Only the certificate validation error carries a help link; for every other status
            // the link and its text are empty. Success returns an empty message, which callers
            // treat as no error.
            return new Tuple<string, string, string>(message, uriKba, uriDisplayKba);
        }

        /// <summary>
        /// Based on the current state of the Authentication Dialog, perform the appropriate UI updates. During the Token and SecondTime states call CacheToken.
        /// </summary>
        /// <param name="isEnter">Indicates whether the trigger was by the enter key.</param>
        internal void AuthenticationDialogContinueCommandImplementation(bool isEnter)
        {
            Logger.DebugFormat("AuthenticationDialogContinueCommandImplementation entered with parameter: {0}", isEnter);
            Logger.DebugFormat("Authentication state: {0}", this.AuthenticationState);

            // The Enter key only advances from the Authenticate state; in every other state
            // pressing Enter is ignored, so Enter cannot step through the Token or FirstTime
            // screens, or pick basic mode, without the button.
            if (isEnter && this.AuthenticationState != AuthenticationState.Authenticate)
            {
                return;
            }

            switch (this.AuthenticationState)
            {
                case AuthenticationState.Basic:
                    this.EnterBasicMode();
                    break;
                case AuthenticationState.FirstTime:
                    this.SwitchAuthenticationContent<Gui.View.Windows.Authentication.Content.Token>();
                    this.AuthenticationState = AuthenticationState.Token;
                    this.UserHasClickedCentralLink = Visibility.Hidden;
                    this.UserHasEnteredTokenText = Visibility.Hidden;
                    this.UserTokenText = string.Empty;

                    break;
                case AuthenticationState.Token:
                    // The token is parsed and cached with the configured HTTPS enforcement flag;
                    // only a successful cache moves the dialog on to the passphrase screen,
                    // otherwise the dialog stays on the Token screen.
                    bool continueToSecondTime = this.CacheToken(this.configurationOptions.EnforceHttpsCheck);

                    if (continueToSecondTime)
                    {
                        this.SwitchAuthenticationContent<View.Windows.Authentication.Content.SecondTime>();
                        this.AuthenticationState = AuthenticationState.SecondTime;
                    }

                    break;
                case AuthenticationState.Authenticate:
                    this.EnterAuthenticatedMode();
                    break;
                case AuthenticationState.SecondTime:
                    // Returning from the passphrase screen resets the token screen to an empty
                    // state, the same as the FirstTime branch, so a stale token is never shown or
                    // reused.
                    this.SwitchAuthenticationContent<Gui.View.Windows.Authentication.Content.Token>();
                    this.AuthenticationState = AuthenticationState.Token;
                    this.UserHasClickedCentralLink = Visibility.Hidden;
                    this.UserHasEnteredTokenText = Visibility.Hidden;
                    this.UserTokenText = string.Empty;

                    break;
            }

            Logger.Debug("Exiting AuthenticationDialogContinueCommandImplementation."); 
        }

        /// <summary>
        /// Attempt to perform a database operation on the application's database to see if the application is operable or not. This is called before entering basic or full
        /// assessment mode to allow proper recovery if the database is deleted between starting the application and authenticating. If this verification fails, the application
        /// will shut itself down.
        /// </summary>
        internal void VerifyDatabaseConnectivity()
        {
            Logger.Info("Verifying database connectivity...");
            if (Application.Current == null)
            {
                Logger.Debug("Application.Current is null.");
                return;
            }
            
            if (Application.Current.Properties == null)
            {
                Logger.Debug("Application.Properties is null.");
                return;
            }

            // This cast assumes the ShuttingDown property has already been set to a bool; a
            // missing key yields null and the unboxing throws.
            if ((bool)Application.Current.Properties[App.ShuttingDown])
            {
                Logger.Debug("Application is already shutting down.");
                return;
            }

            if (this.coordinator.DatabaseNotAccessible())
            {
                Logger.Info("Database is not accessible. The application needs to shut down.");
                StringBuilder errorText = new StringBuilder(Gui.Properties.Resources.title ?? string.Empty);
                errorText.Append(Gui.Properties.Resources.terminatingNotice ?? string.Empty);
                errorText.Append(Gui.Properties.Resources.databaseErrorExitNotice);

                // We are shutting down, no need to continue here
                if (App.IsNullOrShuttingDown())
                {
                    return;
                }

                // The flag is set before the blocking message box so that re-entrant calls during
                // the box return early instead of showing a second error. Exit code -2 marks the
                // database failure.
                Application.Current.Properties[App.ShuttingDown] = true;
                Logger.Debug("Showing error message.");
                MessageBox.Show(this.authenticationDialog, errorText.ToString(), Gui.Properties.Resources.title);

                if (Application.Current != null)
                {
                    Logger.Info("Shutting down...");
                    Application.Current.Shutdown(ExitStatus.DatabaseError);
                }

                return;
            }
        }

        /// <summary>
        /// Enter basic assessment mode, by invoking a refresh of the UI using what was loaded from the coordination layer currently in situ at time of invocation.
        /// </summary>
        internal void EnterBasicMode()
        {
            Logger.Debug("Continuing to basic assessment mode...");
            this.isBasicMode = true;
            // Basic mode still verifies the database and stops any cloud session, so no cloud
            // connection survives a switch to basic mode.
            this.VerifyDatabaseConnectivity();
            this.coordinator.StopCentralSession();
            this.SessionText = Gui.Properties.Resources.basicAssessmentMode;
            this.UpdateWarning((int)WarningState.BasicAssessmentMode, true);
            this.CloseAuthenticationDialog();
            this.AuthenticationDialogExitButtonText = Gui.Properties.Resources.buttonCancel;
        }

        /// <summary>
        /// Enter authenticated assessment mode, by invoking a refresh of the UI using what was loaded from the coordination layer currently in situ at time of invocation.
        /// </summary>
        internal void EnterAuthenticatedMode()
        {
            Logger.Debug("Continuing to full assessment mode...");
            // Full mode requires a token; reaching here with none is treated as a programming
            // error rather than a user error.
            if (string.IsNullOrEmpty(this.TokenTextForAuthentication))
            {
                throw new InvalidOperationException("missing token");
            }
            
            this.VerifyDatabaseConnectivity();
            // With no earlier parsed token this is a first connection. A new parsed token, when
            // present, replaces that guess with the API key comparison.
            CentralLicenseState centralLicenseState = this.ParsedTokenOld == null ? CentralLicenseState.FirstTime : CentralLicenseState.NotChanging;

            if (this.ParsedTokenNew != null)
            {
                centralLicenseState = this.IsTokenChanging(this.ParsedTokenOld, this.ParsedTokenNew);
            }

            if (centralLicenseState == CentralLicenseState.Changing)
            {
                // Changing tenant needs explicit confirmation; declining leaves the dialog open
                // and nothing is changed or connected.
                bool result = this.LaunchWarningWindow(string.Empty, this.authenticationDialog, true);

                if (result == false)
                {
                    return;
                }

                // Old user data is cleaned up only when the share location exists. A failed
                // cleanup is reported but does not stop the login.
                if (System.IO.Directory.Exists(this.cidUpdater.ShareLocation) && !this.coordinator.CleanupOldUserData())
                {
                    this.LaunchHyperlinkDialog(Gui.Properties.Resources.uriMessageCleanupUserDataFailedError, Gui.Properties.Resources.uriKba122301, Gui.Properties.Resources.uriDisplayKba122301, null, string.Empty);
                }
            }

            // Any existing session is stopped before starting a new one, so only one cloud session
            // is active with the new token.
            this.coordinator.StopCentralSession();
            Tuple<string, string, string> connectionResultString = AppViewModel.ConvertCentralConnectionResult(this.coordinator.StartCentralSession(this.TokenTextForAuthentication, this.SecurePassword));

            // An empty message means success, as ConvertCentralConnectionResult returns no message
            // only for Success; any other status shows the error and keeps the dialog open.
            if (connectionResultString.Item1 != string.Empty)
            {
                this.LaunchHyperlinkDialog(connectionResultString.Item1, connectionResultString.Item2, connectionResultString.Item3, this.authenticationDialog, string.Empty);
                return;
            }

            // Pending states are reset only after the new session has started, so a failed
            // connection leaves the old tenant's pending work in place.
            if (centralLicenseState == CentralLicenseState.Changing)
            {
                // If the user proceeds with the warning window, then we need to forcefully clean up old user data
                this.coordinator.ResetPendingStates();
            }

            // The last-used token and the tenant change feedback are recorded for both first-time
            // and changing logins, with an empty string for any missing API key.
            if (centralLicenseState == CentralLicenseState.Changing || centralLicenseState == CentralLicenseState.FirstTime)
            {
                this.coordinator.LastUsedTokenAccount = this.TokenTextForAuthentication;
                string oldApiKey = this.ParsedTokenOld?.ApiKey ?? string.Empty;
                string newApiKey = this.ParsedTokenNew?.ApiKey ?? string.Empty;

                this.coordinator.SendFeedbackReport(FeedbackEvent.CloudLicenseChange, oldApiKey, newApiKey);
            }

            Tuple<TokenStatus, TokenStatus> commonDataAssessmentStatus = this.coordinator.RefreshCloudAssessmentData();
            TokenStatus ruleSetDownloadStatus = commonDataAssessmentStatus.Item1;
            TokenStatus softwareDownloadStatus = commonDataAssessmentStatus.Item2;
            
            // Missing licensed features and other download failures both end the new session and
            // abort the login, each with its own message. A failed rule set download only raises a
            // warning and login continues.
            if (softwareDownloadStatus == TokenStatus.NoLicenseError)
            {
                this.coordinator.StopCentralSession();
                this.LaunchHyperlinkDialog(Gui.Properties.Resources.assessmentDataDownloadAtLoginNoLicensedFeatures, string.Empty, string.Empty, this.authenticationDialog, string.Empty);
                return;
            }

            if (softwareDownloadStatus != TokenStatus.Ok)
            {
                this.coordinator.StopCentralSession();
                this.LaunchHyperlinkDialog(Gui.Properties.Resources.assessmentDataDownloadAtLoginUnavailable, string.Empty, string.Empty, this.authenticationDialog, string.Empty);
                return;
            }

            if (ruleSetDownloadStatus != TokenStatus.Ok)
            {
                this.UpdateWarning((int)WarningState.ManualRuleSetDownloadNeeded, true);
            }

            // During start-up the data refresh and the remote SUM prompt are skipped here.
            if (!this.IsStartUpMode)
            {
                this.RefreshCommandImplementation(true);
            }

            this.isBasicMode = false;
            this.Disconnected = false;
            this.SessionText = Gui.Properties.Resources.cloudSessionConnected;

            // clear the warning that the user is in basic assessment mode
            this.UpdateWarning((int)WarningState.BasicAssessmentMode, false, string.Empty);

            // Disable the launch central login dialog button after we connect to central
            this.launchAuthenticationDialogCommand.IsEnabled = false;
            this.CloseAuthenticationDialog();
            
            if (!this.IsStartUpMode && this.ShouldAlertAboutRemoteSumsNeedingAction())
            {
                this.ShowRemoteSumDialog();
            }
        }

        /// <summary>
        /// Closes the authentication Dialog.
        /// </summary>
        internal void CloseAuthenticationDialog()
        {
            this.UpdateStatusForCommands();
            // The closing flag is set before Close so that the exit command, if triggered by
            // closing, returns at once instead of shutting down or resetting the session.
            this.isAuthenticationDialogClosing = true;
            this.authenticationDialog?.Close();
        }

        /// <summary>
        /// Command implementation for (Authentication Dialog) Exit should shut down the application. Note that if we're not in start up mode we don't need to fully close the
        /// application, just the authentication dialog.
        /// </summary>
        internal void AuthenticationDialogExitCommandImplementation()
        {
            // This guard makes the exit path run at most once per close, and it is skipped when
            // the dialog is being closed after a successful mode change.
            if (this.isAuthenticationDialogClosing)
            {
                return;
            }

            this.isAuthenticationDialogClosing = true;
            // Exiting during start-up, or after a disconnect, shuts the whole application down
            // with exit code 0. Otherwise only the dialog closes and the tool falls back to basic
            // mode with the token and passphrase cleared.
            if (this.IsStartUpMode || this.Disconnected)
            {
                this.StartUpFinished();

                string message = this.Disconnected ? "Exiting application after timeout and without authenticating." : "Exiting application before authenticating.";
                Logger.Debug(message);

                if (Application.Current != null)
                {
                    if (Application.Current.Properties != null)
                    {
                        // The ShuttingDown property is set before Shutdown so that
                        // VerifyDatabaseConnectivity and other code checking it stop early.
                        Application.Current.Properties[App.ShuttingDown] = true;
                    }
                    
                    Logger.Info("Shutting down...");
                    Application.Current.Shutdown(ExitStatus.Ok);
                }
            }
            else
            {
                this.isBasicMode = true;

                // reset the token and password
                this.UserTokenText = string.Empty;
                this.TokenTextForAuthentication = string.Empty;
                this.SecurePassword?.Clear();
                this.authenticationDialog.Close();
            }
        }

        internal void DisconnectLogInSession()
        {
            this.coordinator.StopCentralSession();
        }

        /// <summary>
        /// Changes the content internal of the authentication dialog to a new control and updates the AuthenticationContent property.
        /// </summary>
        /// <typeparam name="T">A new user control class type that is a subclass of AuthenticationBase.</typeparam>
        internal void SwitchAuthenticationContent<T>() where T : UserControl, new()
        {
            Logger.Debug("Creating and setting new authentication content.");

            // create the new object first
            var newContent = new T();

            newContent.DataContext = this;

            // swap with a place holder
            ContentControl authenticationDialogContent = (ContentControl)this.authenticationDialog.FindName("AuthenticationDialogContent");
            // A missing placeholder is only logged; the following assignment then throws a
            // NullReferenceException.
            if (authenticationDialogContent == null)
            {
                Logger.Error("No control named AuthenticationDialogContent was found on the AuthenticationWindow.");
            }

            // The old content is detached before the new content is attached, so a control is
            // never parented twice.
            authenticationDialogContent.Content = null;  // clear object, eventually garbage collector will collect it

            // set the new content
            authenticationDialogContent.Content = newContent;

            // update binding to the correct authentication user control
            this.AuthenticationContent = newContent;
        }

        /// <summary>
        /// Checks if the token currently being entered differs from the previously entered token by comparing their API keys.
        /// </summary>
        /// <param name="tokenA">The token to be compared, typically the older token.</param>
        /// <param name="tokenB">The token to compare against, typically the newer token.</param>
        /// <returns>
        /// Returns FirstTime if <paramref name="tokenA" /> is <see langword="null" />, Changing if the <see cref="ITokenInfo.ApiKey" /> values differ,
        /// otherwise NotChanging.
        /// </returns>
        internal virtual CentralLicenseState IsTokenChanging(ITokenInfo tokenA, ITokenInfo tokenB)
        {
            // The new token is required; a null old token means a first login.
            if (tokenB == null)
            {
                throw new ArgumentNullException(nameof(tokenB));
            }

            // The old token is null, this is obviously a new token
            if (tokenA == null)
            {
                return CentralLicenseState.FirstTime;
            }

            // Check that the two tokens have the same contents, the passwords cannot be verified
            if (!tokenA.ApiKey.Equals(tokenB.ApiKey, StringComparison.Ordinal))
            {
                return CentralLicenseState.Changing;
            }

            return CentralLicenseState.NotChanging;
        }

        /// <summary>
        /// Gets the title of the dialog based on the view. The title changes depending on the view if we are starting up or not.
        /// </summary>
        /// <returns>The title of the dialog.</returns>
        internal string GetDialogTitle()
        {
            // The application title is shown only for the first screen at start-up; every other
            // case uses the cloud login title.
            if (this.IsStartUpMode && this.AuthenticationContent is FirstTime)
            {
                return Gui.Properties.Resources.title;
            }

            return Gui.Properties.Resources.cloudLoginTitle;
        }

        /// <summary>
        /// Gets the proper string to display for the continue button based on the current state of the authentication dialog.
        /// </summary>
        /// <returns>The proper string for the continue button</returns>
        internal string GetContinueButtonText()
        {
            if (this.AuthenticationContent is SecondTime)
            {
                return Gui.Properties.Resources.buttonConnectn;
            }

            return Gui.Properties.Resources.buttonContinue;
        }
        #endregion

        #region IAuthentication

        /// <summary>
        /// Determines whether the elements of the token prompt are visible.
        /// </summary>
        public Visibility TokenPromptVisibility
        {
            get => this.tokenPromptVisibility;
            set
            {
                this.tokenPromptVisibility = value;
                this.OnPropertyChanged("TokenPromptVisibility");
            }
        }

        public string CreateCentralAccountLink
        {
            get => Properties.Resources.createCloudAccountLink;
        }

        /// <summary>
        /// Command bound toggling between Basic/Full Authentication mode. This is actually implemented by two radio buttons.
        /// </summary>
        public ICommand AuthenticationDialogSwitchModeCommand
        {
            get => this.authenticationDialogSwitchModeCommand;
        }

        /// <summary>
        /// Enables/Disables Token and Passphrase portion of Authentication dialog.
        /// </summary>
        /// <param name="basicRadioChecked">Whether the user has selected the basic operation.</param>
        internal void AuthenticationDialogSwitchModeCommandImplementation(bool basicRadioChecked)
        {
            // The basic radio hides the token prompt and selects Basic; the full radio restarts at
            // FirstTime.
            this.TokenPromptVisibility = basicRadioChecked ? Visibility.Collapsed : Visibility.Visible;
            this.AuthenticationState = basicRadioChecked ? AuthenticationState.Basic : AuthenticationState.FirstTime;
        }

        /// <summary>
        /// Command bound to forgot password.
        /// </summary>
        public ICommand ForgotPassphraseCommand
        {
            get => this.forgotPassphraseCommand;
        }

        /// <summary>
        /// Gets or sets sMust be set since "UserPasswordText" must be retrieved at time of binding, and can never be stored as a viewmodel bound variable.
        /// </summary>
        internal SecureString SecurePassword { get; set; }

        /// <summary>
        /// Trigger the forgot password session.
        /// </summary>
        internal void ForgotPassphraseCommandImplementation()
        {
            // switch back to the first time authentication
            this.SwitchAuthenticationContent<View.Windows.Authentication.Content.Token>();
            // Forgot passphrase returns to the token screen with an empty token, which disables
            // Continue until a valid token is entered again.
            this.AuthenticationState = AuthenticationState.Token;

            this.UserHasClickedCentralLink = Visibility.Hidden;

            // reset the token text entered
            this.UserTokenText = string.Empty;
        }
        
        /// <summary>
        /// Determines if password is valid, then updates UI visuals.
        /// </summary>
        internal void HandlePasswordChanged()
        {
            bool validPassphraseLength = this.IsValidLengthPassphrase();
            // On the FirstTime screen a passphrase of invalid length falls back to FirstTime,
            // which still allows continuing; on any other screen it falls back to SecondTime,
            // which disables Continue. A valid length always yields Authenticate.
            this.AuthenticationState = this.AuthenticationContent is FirstTime ? validPassphraseLength ? AuthenticationState.Authenticate : AuthenticationState.FirstTime : validPassphraseLength ? AuthenticationState.Authenticate : AuthenticationState.SecondTime;
        }

        /// <summary>
        /// Determines if the user has entered the correct text length for textbox.
        /// </summary>
        /// <returns>True, if text entered is correct.</returns>
        internal bool IsValidLengthPassphrase()
        {
            // Both comparisons are lifted over a nullable length, so a null SecurePassword makes
            // them false and the passphrase counts as invalid. Valid lengths run from 1 to 1024
            // characters inclusive.
            return this.SecurePassword?.Length >= AppViewModel.MinPassphraseInputLength && this.SecurePassword?.Length <= AppViewModel.MaxPassphraseInputLength;
        }
        #endregion
        #region IToken

        /// <summary>
        /// Gets the maximum length of proper userToken, to representative of view.
        /// </summary>
        public int MaxTokenTextLength { get => AppViewModel.MaxTokenText; }

        /// <summary>
        /// Gets the generated CLOUD link with subdomain to open via browser based on currently stored ApiHostName.
        /// </summary>
        public string CentralCreateTokenLink { get => this.coordinator.CloudBaseAddress + "manage/config/settings/token-management/new/passcode-token"; }

        /// <summary>
        /// Gets or sets the token text input from the user.
        /// </summary>
        public string UserTokenText
        {
            get => this.tokenText;
            set
            {
                this.tokenText = value;
                // Continue, the passphrase warning and the token text-block all follow token
                // validity. An invalid token hides the text-block but collapses the warning, so
                // the two free their layout space differently.
                this.CanContinue = this.IsValidTokenText(this.tokenText);
                this.PassphraseWarningVisibility = this.CanContinue ? Visibility.Visible : Visibility.Collapsed;
                this.UserHasEnteredTokenText = this.CanContinue ? Visibility.Visible : Visibility.Hidden;

                this.OnPropertyChanged("UserTokenText");
            }
        } 

        /// <summary>
        /// Gets or sets a value indicating whether the passphrase warning text-block is displayed or not.
        /// </summary>
        public Visibility PassphraseWarningVisibility
        {
            get => this.passphraseWarningVisibility;
            set
            {
                this.passphraseWarningVisibility = value;
                this.OnPropertyChanged("PassphraseWarningVisibility");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to display Central link or not.
        /// </summary>
        public Visibility UserHasClickedCentralLink
        {
            get => this.userHasClickedCentralLink;
            set
            {
                this.userHasClickedCentralLink = value;
                this.OnPropertyChanged("UserHasClickedCentralLink");
            }
        }

        /// <summary>
        /// Determines whether or not to the display token text-block.
        /// </summary>
        public Visibility UserHasEnteredTokenText
        {
            get => this.userHasEnteredTokenText; 
            set
            {
                this.userHasEnteredTokenText = value;
                this.OnPropertyChanged("UserHasEnteredTokenText");
            }
        }

        /// <summary>
        /// Command bound to Enter button (see first screen or Connect button (seconds screen).
        /// </summary>
        public ICommand TokenDialogStepCompleteCommand
        {
            get => this.tokenDialogStepCompleteCommand;
        }

        /// <summary>
        /// Gets or sets what the SecondTime dialog will use as the token. Must be set from UI bindings because it will not change the UI during autologin.
        /// </summary>
        internal string TokenTextForAuthentication { get; set; }

        internal ITokenInfo ParsedTokenNew { get; set; }
        /// <summary>
        /// Gets or sets the token object which contains token information for checking whether the current token is different than the previous one
        /// </summary>
        internal ITokenInfo ParsedTokenOld { get; set; }
        #endregion
    }
}
