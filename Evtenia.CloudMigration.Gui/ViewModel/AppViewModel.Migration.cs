namespace Evtenia.CloudMigration.Gui.ViewModel
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using log4net;

    using Evtenia.CloudMigration.Cloud;
    using Evtenia.CloudMigration.Common;
    using Evtenia.CloudMigration.Coordinator;
    using Evtenia.CloudMigration.Gui.CustomAttributes;
    using Evtenia.CloudMigration.Gui.Properties;
    using Evtenia.CloudMigration.Gui.View;
    using Evtenia.CloudMigration.Gui.View.Windows;
    using Evtenia.CloudMigration.Gui.ViewModel.Interfaces;
    using Evtenia.CloudMigration.Reporting;
    using Evtenia.CloudMigration.Rules;
    #endregion

    /// <summary>
    /// The main application view model: contains all of the UI state as well as handlers for the application's commands.
    /// </summary>
    public partial class AppViewModel : AppViewModelBase, IAboutDialog, IAuthentication,  IFirstTime, ISecondTime, IToken, IRemoteSumWindow, ISelectSubEstateDialog, IColumnFiltering, ICustomization, IEndpointsDataGrid, IExcludeEndpointsDialog, IFilteringControl, IHyperlinkDialog, IMainWindow, IMenu, IMigrateEndpointsDialog, IRebootOptions, IReincludeEndpointsDialog, IWaitingDialog, IWarningWindow
    {
        /// <summary>
        /// The logger for logging purposes
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Part of the update button logic, this property contains the number of currently migrating computers marked for migration that have a Patch installed.
        /// </summary>
        internal int PatchMachinesMigratingCount
        {
            get
            {
                return this.patchMachinesMigratingCount;
            }

            set
            {
                this.patchMachinesMigratingCount = value;

                // Visibility and text are set before the change notification, so a binding that
                // reacts to the count already sees the matching banner state.
                this.MigrationPatchVisibility = (value > 0) ? Visibility.Visible : Visibility.Collapsed;
                // Exactly one computer uses the singular resource; any other value, including
                // zero, gets the count prefixed to the plural text, e.g. 3 gives "3 " plus the
                // plural message.
                this.MigrationPatchMigratingText = value == 1 ? Resources.migrateComputerWithPatch : $"{value} {Resources.migrateComputersWithPatch}";
                this.OnPropertyChanged(nameof(this.PatchMachinesMigratingCount));
            }
        }

        /// <summary>
        /// Part of the update button logic, this property contains the number of currently migrating computers marked for migration that have a Firewall installed.
        /// </summary>
        internal int FirewallMachinesMigratingCount
        {
            get
            {
                return this.firewallMachinesMigratingCount;
            }

            set
            {
                this.firewallMachinesMigratingCount = value;

                this.MigrationFirewallVisibility = (value > 0) ? Visibility.Visible : Visibility.Collapsed;
                this.MigrationFirewallMigratingText = value == 1 ? Resources.migrateComputerWithFirewall : $"{value} {Resources.migrateComputersWithFirewall}";
                this.OnPropertyChanged(nameof(this.FirewallMachinesMigratingCount));
            }
        }

        /// <summary>
        /// Part of the update button logic, this property contains the number of currently migrating computers marked for migration that contain both Patch and Firewall installed.
        /// </summary>
        internal int FirewallAndPatchMachinesMigratingCount
        {
            get
            {
                return this.firewallAndPatchMachinesMigratingCount;
            }

            set
            {
                this.firewallAndPatchMachinesMigratingCount = value;

                this.MigrationFirewallAndPatchVisibility = (value > 0) ? Visibility.Visible : Visibility.Collapsed;
                this.MigrationFirewallAndPatchMigratingText = value == 1 ? Resources.migrateComputerWithFirewallAndPatch : $"{value} {Resources.migrateComputersWithFirewallAndPatch}";
                this.OnPropertyChanged(nameof(this.FirewallAndPatchMachinesMigratingCount));
            }
        }

        /// <summary>
        /// Analyses the given list of computers and returns the counts of computers marked for migration with just Patch, just Firewall, and both Patch and Firewall installed.
        /// </summary>
        /// <param name="computers">List of computers.</param>
        /// <returns>Tuple of counts, in the order given in this method's summary.</returns>
        internal static Tuple<int, int, int> CountPatchAndFirewallComputers(IEnumerable<ObservableEndpoint> computers)
        {
            // The three counts are disjoint: a computer with both features is counted only in the
            // third, so patch-only plus firewall-only plus both equals all marked computers with
            // at least one feature.
            var patchButNotFirewallCount = computers.Count(e => e.MarkedForMigration && e.InstalledFeatures.Contains(EndpointFeature.Patch) && !e.InstalledFeatures.Contains(EndpointFeature.Firewall));
            var firewallButNotPatchCount = computers.Count(e => e.MarkedForMigration && e.InstalledFeatures.Contains(EndpointFeature.Firewall) && !e.InstalledFeatures.Contains(EndpointFeature.Patch));
            var patchAndFirewallCount = computers.Count(e => e.MarkedForMigration && e.InstalledFeatures.Contains(EndpointFeature.Firewall) && e.InstalledFeatures.Contains(EndpointFeature.Patch));

            return new Tuple<int, int, int>(patchButNotFirewallCount, firewallButNotPatchCount, patchAndFirewallCount);
        }

        /// <summary>
        /// A function that handles the notification of the package repair operation start.
        /// </summary>
        internal void RepairPackagesCommandImplementation()
        {
            // Repair is refused while any highlighted computer is marked for migration; the user
            // is told and nothing else happens.
            if (this.MarkedForMigrationHighlightedEndpointIds.Count > 0)
            {
                MessageBox.Show(Application.Current.MainWindow, Resources.messageBoxRepairPackages, Resources.titleRepairPackages, MessageBoxButton.OK);
                return;
            }

            this.MigrateEndpointsRepairPackages(true);
        }

        /// <summary>
        /// A function that handles the notification of the migrate endpoints dialog.
        /// </summary>
        internal void ConfirmMigrateEndpointsCommandImplementation()
        {
            this.MigrateEndpointsRepairPackages(false);
        }

        /// <summary>
        /// A function that receives the repairPackage and start the logic to migrate endpoints or repair migration packages. 
        /// </summary>
        /// <param name="repairPackagesMode">bool value that says whether it is repair mode . </param>
        internal void MigrateEndpointsRepairPackages(bool repairPackagesMode)
        {
            RunCloudInstallerBuilder hmpalertInstaller = new RunCloudInstallerBuilder(new SystemEnvironment());
            // The user can still proceed after the warning about custom installer parameters; only
            // an explicit No stops the operation before any state changes.
            if (hmpalertInstaller.DangerousParametersDetected)
            {
                MessageBoxResult dialogResult = MessageBox.Show(string.Format(Resources.DangerousCustomParametersDetected, hmpalertInstaller.Parameters), Resources.title, MessageBoxButton.YesNo);
                if (dialogResult == MessageBoxResult.No)
                {
                    return;
                }
            }

            Mouse.OverrideCursor = Cursors.Wait;

            if (repairPackagesMode)
            {
                Logger.Debug("Running in repair packages mode.");
            }
            else
            {
                Logger.Debug("Running in normal migration mode.");
            }

            this.userMigrateEndpointsCommand.IsEnabled = false;

            this.migrateEndpointsDialog.Close();

            BusinessLogicInvocationHelper.PerformOperationAndAbortIfUnexpectedException(() =>
            {
                // The waiting dialog runs on its own STA thread because WPF windows need an STA
                // thread with their own dispatcher, and the calling thread is blocked by
                // StartMigration.
                Thread thread = new Thread(() => this.LaunchWaitingDialog(null));
                thread.SetApartmentState(ApartmentState.STA);

                Logger.Debug("Passing computer migration list to the migration coordinator...");
                thread.Start();
                StartMigrationResult result;
                try
                {
                    result = this.coordinator.StartMigration(hmpalertInstaller);
                }
                finally
                {
                    // Aborting in finally closes the waiting dialog even when StartMigration
                    // throws, so it never stays open after a failure.
                    thread.Abort();
                }

                // TryGetValue leaves the default enum value when Windows has no entry, so the
                // checks below see the default state rather than throwing.
                result.BootstrapperStates.TryGetValue(Platform.Windows, out BootstrapperState bootstrapperState);
                result.MigrationPackageStates.TryGetValue(Platform.Windows, out MigrationPackageState migrationPackageState);

                var endpointOrEndpoints = result.EndpointsNotMigrating.Count() == 1 ? "computer" : "computers";

                Logger.DebugFormat("Migration coordinator returned {0} {1} not migrating.", result.EndpointsNotMigrating.Count(), endpointOrEndpoints);
                Logger.DebugFormat("Migration coordinator returned bootstrapper state: {0}.", bootstrapperState);
                Logger.DebugFormat("Migration coordinator returned migration package state: {0}.", migrationPackageState);

                // Return the cursor to its default state.
                Mouse.OverrideCursor = null;

                Logger.Debug("Performing deselect for all computers in filter.");

                // The failure states are checked in this order and each returns early, so only the
                // first matching failure is reported and the not-migrating warning and status
                // refresh are skipped.
                if (bootstrapperState == BootstrapperState.NotDownloaded)
                {
                    Logger.Debug("Notifying user of an aborted migration, due to the bootstrapper not being downloaded...");
                    // In repair mode the text omits the "migration canceled" prefix, since no
                    // migration was started.
                    string warning = repairPackagesMode ? Resources.migrationAbortedNoBootstrapper : Resources.migrationCanceled + " " + Resources.migrationAbortedNoBootstrapper;
                    this.LaunchHyperlinkDialog(warning, string.Empty, string.Empty, this.MainWindow, string.Empty);
                    return;
                }
                else if (bootstrapperState == BootstrapperState.NotSigned)
                {
                    string warning = repairPackagesMode ? Resources.migrationAbortedBoostrapperNotSigned : Resources.migrationCanceled + " " + Resources.migrationAbortedBoostrapperNotSigned;

                    Logger.Debug("Notifying user of an aborted migration, due to the bootstrapper not being signed.");
                    this.LaunchHyperlinkDialog(warning, string.Empty, string.Empty, this.MainWindow, string.Empty);
                    return;
                }
                else if (migrationPackageState == MigrationPackageState.Invalid)
                {
                    string warning = repairPackagesMode ? Resources.migrationAbortedNoPackage : Resources.migrationCanceled + " " + Resources.migrationAbortedNoPackage + " \n" + Resources.migrationabortedPleaseRefresh;

                    Logger.Debug("Warning user that migration package was not successfully created...");
                    this.LaunchHyperlinkDialog(warning, string.Empty, string.Empty, this.MainWindow, string.Empty);
                    return;
                }
                else if (migrationPackageState == MigrationPackageState.CidDeploymentFailed)
                {
                    Logger.Debug("Warning user that migration package was not deployed to all CIDs...");
                    this.LaunchHyperlinkDialog(Resources.migrationAbortedCidDeploymentFailed, string.Empty, string.Empty, this.MainWindow, string.Empty);
                    return;
                }
                else if (bootstrapperState == BootstrapperState.UnknownVersionDownloaded)
                {
                    Logger.Debug("Warning user that the latest version of the boostrapper failed to download...");
                    this.LaunchHyperlinkDialog(Resources.migrationWarningBootstrapperNotLatest, string.Empty, string.Empty, this.MainWindow, string.Empty);
                }

                // Repair mode skips the not-migrating warning because it does not start migrations
                // for the marked computers.
                if (!repairPackagesMode)
                {
                    Tuple<bool, string> warning = this.DisplayWarningToUser(this.MarkedForMigrationInViewEndpointIds, result.EndpointsNotMigrating);

                    if (warning.Item1)
                    {
                        Logger.Debug("Warning user that at least one computer was not migrated because of a change in state...");
                        this.LaunchHyperlinkDialog(warning.Item2, string.Empty, string.Empty, this.MainWindow, string.Empty);
                    }
                }

                // The status grid source is replaced before the summary is rebuilt from it, so the
                // summary reflects the new data.
                this.AgentStatusDataGridItemSource = this.GetAgentStatusData();

                // Fill agent status summary grid
                this.RefreshAgentStatusSummaryData(this.AgentStatusDataGridItemSource);
            });
        }

        /// <summary>
        /// A function that handles the notification of the cancel migrate endpoints dialog.
        /// </summary>
        internal void CancelMigrateEndpointsCommandImplementation()
        {
            this.migrateEndpointsDialog.Close();
        }

        /// <summary>
        /// A method that determines if the user was warned about any migrations that could not be initiated.
        /// </summary>
        /// <param name="assumedMigratableEndpoints">The list of computers being migrated, previously not knowing about their state.</param>
        /// <param name="endpointsNotMigrating">The list of computers that are not migrating.</param>
        /// <returns>The tuple which says whether the user has been warned, and what warning message has been displayed.</returns>
        internal virtual Tuple<bool, string> DisplayWarningToUser(IList<int> assumedMigratableEndpoints, IEnumerable<int> endpointsNotMigrating)
        {
            // An empty or null list means nothing can be compared; no warning is shown and an
            // error is only logged.
            if (assumedMigratableEndpoints == null || !assumedMigratableEndpoints.Any())
            {
                Logger.ErrorFormat("Migratable computers list was cleared unexpectedly.");
                return Tuple.Create(false, string.Empty);
            }

            // Only computers that were expected to migrate and are reported as not migrating
            // count, e.g. expected {1,2,3} and not migrating {2,5} gives 1.
            int differenceCount = assumedMigratableEndpoints.Intersect(endpointsNotMigrating).Count();

            if (differenceCount == 0)
            {
                Logger.DebugFormat("Migration was initiated successfully for all selected computers.");
                return Tuple.Create(false, string.Empty);
            }

            // One computer uses the fixed singular message; more use the formatted message with
            // the count.
            string warning = differenceCount == 1 ? Resources.messageEndpointNotMigrating : string.Format(Resources.messageEndpointsNotMigrating, differenceCount);

            var endpointOrEndpoints = assumedMigratableEndpoints.Count == 1 ? "computer" : "computers";
            Logger.WarnFormat("Out of {0} previously migratable {1}, {2} changed state and could not be migrated.", assumedMigratableEndpoints.Count, endpointOrEndpoints, differenceCount);

            return Tuple.Create(true, warning);
        }

        /// <summary>
        /// Gets or sets a value indicating whether an attempt is made to migrate groups, as well as computers.
        /// </summary>
        public bool AttemptMigrateGroups
        {
            get
            {
                return this.attemptMigrateGroups;
            }

            set
            {
                this.attemptMigrateGroups = value;
                this.OnPropertyChanged(nameof(this.AttemptMigrateGroups));
            }
        }

        /// <summary>
        /// Cancels the options dialog box.
        /// </summary>
        public ICommand OptionsCancelCommand
        {
            get
            {
                return this.optionsCancelCommand;
            }
        }

        /// <summary>
        /// A command to handle the confirm of a reboot options dialog.
        /// </summary>
        public ICommand RebootOptionsOkCommand
        {
            get
            {
                return this.rebootOptionsOkCommand;
            }
        }

        // user commands
        internal void RebootOptionsOkCommandImplementation()
        {
            // The group option reaches the coordinator only on OK; cancel closes the dialog
            // without copying it.
            this.coordinator.AppendGroupPaths = this.AttemptMigrateGroups;

            this.OptionsCancelCommandImplementation();
        }

        /// <summary>
        /// Logic for the user to click 'cancel' in the reboot options dialog.
        /// </summary>
        internal void OptionsCancelCommandImplementation()
        {
            this.rebootOptionsDialog.Close();
        }

        /// <summary>
        /// Gets a text for the reinclude endpoints window.
        /// </summary>
        public string ResourcesMessageReincludeEndpoints
        {
            get
            {
                int computersCount = this.CanBeReincludedEndpointsHighlightedCount;
                // Zero is treated like one and gets the singular message.
                if (computersCount <= 1)
                {
                    return Resources.messageReincludeEndpointsOne;
                }

                return string.Format(Resources.messageReincludeEndpoints, computersCount);
            }
        }

        /// <summary>
        /// Gets a text for the title of the reinclude endpoints window.
        /// </summary>
        public string ResourcesTitleReincludeEndpoints
        {
            get
            {
                return Resources.titleReincludeEndpoints;
            }
        }

        /// <summary>
        /// Gets a command to handle the confirm of a reinclude endpoints dialog.
        /// </summary>
        public ICommand ReincludeEndpointsCommand
        {
            get
            {
                return this.reincludeEndpointsCommand;
            }
        }

        /// <summary>
        /// Gets a command to handle the cancel of a reinclude endpoints dialog.
        /// </summary>
        public ICommand CancelReincludeEndpointsCommand
        {
            get
            {
                return this.cancelReincludeEndpointsCommand;
            }
        }

        /// <summary>
        /// Logic for the user to click 'yes' on the reinclude endpoints window.
        /// </summary>
        internal void ReincludeEndpointsCommandImplementation()
        {
            // The highlighted IDs are read once, so the logged count and the reincluded set are
            // the same list.
            var computerIdsToReinclude = this.CanBeReincludedEndpointsHighlightedIds;

            Logger.InfoFormat(
                "Removing {0} {1} from the exclusion list.",
                computerIdsToReinclude.Count,
                computerIdsToReinclude.Count == 1 ? "computer" : "computers");

            // Reinclude.
            this.coordinator.ReincludeEndpoints(computerIdsToReinclude);

            // Clear any checkboxes in the table.
            if (this.TargetDataGrid != null)
            {
                // The guard allows reinclusion before the data grid has been attached.
                this.TargetDataGrid.SelectedItems.Clear();
            }

            // Close dialog.
            this.reincludeEndpointsDialog.Hide();
        }

        /// <summary>
        /// Logic for the user to click 'no' on the reinclude endpoints window.
        /// </summary>
        internal void CancelReincludeEndpointsCommandImplementation()
        {
            this.reincludeEndpointsDialog.Hide();
        }

        /// <summary>
        /// Gets the waiting dialog text.
        /// </summary>
        public string WaitingDialogText
        {
            get
            {
                return Resources.waitingForMigrationPrepText;
            }
        }

        /// <summary>
        /// Gets or sets the warning message dialog's text.
        /// </summary>
        public string WarningWindowText
        {
            get;
            set;
        }

        /// <summary>
        /// A command to handle the confirm of a warning message dialog.
        /// </summary>
        public ICommand WarningWindowOkCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// A command to handle the cancelation of a warning message dialog.
        /// </summary>
        public ICommand WarningWindowCancelCommand
        {
            get;
            private set;
        }

        public string WarningDialogTitle
        {
            get
            {
                return Resources.warningText;
            }
        }

        /// <summary>
        /// Gets a bool stating whether the warning window was ignored or not.
        /// </summary>
        public bool WarningWindowIgnored { get; private set; }

        /// <summary>
        /// Confirms the warning window, marking the warning as ignored.
        /// </summary>
        private void WarningWindowOkCommandImplementation()
        {
            // The flag is set before closing so code that waits on the window sees the user's
            // choice once it returns.
            this.WarningWindowIgnored = true;

            this.warningWindow.Close();
        }

        /// <summary>
        /// Cancels the warning window, marking the warning as not ignored.
        /// </summary>
        private void WarningWindowCancelCommandImplementation()
        {
            this.WarningWindowIgnored = false;

            this.warningWindow.Close();
        }
    }
}
