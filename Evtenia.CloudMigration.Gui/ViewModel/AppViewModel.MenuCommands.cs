namespace Evtenia.CloudMigration.Gui.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Evtenia.CloudMigration.Common;
    using Evtenia.CloudMigration.Coordinator;
    using Evtenia.CloudMigration.Gui.Properties;
    using Evtenia.CloudMigration.Gui.View.Windows;
    using Evtenia.CloudMigration.Gui.View.Windows.Authentication;
    using Evtenia.CloudMigration.Gui.View.Windows.Authentication.Content;
    using Evtenia.CloudMigration.Gui.ViewModel.Interfaces;
    using Evtenia.CloudMigration.Rules;

    /// <summary>
    /// This class is the View part of MVVM pattern. This class services the UI(View) requests.
    /// Example: If the UI(View) requires a flag of which migration needs to be triggered, this ViewModel is guaranteed to serve.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Can't use hyphen in names")]
    public partial class AppViewModel : AppViewModelBase, IAboutDialog, IAuthentication, IFirstTime, ISecondTime, IToken, IRemoteSumWindow, ISelectSubEstateDialog, IColumnFiltering, ICustomization, IEndpointsDataGrid, IExcludeEndpointsDialog, IFilteringControl, IHyperlinkDialog, IMainWindow, IMenu, IMigrateEndpointsDialog, IRebootOptions, IReincludeEndpointsDialog, IWaitingDialog, IWarningWindow
    {
        /// <summary>
        /// Gets the File menu text.
        /// </summary>
        public string MenuFile
        {
            get
            {
                return Resources.menuFile;
            }
        }

        /// <summary>
        /// Gets the Cloud menu text.
        /// </summary>
        public string MenuCloud
        {
            get
            {
                return Resources.menuCloud;
            }
        }

        /// <summary>
        /// Gets the Cloud - Create Cloud Account menu text.
        /// </summary>
        public string MenuCloudCreateCloudAccountText
        {
            get
            {
                return Resources.menuCloudCreateCloudAccount;
            }
        }

        /// <summary>
        /// Gets the Cloud - Go To Central menu text.
        /// </summary>
        public string MenuCloudGoToCentralText
        {
            get
            {
                return Resources.menuCloudGoToCentral;
            }
        }

        /// <summary>
        /// Gets the Cloud - Login menu text.
        /// </summary>
        public string MenuCloudLoginText
        {
            get
            {
                return Resources.menuCloudLogin;
            }
        }

        /// <summary>
        /// Gets the File - Exit menu text.
        /// </summary>
        public string MenuFileExitText
        {
            get
            {
                return Resources.menuFileExit;
            }
        }

        /// <summary>
        /// Gets the Action menu text.
        /// </summary>
        public string MenuAction
        {
            get
            {
                return Resources.menuAction;
            }
        }

        /// <summary>
        /// Gets the Action - Migrate menu text.
        /// </summary>
        public string MenuActionMigrateText
        {
            get
            {
                return Resources.menuActionMigrate;
            }
        }

        /// <summary>
        /// Gets the Action - Report menu text.
        /// </summary>
        public string MenuActionReportText
        {
            get
            {
                return Resources.menuActionReport;
            }
        }

        /// <summary>
        /// Gets the Action - Add To Exclusion List menu text.
        /// </summary>
        public string MenuActionAddToExclusionText
        {
            get
            {
                return Resources.menuActionAddToExclusionList;
            }
        }

        /// <summary>
        /// Gets the Action - Remove From Exclusions List menu text.
        /// </summary>
        public string MenuActionRemoveFromExclusionText
        {
            get
            {
                return Resources.menuActionRemoveFromExclusionsList;
            }
        }

        /// <summary>
        /// Gets the Action - Select All menu text.
        /// </summary>
        public string MenuActionSelectAll
        {
            get
            {
                return Resources.menuActionSelectAll;
            }
        }

        /// <summary>
        /// Gets the File - Options menu text.
        /// </summary>
        public string MenuFileOptions
        {
            get
            {
                return Resources.menuFileOptions;
            }
        }

        /// <summary>
        /// Gets the File - Options title text.
        /// </summary>
        public string MenuFileOptionsTitle
        {
            get
            {
                return Resources.menuFileOptionsTitle;
            }
        }

        /// <summary>
        /// Gets the Action - Deselect All menu text.
        /// </summary>
        public string MenuActionDeselectAll
        {
            get
            {
                return Resources.menuActionDeselectAll;
            }
        }

        /// <summary>
        /// Gets the Action - Toggle Highlighted menu text.
        /// </summary>
        public string MenuActionToggleHighlighted
        {
            get
            {
                return this.menuActionToggleHighlighted;
            }

            internal set
            {
                this.menuActionToggleHighlighted = value;
                this.OnPropertyChanged("MenuActionToggleHighlighted");
            }
        }

        /// <summary>
        /// Gets the display text of the space key gesture.
        /// </summary>
        public string MenuActionGestureTextSpace
        {
            get
            {
                return this.keyGestureSpace.GetDisplayStringForCulture(CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Gets the Action - Refresh menu text.
        /// </summary>
        public string MenuActionRefreshText
        {
            get
            {
                return Resources.menuActionRefresh;
            }
        }

        /// <summary>
        /// Gets the View menu text.
        /// </summary>
        public string MenuView
        {
            get
            {
                return Resources.menuView;
            }
        }

        /// <summary>
        /// Gets the View - Filters menu text.
        /// </summary>
        public string MenuViewFilters
        {
            get
            {
                return Resources.menuViewFilters;
            }
        }

        /// <summary>
        /// Gets the View - Status menu text.
        /// </summary>
        public string MenuViewStatus
        {
            get
            {
                return Resources.menuViewStatus;
            }
        }

        /// <summary>
        /// Gets the View - Sub-estates menu text.
        /// </summary>
        public string MenuViewSubEstatesLaunch
        {
            get
            {
                return Resources.menuViewSubEstates;
            }
        }

        /// <summary>
        /// Gets the View - Filters - Clear All menu text.
        /// </summary>
        public string MenuViewFiltersClearAll
        {
            get
            {
                return Resources.menuViewFiltersClearAll;
            }
        }

        /// <summary>
        /// Gets the View - Filters - All menu text.
        /// </summary>
        public string MenuViewFiltersAllText
        {
            get
            {
                return Resources.menuViewFiltersAll;
            }
        }

        /// <summary>
        /// Gets the View - Filters - Not Ready menu text.
        /// </summary>
        public string MenuViewFiltersNotReadyText
        {
            get
            {
                return Resources.menuViewFiltersNotReady;
            }
        }

        /// <summary>
        /// Gets the View - Filters - Ready menu text.
        /// </summary>
        public string MenuViewFiltersReadyText
        {
            get
            {
                return Resources.menuViewFiltersReady;
            }
        }

        /// <summary>
        /// Gets the View - Filters - Selected menu text.
        /// </summary>
        public string MenuViewFiltersSelectedText
        {
            get
            {
                return Resources.menuViewFiltersSelected;
            }
        }

        /// <summary>
        /// Gets the View - Filters - Migrating menu text.
        /// </summary>
        public string MenuViewFiltersMigratingText
        {
            get
            {
                return Resources.menuViewFiltersMigrating;
            }
        }

        /// <summary>
        /// Gets the View - Filters - Error menu text.
        /// </summary>
        public string MenuViewFiltersErrorText
        {
            get
            {
                return Resources.menuViewFiltersError;
            }
        }

        /// <summary>
        /// Gets the View - Filters - In Cloud menu text.
        /// </summary>
        public string MenuViewFiltersInCloudText
        {
            get
            {
                return Resources.menuViewFiltersInCloud;
            }
        }

        /// <summary>
        /// Gets the View - Columns menu text.
        /// </summary>
        public string MenuViewColumnsText
        {
            get
            {
                return Resources.menuViewColumns;
            }
        }

        /// <summary>
        /// Gets the Help menu text.
        /// </summary>
        public string MenuHelpText
        {
            get
            {
                return Resources.menuHelp;
            }
        }

        /// <summary>
        /// Gets the Help - Help menu text.
        /// </summary>
        public string MenuHelpHelpText
        {
            get
            {
                return Resources.menuHelpHelp;
            }
        }

        /// <summary>
        /// Gets the Help - Cloud License Info menu text.
        /// </summary>
        public string MenuHelpCloudLicenseInfoText
        {
            get
            {
                return Resources.menuHelpCloudLicenseInfo;
            }
        }

        /// <summary>
        /// Gets the Help - About menu text.
        /// </summary>
        public string MenuHelpAboutText
        {
            get
            {
                return Resources.menuHelpAbout;
            }
        }

        /// <summary>
        /// Gets the command that confirms the migration of the endpoints.
        /// </summary>
        public ICommand ConfirmMigrateEndpointsCommand { get; private set; }

        /// <summary>
        /// Gets the repair packages command.
        /// </summary>
        public ICommand RepairPackagesCommand
        {
            get
            {
                return this.repairPackagesCommand;
            }
        }

        /// <summary>
        /// Gets the command that cancels the migration of the endpoints.
        /// </summary>
        public ICommand CancelMigrateEndpointsCommand { get; private set; }

        /// <summary>
        /// Gets the text stating how many computers will be migrated.
        /// </summary>
        public string EndpointsThatWillMigrateText
        {
            get
            {
                int count = this.MarkedForMigrationWithoutFilterEndpointIds.Count();
                return string.Format(count == 1 ? Resources.migrateComputerWillBeMigrated : Resources.migrateComputersWillBeMigrated, count);
            }
        }

        /// <summary>
        /// Gets the text about patch machines being migrated.
        /// </summary>
        public string MigrationPatchMigratingText
        {
            get
            {
                return this.migrationPatchMigratingText;
            }

            private set
            {
                this.migrationPatchMigratingText = value;
                this.OnPropertyChanged("MigrationPatchMigratingText");
            }
        }

        /// <summary>
        /// Gets the text about firewall machines being migrated.
        /// </summary>
        public string MigrationFirewallMigratingText
        {
            get
            {
                return this.migrationFirewallMigratingText;
            }

            private set
            {
                this.migrationFirewallMigratingText = value;
                this.OnPropertyChanged("MigrationFirewallMigratingText");
            }
        }

        /// <summary>
        /// Gets the text about firewall and patch machines being migrated.
        /// </summary>
        public string MigrationFirewallAndPatchMigratingText
        {
            get
            {
                return this.migrationFirewallAndPatchMigratingText;
            }

            private set
            {
                this.migrationFirewallAndPatchMigratingText = value;
                this.OnPropertyChanged("MigrationFirewallAndPatchMigratingText");
            }
        }

        /// <summary>
        /// Gets the visibility of the patch migration text.
        /// </summary>
        public Visibility MigrationPatchVisibility
        {
            get
            {
                return this.migrationPatchVisibility;
            }

            private set
            {
                this.migrationPatchVisibility = value;
                this.OnPropertyChanged("MigrationPatchVisibility");
            }
        }

        /// <summary>
        /// Gets the visibility of the firewall migration text.
        /// </summary>
        public Visibility MigrationFirewallVisibility
        {
            get
            {
                return this.migrationFirewallVisibility;
            }

            private set
            {
                this.migrationFirewallVisibility = value;
                this.OnPropertyChanged("MigrationFirewallVisibility");
            }
        }

        /// <summary>
        /// Gets the visibility of the firewall and patch migration text.
        /// </summary>
        public Visibility MigrationFirewallAndPatchVisibility
        {
            get
            {
                return this.migrationFirewallAndPatchVisibility;
            }

            private set
            {
                this.migrationFirewallAndPatchVisibility = value;
                this.OnPropertyChanged("MigrationFirewallAndPatchVisibility");
            }
        }

        internal static RuleSeverityIcon GetRuleSeverityIcon(Endpoint endpoint)
        {
            // Picks the status icon from the migration state first and the readiness severity
            // second. Exclusion by the administrator only overrides the icon for the endpoint
            // error state and not-migrating endpoints; migrated, cloud error, pending and
            // migrating endpoints keep their state icon
            // even when excluded.
            switch (endpoint.Sec.MigrationState)
            {
                case EndpointMigrationState.Migrated:
                    return RuleSeverityIcon.Migrated;

                case EndpointMigrationState.MigratedWithErrors:
                    return RuleSeverityIcon.CloudError;

                case EndpointMigrationState.CloudAvailableWithErrors:
                    return RuleSeverityIcon.CloudCriticalError;

                // For the endpoint error state an excluded endpoint shows as excluded rather than
                // as an error, so the
                // administrator can tell a failure they chose to ignore from one still awaiting
                // action.
                case EndpointMigrationState.EndpointError:
                    if (endpoint.Sec.ExcludedByAdministrator)
                    {
                        return RuleSeverityIcon.Excluded;
                    }

                    return RuleSeverityIcon.Error;

                case EndpointMigrationState.Pending:
                    return RuleSeverityIcon.Pending;

                case EndpointMigrationState.Migrating:
                    return RuleSeverityIcon.Migrating;

                // Order matters here: being marked for migration wins over exclusion, exclusion
                // wins over severity, and only then is readiness judged. A warning shows as
                // fixable, anything below fatal as ready, and fatal as blocked.
                case EndpointMigrationState.NotMigrating:
                    if (endpoint.Migrate)
                    {
                        return RuleSeverityIcon.Selected;
                    }

                    if (endpoint.Sec.ExcludedByAdministrator)
                    {
                        return RuleSeverityIcon.Excluded;
                    }

                    if (endpoint.Severity == RuleSeverity.Warning)
                    {
                        return RuleSeverityIcon.Fixable;
                    }

                    if (endpoint.Severity != RuleSeverity.Unfixable)
                    {
                        return RuleSeverityIcon.Ready;
                    }

                    return RuleSeverityIcon.Blocked;

                // Any state not listed, including values added to the enum later, falls back to
                // the error icon rather than throwing.
                default:
                    return RuleSeverityIcon.Error;
            }
        }

        /// <summary>
        /// This is a common implementation  of on App exit, that closes all windows and exits the application.
        /// </summary>
        internal static void OnExitImplementation()
        {
            // Guards against running the exit sequence twice, for example when closing a window
            // below re-enters this method.
            if (App.IsNullOrShuttingDown())
            {
                return;
            }

            // The flag is set before the windows are closed so that handlers fired by each close
            // can see the application is already shutting down.
            Application.Current.Properties[App.ShuttingDown] = true;
            foreach (Window window in Application.Current.Windows.OfType<Window>())
            {
                window.Close();
            }

            Logger.Info("Shutting down...");
            // Exit code 0 marks a normal exit; the database failure path below uses -2 instead.
            Application.Current.Shutdown(ExitStatus.Ok);
        }

        /// <summary>
        /// This function implements the Exit command against an open agent status window if present.
        /// </summary>
        internal static void AgentDialogExitCommandImplementation()
        {
            // OfType never returns null, so the loop alone decides whether anything is closed; an
            // empty sequence closes nothing.
            if (Application.Current.Windows.OfType<AgentDeploymentStatusWindow>() != null)
            {
                foreach (AgentDeploymentStatusWindow window in Application.Current.Windows.OfType<AgentDeploymentStatusWindow>())
                {
                    window.Close();
                }
            }
        }

        /// <summary>
        /// This method maps integer warning codes to resource strings.
        /// </summary>
        /// <param name="code">The warning code.</param>
        /// <returns>A string containing the associated localized warning text.</returns>
        internal static string WarningCodeToText(int code)
        {
            // Each known code maps to its resource string. If the resource is missing, the enum
            // member name is shown instead so the warning is never blank. An unrecognised code
            // uses the generic text, or an empty string if that resource is missing too.
            switch (code)
            {
                case (int)DiagnosticCode.Ok:
                    return string.Empty;

                case (int)DiagnosticCode.CloudAssessmentDataDownloadProblem:
                    return Resources.ResourceManager.GetString("assessmentDataDownloadProblem") ?? Enum.GetName(typeof(DiagnosticCode), code);

                case (int)DiagnosticCode.CloudAssessmentDataPossiblyOutOfDate:
                    return Resources.ResourceManager.GetString("assessmentDataPossiblyOutOfDate") ?? Enum.GetName(typeof(DiagnosticCode), code);

                case (int)DiagnosticCode.CloudEndpointDataDownloadProblem:
                    return Resources.ResourceManager.GetString("endpointDataDownloadProblem") ?? Enum.GetName(typeof(DiagnosticCode), code);

                case (int)DiagnosticCode.CloudEndpointDataPossiblyOutOfDate:
                    return Resources.ResourceManager.GetString("endpointDataPossiblyOutOfDate") ?? Enum.GetName(typeof(DiagnosticCode), code);

                case (int)DiagnosticCode.HostEnvironmentProblem:
                    return Resources.ResourceManager.GetString("hostEnvironmentProblem") ?? Enum.GetName(typeof(DiagnosticCode), code);

                case (int)DiagnosticCode.DisconnectedFromCentral:
                    return Resources.ResourceManager.GetString("envStatusCloudUnavailable") ?? Enum.GetName(typeof(DiagnosticCode), code);

                case (int)DiagnosticCode.InsufficientPermissionsToMigrate:
                    return Resources.ResourceManager.GetString("insufficientPermissionsToMigrate") ?? Enum.GetName(typeof(DiagnosticCode), code);

                case (int)WarningState.BasicAssessmentMode:
                    return Resources.basicAssessmentMode;

                default:
                    return Resources.ResourceManager.GetString("unknownProblem") ?? string.Empty;
            }
        }

        /// <summary>
        /// This function implements the Display About Dialog command.
        /// </summary>
        internal void DisplayAboutDialogCommandImplementation()
        {
            this.aboutDialog = new AboutDialog
            {
                DataContext = this,
                Owner = this.MainWindow
            };

            this.aboutDialog.ShowDialog(this.coordinator);
        }

        /// <summary>
        /// This function implements the export command.
        /// </summary>
        internal void ExportCommandImplementation()
        {
            // The export command stays disabled while the report is written, so a second click
            // cannot start a parallel export. It is re-enabled only when the current filter holds
            // at least one endpoint.
            this.exportCommand.IsEnabled = false;

            Mouse.OverrideCursor = Cursors.Wait;

            this.WriteAndOpenSelectedEndpointXmlReport();

            Mouse.OverrideCursor = null;

            this.exportCommand.IsEnabled = this.EndpointsInFilterCount > 0;
        }

        /// <summary>
        /// Launch the authentication dialog.
        /// </summary>
        internal void LaunchAuthenticationDialogCommandImplementation()
        {
            // If the database is unreachable the application is already being shut down, so no
            // dialog is opened.
            if (this.NoDatabaseConnectionStopApplication())
            {
                return;
            }

            // When disconnected, the session text and a cloud-unavailable warning asking for the
            // passphrase are set before the dialog opens, so the user sees why they are being
            // asked to sign in.
            if (this.Disconnected)
            {
                this.SessionText = Resources.centralSessionDisconnected;
                this.UpdateWarning((int)DiagnosticCode.DisconnectedFromCentral, true, Resources.statusEnterPassphrase);
            }

            this.InitializeAuthenticationDialog();

            this.ShowThisDialog(this.authenticationDialog);
        }

        /// <summary>
        /// Initializes the authentication dialog.
        /// </summary>
        internal void InitializeAuthenticationDialog()
        {
            Logger.Debug("Intialising Authentication Dialog.");

            Logger.Debug($"Startup mode: {this.IsStartUpMode}");

            // Each opening starts from basic mode with the previous passphrase cleared, so nothing
            // typed in an earlier session carries over into the new dialog.
            this.isBasicMode = true;
            this.isAuthenticationDialogClosing = false;
            this.SecurePassword?.Clear();

            this.authenticationDialog = new AuthenticationWindow
            {
                DataContext = this
            };

            // swap the layout between main window and centre screen depending on what started the transaction
            {
                // At startup there is no main window to own the dialog, so it is centred on the
                // screen instead.
                if (this.IsStartUpMode)
                {
                    this.authenticationDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                else
                {
                    this.authenticationDialog.Owner = this.MainWindow;
                }
            }

            // Not using TokenAccount property here because during first time it might have
            // not being set and we are interested in old token here.
            this.TokenTextForAuthentication = this.coordinator.LastUsedTokenAccount;
            // A stored token means the user has signed in before, so the second-time content is
            // shown with the old token parsed. Otherwise the first-time flow starts.
            if (!string.IsNullOrEmpty(this.TokenTextForAuthentication))
            {
                Logger.Debug("Parsing previously used token...");

                this.ParsedTokenOld = this.ParseToken(this.TokenTextForAuthentication, false);

                this.SwitchAuthenticationContent<SecondTime>();

                this.AuthenticationState = AuthenticationState.SecondTime;
            }
            else
            {
                Logger.Debug("No previously used token was found.");

                this.SwitchAuthenticationContent<FirstTime>();

                this.AuthenticationState = AuthenticationState.FirstTime;

                // Outside startup, the first-time flow moves straight past its first step by
                // running the continue command itself, without waiting for the user.
                this.AuthenticationDialogSwitchModeCommand.Execute(false);

                if (!this.IsStartUpMode)
                {
                    this.AuthenticationDialogContinueCommandImplementation(false);
                }
            }

            // The exit button reads Exit when closing the dialog would leave no usable session, at
            // startup or while disconnected, and Cancel otherwise.
            this.AuthenticationDialogExitButtonText = this.Disconnected || this.IsStartUpMode ? Resources.buttonExit : Resources.buttonCancel;

            this.ShowCentralDialogInTaskbar = this.IsStartUpMode;
        }

        /// <summary>
        /// Displays the HyperlinkDialog centered on the screen.
        /// </summary>
        /// <param name="nonHyperlinkText">Text that goes before the hyperlink string</param>
        /// <param name="hyperlinkUriText">Actual hyperlink string</param>
        /// <param name="hyperlinkUriDisplayText">Text that will be hyperlinked</param>
        /// <param name="owner">a window object that is the owner of the Launched window</param>
        /// <param name="dialogTitle">A Custom Title for the Hyperlink Dialog</param>
        internal virtual void LaunchHyperlinkDialog(string nonHyperlinkText, string hyperlinkUriText, string hyperlinkUriDisplayText, Window owner = null, string dialogTitle = "")
        {
            // An empty title falls back to the application title. Only an empty string triggers
            // this; a null title is passed through as it is.
            string resultantTitle = (dialogTitle == string.Empty) ? Resources.title : dialogTitle;

            if (owner == null)
            {
                this.hyperlinkDialog = new HyperlinkDialog
                {
                    DataContext = this,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Title = resultantTitle,
                };
            }
            else
            {
                this.hyperlinkDialog = new HyperlinkDialog
                {
                    DataContext = this,
                    Owner = owner,
                    Title = resultantTitle,
                };
            }

            this.hyperlinkDialog.SetHyperlinkText(nonHyperlinkText, hyperlinkUriText, hyperlinkUriDisplayText);
            this.hyperlinkDialog.ShowDialog();
        }

        /// <summary>
        /// This function implements the Display Reboot Options Dialog command.
        /// </summary>
        internal void LaunchRebootOptionsDialogCommandImplementation()
        {
            this.rebootOptionsDialog = new RebootOptionsDialog
            {
                DataContext = this,
                Owner = this.MainWindow
            };

            // Preload the default, host setting.
            this.AttemptMigrateGroups = this.coordinator.AppendGroupPaths;

            this.ShowThisDialog(this.rebootOptionsDialog);
        }

        /// <summary>
        /// Launches the waiting dialog centered on the screen
        /// </summary>
        /// <param name="owner">a window object that is the the owner of the Launched window</param>
        internal void LaunchWaitingDialog(Window owner = null)
        {
            WaitingDialog waitingDialog;
            if (owner == null)
            {
                waitingDialog = new WaitingDialog
                {
                    DataContext = this,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                };
            }
            else
            {
                waitingDialog = new WaitingDialog
                {
                    DataContext = this,
                    Owner = owner,
                };
            }

            waitingDialog.Show();

            // Runs this thread's dispatcher so the dialog is drawn and updated; it returns only when
            // the dispatcher shuts down, so the caller ends the thread with Abort.
            Dispatcher.Run();
        }

        /// <summary>
        /// Launches the Warning Window centered on the screen
        /// </summary>
        /// <param name="warningWindowText">The text to display in the window.</param>
        /// <param name="owner">a window object that is the to be owner of the Launched window</param>
        /// <param name="accountSwitch">True if authentication window is to be shown.</param>
        /// <returns>True if the user cancels the dialog, false for anything else.</returns>
        internal virtual bool LaunchWarningWindow(string warningWindowText, Window owner = null, bool accountSwitch = false)
        {
            // Account Switch and the Warning window are different dialog sizes.
            if (accountSwitch)
            {
                this.warningWindow = new WarningWindowAccountSwitch
                {
                    DataContext = this,
                };
            }
            else
            {
                this.warningWindow = new WarningWindow
                {
                    DataContext = this
                };

                // Accepts a string object to display message. This message will be appended with the standard text.
                this.WarningWindowText = warningWindowText;
            }

            if (owner == null)
            {
                this.warningWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                this.warningWindow.Owner = owner;
            }

            this.ShowThisDialog(this.warningWindow);
            // The result is read after ShowThisDialog returns, so it reflects what the user chose
            // in this dialog.
            return this.WarningWindowIgnored;
        }

        /// <summary>
        /// Checks for ability to communicate with the database.
        /// Gracefully handles scenario where database is inaccessible by preventing GUI startup.
        /// </summary>
        /// <returns>True if user cancels the dialog, false otherwise.</returns>
        internal bool NoDatabaseConnectionStopApplication()
        {
            Logger.Debug("Checking for database connectivity...");

            // The checks for a missing application, missing properties or a shutdown already in
            // progress all return false, meaning "do not stop". The caller then carries on without
            // showing the database error.
            if (Application.Current == null)
            {
                Logger.Debug("Application is null.");
                return false;
            }

            if (Application.Current.Properties == null)
            {
                Logger.Debug("Application.Properties is null.");
                return false;
            }

            // This cast assumes the ShuttingDown key was set to a bool before this method is
            // called.
            if ((bool)Application.Current.Properties[App.ShuttingDown])
            {
                Logger.Debug("Application is already shutting down.");
                return false;
            }

            if (!this.coordinator.DatabaseNotAccessible())
            {
                Logger.Debug("Database connectivity success.");
                return false;
            }

            // The message is the title, the terminating notice and the database error notice
            // joined in that order, with no separators added.
            var errorString = new StringBuilder(Resources.title);
            errorString.Append(Resources.terminatingNotice);
            errorString.Append(Resources.databaseErrorExitNotice);

            if (Application.Current.Properties != null)
            {
                Application.Current.Properties[App.ShuttingDown] = true;
            }

            // The message box is parented to the main window when one exists, so it stays in front
            // of it; at startup it is shown without an owner.
            if (Application.Current.MainWindow == null)
            {
                MessageBox.Show(errorString.ToString(), Resources.title);
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, errorString.ToString(), Resources.title);
            }

            Logger.Info("Shutting down...");
            // Exit code -2 tells apart a shutdown caused by no database from the normal exit code
            // 0.
            Application.Current.Shutdown(ExitStatus.DatabaseError);

            Logger.Debug("Database connectivity failure, shutting down application.");

            return true;
        }

        /// <summary>
        /// This function implements the refresh command in the Main Window, by querying this ViewModel's correspondents in the coordinator.
        /// This function by default will call the coordinator to obtain the latest state of the endpoints. To avoid this use the parameterless overload which uses the default parameter value of true.
        /// </summary>
        /// <param name="refreshTheCoordinator">Flag to specify whether the command should initiate a refresh and query of the coordinator.</param>
        /// <returns>True if not showing the reauthentication dialog.</returns>
        internal bool RefreshCommandImplementation(bool refreshTheCoordinator)
        {
            Logger.Debug("Refresh of the GUI has started...");

            // The refresh command and the wait cursor are held for the whole refresh. On the early
            // return after a failed coordinator refresh, neither is restored here, so the caller
            // is expected to clean up.
            this.InternalRefreshCommand.IsEnabled = false;
            Mouse.OverrideCursor = Cursors.Wait;

            // Cache the highlighted endpoint before the refresh.
            ObservableEndpoint previousHighlightedEndpoint = null;
            // A copy of the highlighted row is kept because the collection is rebuilt below; after
            // that only its ComputerId is used to find the row again.
            if (this.HighlightedEndpoint != null)
            {
                previousHighlightedEndpoint = this.HighlightedEndpoint.CreatePartialCopy();
            }

            if (refreshTheCoordinator)
            {
                if (BusinessLogicInvocationHelper.PerformOperationAndAbortIfUnexpectedException(() => { this.coordinator.Refresh(); }) != Win32ErrorCode.ErrorSuccess)
                {
                    Logger.Error("Refresh operation failed.");

                    // An error occurred so return false so the calling method can do any cleanup required.
                    return false;
                }
            }

            this.SelectedSubEstate = this.coordinator.GetSelectedSubEstateName();
            // The database name of the default sub-estate is swapped for its localised display
            // name. The title logic near the end relies on this to tell the default sub-estate
            // apart.
            if (this.SelectedSubEstate == defaultSubEstateDBName)
            {
                this.SelectedSubEstate = Resources.defaultSubEstateName;
            }

            ObservableCollection<ObservableEndpoint> data = ConvertEndpointCollection(this.coordinator.SubestateEndpoints);
            this.UpdateObservableEndpointData(data, isFullRefresh: true);

            if (previousHighlightedEndpoint != null)
            {
                this.TargetDataGrid.SelectedItems.Clear();

                // The highlight is matched by ComputerId, not by object reference, because the
                // refresh creates new row objects.
                ObservableEndpoint foundEndpoint = data.Where(endpoint => endpoint.ComputerId == previousHighlightedEndpoint.ComputerId).FirstOrDefault();

                if (foundEndpoint != null)
                {
                    // The row is re-highlighted only if it passes the active filter, so a
                    // highlight never points at a row the grid is no longer showing. The migrated
                    // filter accepts both migrated and cloud-error states, and the error filter the
                    // endpoint error state. The status text is compared in
                    // lower case, so "Ready" and "ready" both match.
                    if (
                        this.FilterAllIsActive
                        || (
                            this.FilterMigratingIsActive && (
                                foundEndpoint.EndpointMigrationState == EndpointMigrationState.Pending
                                || foundEndpoint.EndpointMigrationState == EndpointMigrationState.Migrating
                            )
                            || (
                                this.FilterMigratedIsActive
                                && (
                                    foundEndpoint.EndpointMigrationState == EndpointMigrationState.Migrated
                                    || foundEndpoint.EndpointMigrationState == EndpointMigrationState.MigratedWithErrors
                                    || foundEndpoint.EndpointMigrationState == EndpointMigrationState.CloudAvailableWithErrors
                                )
                            )
                            || (
                                this.FilterErrorIsActive
                                && (
                                    foundEndpoint.EndpointMigrationState == EndpointMigrationState.EndpointError
                                )
                            )
                            || (
                                this.FilterNotReadyIsActive
                                && (
                                    foundEndpoint.CombinedStatus.MigrationStatus.ToLower() == "not ready"
                                    || foundEndpoint.CombinedStatus.MigrationStatus.ToLower() == "fixable"
                                )
                            )
                            || this.FilterReadyIsActive
                            && (
                                foundEndpoint.CombinedStatus.MigrationStatus.ToLower() == "ready"
                                || foundEndpoint.CombinedStatus.MigrationStatus.ToLower() == "warning"
                            )
                        )
                    )
                    {
                        this.HighlightedEndpoint = foundEndpoint;
                        this.TargetDataGrid.SelectedItem = foundEndpoint;
                    }
                    else
                    {
                        // The endpoint still exists but is hidden by the filter, so the highlight
                        // and grid selection are cleared instead of left on a hidden row.
                        this.HighlightedEndpoint = null;
                        this.TargetDataGrid.SelectedItem = null;
                    }
                }
                else
                {
                    this.HighlightedEndpoint = null;
                    this.TargetDataGrid.SelectedItem = null;
                }
            }

            // Command states are updated only after the data and highlight have been replaced, so
            // they are based on the new rows.
            this.UpdateStatusForCommands();

            // Gather Package Deployment State data (Agent status).
            var deploymentStatusRecords = this.GetAgentStatusData();

            // Make sure to update the summary data from the control.
            this.RefreshAgentStatusSummaryData(deploymentStatusRecords);

            Mouse.OverrideCursor = null;

            this.InternalRefreshCommand.IsEnabled = true;

            // The database check runs after every refresh; if it fails, the application is shut
            // down and this method returns false.
            var isNotShowingReauthenticationDialog = !this.NoDatabaseConnectionStopApplication();

            // The title shows the sub-estate only when a non-default one is selected. An empty
            // name and the default name both give the plain title.
            if (string.IsNullOrEmpty(this.SelectedSubEstate) || (this.SelectedSubEstate == Resources.defaultSubEstateName))
            {
                this.ResourcesTitle = Resources.title;
            }
            else
            {
                this.ResourcesTitle = string.Format(Resources.titleWithSubEstateFormat, this.SelectedSubEstate);
            }

            Logger.Debug("Refresh of the GUI has completed.");

            return isNotShowingReauthenticationDialog;
        }

        /// <summary>
        /// This function executes the select exclude endpoints command.
        /// </summary>
        internal void SelectExcludeEndpointsImplementation()
        {
            this.excludeEndpointsDialog = new ExcludeEndpointsWindow
            {
                DataContext = this,
                Owner = this.MainWindow
            };

            this.ShowThisDialog(this.excludeEndpointsDialog);
        }

        /// <summary>
        /// This function executes the select reinclude endpoints command.
        /// </summary>
        internal void SelectReincludeEndpointsImplementation()
        {
            this.reincludeEndpointsDialog = new ReincludeEndpointsWindow
            {
                DataContext = this,
                Owner = this.MainWindow
            };

            this.ShowThisDialog(this.reincludeEndpointsDialog);
        }

        /// <summary>
        /// Query whether the local system based the endpoint agent can do remote sum, and whether cloud was contactable.
        /// </summary>
        internal void UpdateStatusFromEnvironment()
        {
            // Item1 of the result is the status text and Item2 the diagnostic code. OK clears the
            // warning, and any other code raises it with the returned text.
            Tuple<string, int> envTest = GetEnvironmentStatusText(this.environmentChecker.GetEnvironmentStatus(this.coordinator));

            this.UpdateWarning(envTest.Item2, envTest.Item2 != (int)DiagnosticCode.Ok, envTest.Item1);
        }

        /// <summary>
        /// Updates the info icon for the specified code with the specified text.
        /// </summary>
        /// <param name="code">The warning code</param>
        /// <param name="active">True if the warning is active</param>
        /// <param name="preferredWarningText">Override code value with a specified string instead of the resource.</param>
        internal void UpdateWarning(int code, bool active, string preferredWarningText = null)
        {
            // Caller text takes precedence over the resource text for the code.
            string warningText = preferredWarningText ?? WarningCodeToText(code);

            // if we or a cloud specific warning was active
            if (this.warningCode == code || this.warningCode >= (int)DiagnosticCode.HostEnvironmentProblem)
            {
                // if we did not want it active
                if (!active)
                {
                    // clear it
                    this.WarningCode = (int)DiagnosticCode.Ok;
                    this.WarningText = string.Empty;
                    // The field is already OK at this point, so the logged code is the cleared
                    // value, not the warning that was removed.
                    Logger.DebugFormat("User warning cleared: [{0}] {1}", this.warningCode, warningText);
                }
            }

            // Raising always replaces whatever warning is currently shown; only one warning is
            // displayed at a time.
            if (active)
            {
                this.WarningCode = code;
                this.WarningText = warningText;
                Logger.DebugFormat("User warning raised: [{0}] {1}", code, warningText);
            }
        }

        /// <summary>
        /// This method implements the user migrate endpoints command.
        /// </summary>
        internal void UserMigrateEndpointsCommandImplementation()
        {
            // Check to see whether current user has correct privileges to migrate.
            if (!this.coordinator.IsCurrentUserAllowedToMigrate())
            {
                // The warning is updated through the dispatcher so it runs on the UI thread even
                // when this command is started from another thread.
                Application.Current.Dispatcher.BeginInvoke(
                    new System.Action(() =>
                    {
                        this.UpdateWarning((int)DiagnosticCode.InsufficientPermissionsToMigrate, true);
                    }));

                var userUtil = new UserUtil();
                // Blank user names are logged as "Unknown" so the log entry never has an empty
                // name.
                var username = userUtil.GetCurrentUsername() != string.Empty ? userUtil.GetCurrentUsername() : "Unknown";

                Logger.Warn("User (" + username + ") initiated migration, but had no sufficient rights.");
                return;
            }

            // Remove Insufficient Permissions error if warning is showing since they have now got appropiate permissions.
            Application.Current.Dispatcher.BeginInvoke(
                    new System.Action(() =>
                    {
                        this.UpdateWarning((int)DiagnosticCode.InsufficientPermissionsToMigrate, false);
                    }));

            if (this.NoDatabaseConnectionStopApplication())
            {
                return;
            }

            // Migration is refused if no computer is marked; only a log entry is written and no
            // dialog is shown.
            if (!this.AnyMarkedMachines)
            {
                Logger.Error("An attempt to migrate was initiated, with 0 computers selected for migration.");
                return;
            }

            // With no cloud session, sign-in is forced first, and the session state is checked
            // again afterwards. Migration continues only if that sign-in worked; cancelling the
            // dialog simply ends the command.
            if (this.coordinator.CloudSessionState != SessionState.Authenticated)
            {
                this.Disconnected = true;
                this.LaunchAuthenticationDialogCommandImplementation();
                if (this.coordinator.CloudSessionState != SessionState.Authenticated)
                {
                    return;
                }
            }

            this.migrateEndpointsDialog = new MigrateEndpointsWindow
            {
                DataContext = this,
                Owner = this.MainWindow
            };

            (int patchComputersCount, int firewallComputersCount, int patchAndFirewallComputersCount) = CountPatchAndFirewallComputers(this.Endpoints);

            // The counts are taken before the dialog is shown so that its bound text and
            // visibility use the current selection.
            this.PatchMachinesMigratingCount = patchComputersCount;
            this.FirewallMachinesMigratingCount = firewallComputersCount;
            this.FirewallAndPatchMachinesMigratingCount = patchAndFirewallComputersCount;

            // The filter is switched to selected endpoints, so the grid behind the dialog shows
            // exactly the computers about to be migrated.
            this.FilterChangedCommand.Execute(EndpointStateFilter.Selected);

            this.ShowThisDialog(this.migrateEndpointsDialog);
        }

        /// <summary>
        /// Refreshes the selection text with the endpoints in the filter against the total of the current filter.
        /// </summary>
        private void RefreshSelectionText()
        {
            // The current filter count is the default for filters that have no case below, so the
            // text then shows equal numbers on both sides.
            int filterTotalCount = EndpointsInFilterCount;

            switch (this.currentFilter)
            {
                case EndpointStateFilter.All:
                    filterTotalCount = this.EndpointsCountAll;
                    break;

                case EndpointStateFilter.Error:
                    filterTotalCount = this.EndpointsCountError;
                    break;

                case EndpointStateFilter.Migrated:
                    filterTotalCount = this.EndpointsCountInCentral;
                    break;

                case EndpointStateFilter.Migrating:
                    filterTotalCount = this.EndpointsCountMigrating;
                    break;

                case EndpointStateFilter.NotReady:
                    filterTotalCount = this.EndpointsCountNotReady;
                    break;

                case EndpointStateFilter.Ready:
                    filterTotalCount = this.EndpointsCountReady;
                    break;

                case EndpointStateFilter.Selected:
                    filterTotalCount = this.EndpointsCountSelected;
                    break;
            }

            // The text is built as the label, then the in-filter count, a slash, and the total for
            // the filter. For example, 12 of 40 ready endpoints gives the label followed by
            // "12/40".
            this.SelectionText = string.Format("{0}{1}/{2}", Resources.selectedEndpoints, this.EndpointsInFilterCount, filterTotalCount);
        }
    }
}
