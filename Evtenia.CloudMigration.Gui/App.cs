/*
 * Starts the WPF application, keeps it to one running copy, builds the migration coordinator and
 * main window, and tears them down on exit. App_OnStartup first looks for duplicate processes and
 * then calls Initialize. Initialize takes a named mutex, runs environment checks, creates or
 * reuses the coordinator, wires a background-failure handler and builds the view model and
 * MainWindow. Startup then runs the authentication dialog and, in start-up mode, shows the window
 * and refreshes data. All failure paths share the ShuttingDown entry in Application.Properties, so
 * only the first one shows a message and calls Shutdown; App_OnExit then persists state and
 * cancels the coordinator's token source.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using log4net;
using log4net.Config;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Coordinator;
using Evtenia.CloudMigration.Gui.Properties;
using Evtenia.CloudMigration.Gui.ViewModel;
using Evtenia.CloudMigration.Rules;
using Action = System.Action;
using AppViewModel = Evtenia.CloudMigration.Gui.ViewModel.AppViewModel;
using CloudReadinessCriteria = Evtenia.CloudMigration.Rules.CloudReadinessCriteria;
using CmtAssembly = Evtenia.CloudMigration.Common.CmtAssembly;
using ExitEventArgs = System.Windows.ExitEventArgs;
using MessageBox = System.Windows.MessageBox;
using Mouse = System.Windows.Input.Mouse;
using ResourceLoader = Evtenia.CloudMigration.Common.ResourceLoader;
using StartupEventArgs = System.Windows.StartupEventArgs;
using StringResource = Evtenia.CloudMigration.Common.StringResource;
using Thread = System.Threading.Thread;

// log4net reads its configuration from the log4net section of the application configuration
// file (cmtgui.exe.config) when the first logger is requested.
[assembly: XmlConfigurator(Watch = true)]

namespace Evtenia.CloudMigration.Gui
{
    /// <summary>
    /// Provides the 'Application' class of our application's MVVM implementation.
    /// </summary>
    /// <remarks>
    /// <para>This file is our 'codebehind' file for the standard 'container' Application class.
    /// The standard boilerplate Application class is actually located in the 'obj/Debug'
    /// folder and is automatically generated.  Since we don't want to edit that specific
    /// boilerplate class, we build ours on top of it.</para>
    /// <para>We're following a deliberate MVVM design pattern.  So, our Application class
    /// handles starting up our View, while letting our ViewModel do the main grunt work.
    /// We set a public reference to the View's 'DataContext' as our ViewModel when we
    /// instantiate our View.  Thereafter all binding happens in both directions between
    /// our 'stateless' View (the Xaml code) and our ViewModel.</para>
    /// </remarks>
    public partial class App : System.Windows.Application, IDisposable
    {
        /// <summary>
        /// Indicates if Dispose has been called
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Named after the declaring type, App, so every entry from this class shares one logger.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created and acquired in Initialize, then released and disposed in Dispose(bool), so it
        /// is held for the application's lifetime.
        /// </summary>
        private Mutex singleConcurrentApplicationExecutionMutex;

        /// <summary>
        /// Constant for recording the custom application shut down reason
        /// </summary>
        internal const string ShuttingDown = "ShuttingDown";

        /// <summary>
        /// When true, Initialize skips the check that refuses to start if any other process has the
        /// same name.
        /// </summary>
        internal bool TestMode { get; set; }
        internal WindowDetailsPersistence WindowDetailsPersistence { get; set; }
        internal MainWindow View { get; private set; }
        internal AppViewModel ViewModel { get; private set; }

        /// <summary>
        /// Environment, EnvironmentChecker and MigrationCoordinator are created in Initialize only
        /// when still null, so a value assigned beforehand is used as given.
        /// </summary>
        internal ISystemEnvironment Environment { get; set; }

        internal IMigrationCoordinator MigrationCoordinator { get; set; }
        internal IEnvironmentChecker EnvironmentChecker { get; set; }
        internal IConfigurationOptions ConfigurationOptions { get; private set; }

        /// <summary>
        /// This is a helper function to check if the application is null or already to shutting down.  Since the application
        /// can end up in a state where multiple exceptions and problems are occuring at the same time, this helps.
        /// </summary>
        public static bool IsNullOrShuttingDown()
        {
            // The failure paths call this before they set the flag and show a message, so a second
            // failure arriving during shutdown returns early instead of showing another box or
            // calling Shutdown again.
            if (Current == null)
            {
                Logger.Debug("Application.Current is null.");
                return true;
            }

            if (Current.Properties == null)
            {
                Logger.Debug("Application.Current.Properties is null.");
                return true;
            }

            // The cast needs the entry to hold a bool; App_OnStartup stores false under this key
            // before anything else reads it.
            if ((bool)Current.Properties[ShuttingDown])
            {
                Logger.Debug("The application is already shutting down.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Implement IDisposable
        /// </summary>
        public void Dispose()
        {
            // Finalization is suppressed because Dispose(true) has already released the
            // coordinator and the mutex.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns true only when the current user runs three or more processes of this name. It
        /// then restores and brings forward the second-started one, so App_OnStartup can shut down
        /// without a warning box.
        /// </summary>
        internal static bool PreventMultipleWarningFromBeingDisplayed(string processName)
        {
            // Processes are filtered to the current user before they are ordered by start time,
            // since another user's start time can't be read; index 1 is this user's second-started
            // copy.
            List<Process> processes = Process.GetProcessesByName(processName)
                .Where(NativeMethods.IsProcessRunningOnCurrentUser)
                .OrderBy(p => p.StartTime).ToList();
            // Example: one or two copies give a count of 1 or 2 and return false. Startup
            // continues, and a second copy is refused later by the mutex check in Initialize with
            // a message. With three copies, the one at index 1 is brought forward instead.
            if (processes.Count <= 2)
            {
                return false;
            }

            Process secondStartedProcess = processes[1];
            // Both native calls act on the main window handle of the second-started copy, not on
            // this process.
            NativeMethods.NativeShowWindow(secondStartedProcess.MainWindowHandle, 9);
            NativeMethods.NativeSetForegroundWindow(secondStartedProcess.MainWindowHandle);
            return true;
        }

        /// <summary>
        /// This event is fired after the Application starts running (when the Run method is called)
        /// but before the start up Uri (if any) is navigated to and the main window is shown.
        /// </summary>
        internal void App_OnStartup(object sender, StartupEventArgs e)
        {
            Logger.Debug("Application initializing...");
            ConfigurationManager.GetSection("Dummy");

            // Must come before any IsNullOrShuttingDown call, because that method casts this entry
            // to bool.
            Current.Properties[ShuttingDown] = false;

            // Resource lookups in Properties.Resources use CurrentUICulture, so the messages
            // follow the user's culture setting.
            Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CurrentCulture;

            if (PreventMultipleWarningFromBeingDisplayed(Process.GetCurrentProcess().ProcessName))
            {
                Logger.Error("Multiple running instances detected");
                // Even on this path the flag is checked first, because another failure may already
                // have begun shutting down.
                if (IsNullOrShuttingDown())
                {
                    return;
                }

                Current.Properties[ShuttingDown] = true;
                Logger.Info("Shutting down...");
                Shutdown(ExitStatus.AnotherInstanceRunning);
                return;
            }

            bool success;
            // Initialize returns null with success set to true, or returns a notice with success
            // left false. A null notice on failure skips the message box, but the application
            // still shuts down with CannotLaunch.
            string exitNotice = Initialize(out success);

            if (!success)
            {
                Logger.Error("Initialize failed. Reason: " + exitNotice);

                if (IsNullOrShuttingDown())
                {
                    return;
                }
                Current.Properties[ShuttingDown] = true;

                Logger.Debug("Displaying error message...");

                if (exitNotice != null)
                {
                    MessageBoxResult result = MainWindow == null
                        ? MessageBox.Show(exitNotice, Evtenia.CloudMigration.Gui.Properties.Resources.title, MessageBoxButton.YesNo, MessageBoxImage.Hand)
                        : MessageBox.Show(MainWindow, exitNotice, Evtenia.CloudMigration.Gui.Properties.Resources.title, MessageBoxButton.YesNo, MessageBoxImage.Hand);
                    // The Yes button opens the startup-failure resource from Properties.Resources
                    // through Browser.Launch; No just continues to shutdown.
                    if (result == MessageBoxResult.Yes)
                    {
                        Browser.Launch(Evtenia.CloudMigration.Gui.Properties.Resources.kbaLinkStartupFailure);
                    }
                }

                Logger.Info("Shutting down...");
                Shutdown(ExitStatus.CannotLaunch);
                return;
            }

            string unexpectedErrorMessage = string.Empty;

            try
            {
                // Credential check prior to startup
                ViewModel.Disconnected = false;
                // ViewModel is set only by a successful Initialize, so it is non-null here. Any
                // exception from the dialog is turned into a shutdown with
                // ExitStatus.UnexpectedError below.
                ViewModel.LaunchAuthenticationDialogCommandImplementation();
            }
            catch (Exception exception)
            {
                unexpectedErrorMessage = exception.Message;
                Logger.Debug(string.Format("Exception thrown by the authentication dialog: {0}", exception));
            }

            if (!string.IsNullOrEmpty(unexpectedErrorMessage))
            {
                Logger.Error("Authentication dialog error: " + unexpectedErrorMessage);

                if (IsNullOrShuttingDown())
                {
                    return;
                }
                Current.Properties[ShuttingDown] = true;

                Logger.Debug("Displaying error message...");

                if (MainWindow == null)
                {
                    MessageBox.Show(Evtenia.CloudMigration.Gui.Properties.Resources.appShutdownUnexpectedError + " " + unexpectedErrorMessage, Evtenia.CloudMigration.Gui.Properties.Resources.title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show(MainWindow, Evtenia.CloudMigration.Gui.Properties.Resources.appShutdownUnexpectedError + " " + unexpectedErrorMessage, Evtenia.CloudMigration.Gui.Properties.Resources.title, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                Logger.Info("Shutting down...");
                Shutdown(ExitStatus.UnexpectedError);

                return;
            }

            ViewModel.ShowCentralDialogInTaskbar = true;

            // Outside start-up mode, startup ends here: the View is not shown, Refresh is not run
            // and StartUpFinished is not called.
            if (!ViewModel.IsStartUpMode)
            {
                return;
            }

            // The window is assigned to both the view model and Application.MainWindow before
            // Show. Later message boxes, including the one in the background-failure handler, then
            // get it as their owner.
            ViewModel.MainWindow = View;
            MainWindow = View;
            View.Show();

            // A false result from the initial refresh is fatal. It gets the same YesNo notice and
            // CannotLaunch exit code as an Initialize failure, but with the unexpected-error text.
            if (!ViewModel.RefreshCommandImplementation(true))
            {
                Logger.Error("Refresh command failed. The application needs to shut down.");
                
                if (IsNullOrShuttingDown())
                {
                    return;
                }

                Logger.Error("Displaying error message...");

                Current.Properties[ShuttingDown] = true;

                MessageBoxResult result = MainWindow == null
                    ? MessageBox.Show(
                        Evtenia.CloudMigration.Gui.Properties.Resources.unexpectedErrorExitNotice,
                        Evtenia.CloudMigration.Gui.Properties.Resources.title,
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Hand)
                    : MessageBox.Show(
                        MainWindow,
                        Evtenia.CloudMigration.Gui.Properties.Resources.unexpectedErrorExitNotice,
                        Evtenia.CloudMigration.Gui.Properties.Resources.title,
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Hand);
                if (result == MessageBoxResult.Yes)
                {
                    Browser.Launch(Evtenia.CloudMigration.Gui.Properties.Resources.kbaLinkStartupFailure);
                }

                Logger.Info("Shutting down...");

                Shutdown(ExitStatus.CannotLaunch);
                return;
            }

            // The remote-sum dialog is offered only after a successful refresh, and
            // StartUpFinished runs whether or not it was shown.
            if (ViewModel.ShouldAlertAboutRemoteSumsNeedingAction())
            {
                ViewModel.ShowRemoteSumDialog();
            }

            ViewModel.StartUpFinished();
        }

        /// <summary>
        /// This event is stored in the XAML markup, and is fired after the app is ended, either by explicitly
        /// calling the Shutdown method or by shutdown mode setting to OnLastWindowClose or OnMainWindowClose).
        /// </summary>
        internal void App_OnExit(object sender, ExitEventArgs e)
        {
            // Each persistence step has its own try/catch, so a failure in one still lets the next
            // run and lets the exit finish.
            Logger.Info("On exit has been called...");

            if (WindowDetailsPersistence != null)
            {
                try
                {
                    WindowDetailsPersistence.PersistWindowSettings();
                }
                catch (Exception exception)
                {
                    Logger.Error("Failed to persist windows details.", exception);
                }
            }

            if (MigrationCoordinator != null)
            {
                try
                {
                    MigrationCoordinator.ReportManager.PersistReportData();
                }
                catch (Exception exception)
                {
                    Logger.Error("Failed to persist report manager data.", exception);
                }

                // The ExecutionEnd feedback is sent only for a normal exit code; every shutdown
                // path in this class passes a non-Ok status and so skips it.
                if (e.ApplicationExitCode == ExitStatus.Ok)
                {
                    // Report
                    try
                    {
                        MigrationCoordinator.SendFeedbackReport(Reporting.FeedbackEvent.ExecutionEnd, "", "");
                    }
                    catch (Exception exception)
                    {
                        Logger.Error("Failed to send feedback report", exception);
                    }
                }

                // The token source is cancelled only after the two-second pause and after
                // persistence and feedback have run, so those calls happen while it is still
                // uncancelled.
                Thread.Sleep(2000);
                MigrationCoordinator.TokenSource.Cancel();
            }

            Logger.Debug("Application is exiting...");
        }

        /// <summary>
        /// Do the initialization tasks, and then create the ViewModel and the View
        /// that uses it as its data context.
        /// </summary>
        internal string Initialize(out bool success)
        {
            // success stays false on every early return; only the end of the method sets it to
            // true, together with a null result.
            success = false;
            // The name has no Global prefix, so the mutex only excludes other copies in the same
            // session; copies in other sessions are caught by the process-name check below.
            this.singleConcurrentApplicationExecutionMutex = new Mutex(false, @"MTC_23548766-0B77-4C4E-9F49-3998BB8E3E4F");

            // A zero timeout makes the wait return at once: false means another copy in this
            // session already owns the mutex.
            if (!this.singleConcurrentApplicationExecutionMutex.WaitOne(0, false))
            {
                this.singleConcurrentApplicationExecutionMutex.Close();
                Logger.Warn("An instance of this application has already been launched. Terminating...");
                return string.Format(Evtenia.CloudMigration.Gui.Properties.Resources.cannotLaunchNotice, Evtenia.CloudMigration.Gui.Properties.Resources.alreadyInstanceExitNotice);
            }

            string processName = Process.GetCurrentProcess().ProcessName;
            // Counts processes of every user, so a copy under another account blocks startup even
            // though it holds a different session's mutex.
            if (Process.GetProcessesByName(processName).ToList().Count > 1 && !TestMode)
            {
                Logger.Warn("An instance of this application has already been launched by another user: " + processName + ". Terminating...");
                return string.Format(Evtenia.CloudMigration.Gui.Properties.Resources.cannotLaunchNotice, Evtenia.CloudMigration.Gui.Properties.Resources.alreadyInstanceOnDifferentUserRunning);
            }

            // Reuses an injected environment or checker and creates defaults only when none was
            // set.
            Environment = Environment ?? new SystemEnvironment();
            EnvironmentChecker = EnvironmentChecker ?? new EnvironmentChecker(Environment);

            // A non-null message from the preliminary check is returned as the startup notice,
            // before any options or coordinator are created.
            string errorMessage = AppViewModel.PreliminaryCheck(EnvironmentChecker);
            if (errorMessage != null)
            {
                return errorMessage;
            }

            // The values are positional, so their meaning follows the parameter order of
            // Coordinator.ConfigurationOptions, and any change has to match that order.
            ConfigurationOptions = new Coordinator.ConfigurationOptions(
                true,
                true,
                false,
                80,
                false,
                false,
                5,
                500,
                120,
                1440,
                180,
                1440,
                51,
                61,
                30,
                250,
                30,
                10000,
                100000,
                30,
                "https://central.evtenia.com",
                "https://downloads.evtenia.com/version/CMT_version.json ",
                "https://downloads.evtenia.com/tools/migration/cmt_rules2_thin.xml",
                2,
                10,
                false,
                false,
                CidRuleLevel.LocalLocationsOnLocalHost,
                "evtenia.com",
                true,
                "evtenia",
                false,
                "evtenia",
                false,
                false,
                true,
                30,
                4,
                60,
                1440,
                "http://d1.sophosupd.com/mtc");

            string migrationCoordinatorFailureReason;

            if (MigrationCoordinator == null)
            {
                string creationFailureNotice;
                // The helper runs the delegate and reports an exit status with a notice; anything
                // other than ExitStatus.Ok ends Initialize with that notice.
                int creationExitStatus = BusinessLogicInvocationHelper.PerformOperationAndReturnExitStatus(
                    () =>
                    {
                        MigrationCoordinator = MigrationCoordinatorFactory.CreateCoordinator(Environment, ConfigurationOptions);
                    },
                    out creationFailureNotice);

                if (creationExitStatus != ExitStatus.Ok)
                {
                    return creationFailureNotice;
                }
            }

            string notLaunchableReason = string.Empty;

            int exitStatus;
            exitStatus = BusinessLogicInvocationHelper.PerformOperationAndReturnExitStatus(
                () =>
                {
                    // IsLaunchable can fail in two ways: by throwing, which the helper turns into
                    // a status and notice, or by returning a non-empty reason. Both are checked
                    // below.
                    notLaunchableReason = AppViewModel.IsLaunchable(EnvironmentChecker, MigrationCoordinator);
                },
                out migrationCoordinatorFailureReason);

            if (exitStatus != ExitStatus.Ok)
            {
                return migrationCoordinatorFailureReason;
            }

            if (!string.IsNullOrEmpty(notLaunchableReason))
            {
                return notLaunchableReason;
            }

            exitStatus = BusinessLogicInvocationHelper.PerformOperationAndReturnExitStatus(
                () =>
                {
                    // The active sub-estate is set up before the window persistence and the view
                    // model are built on the coordinator.
                    MigrationCoordinator.InitializeActiveSubEstate();
                },
                out migrationCoordinatorFailureReason);

            if (exitStatus != ExitStatus.Ok)
            {
                return migrationCoordinatorFailureReason;
            }

            WindowDetailsPersistence = new WindowDetailsPersistence(MigrationCoordinator);

            // The handler does its first flag check off the UI thread and then marshals the
            // shutdown onto the dispatcher. The exit status and notice come from the failing
            // task's exception.
            MigrationCoordinator.BackgroundTaskFailureEvent += delegate(object sender, TaskFailureEventArgs e)
            {
                Logger.Debug("FailureEvent has been fired.");

                string exitNotice;
                int exitStatusValue = BusinessLogicInvocationHelper.GetExitStatus(e.FailureException, out exitNotice);

                Logger.Info(string.Format("Exit status is {0}.", exitStatusValue));
                if (IsNullOrShuttingDown())
                {
                    Logger.Info("Already shutting down...");
                    return;
                }

                Logger.Info("Invoking a shutdown delegate...");

                Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Checked again on the UI thread, because another failure path may have set
                    // the flag between the first check and this delegate running.
                    if (IsNullOrShuttingDown())
                    {
                        Logger.Info("Already shutting down...");
                        return;
                    }

                    Logger.Debug("Set the shutdown flag...");
                    Properties[ShuttingDown] = true;

                    // Clears any overriding cursor, such as a busy cursor, so the error box is
                    // shown with a normal pointer.
                    Mouse.OverrideCursor = null;

                    Logger.Debug("Showing error message...");
                    if (MainWindow == null)
                    {
                        MessageBox.Show(exitNotice, Evtenia.CloudMigration.Gui.Properties.Resources.title ?? string.Empty);
                    }
                    else
                    {
                        Logger.Debug("this.MainWindow.Title=" + MainWindow.Title);
                        MessageBox.Show(MainWindow, exitNotice, Evtenia.CloudMigration.Gui.Properties.Resources.title ?? string.Empty);
                    }

                    Logger.Info("Shutting down...");
                    Shutdown(exitStatusValue);
                }));
            };

            // A parse failure is only logged and leaves the token null, so ExecutionBegin is then
            // sent with an empty API key.
            TokenInfo lastUsedToken = null;
            try
            {
                if (!string.IsNullOrEmpty(MigrationCoordinator.LastUsedTokenAccount))
                {
                    lastUsedToken = TokenInfo.ParseToken(MigrationCoordinator.LastUsedTokenAccount, false);
                }
            }
            catch (Exception exc)
            {
                Logger.Error("Failed to parse token.", exc);
            }

            MigrationCoordinator.SendFeedbackReport(Reporting.FeedbackEvent.ExecutionBegin, lastUsedToken?.ApiKey ?? string.Empty, "");

            // The view model is built before the hierarchy check, so that check can set its
            // EnableGroupHierarchyMigration.
            var viewModel = new AppViewModel(MigrationCoordinator, ConfigurationOptions, EnvironmentChecker, WindowDetailsPersistence);

            // Figure out whether or not to offer hierarchy migration
            try
            {
                // The rule data is refreshed and its content validated against the embedded
                // criteria schema. The parsed enableGroupHierarchyMigration flag sets both the
                // control's visibility and whether group paths are appended.
                MigrationCoordinator.RefreshCloudAssessmentData();
                string rulesAssessmentFileContent = MigrationCoordinator.RuleAssessmentData.GetTheRules().Content;
                string xsdString = new ResourceLoader().LoadStringResource(CmtAssembly.cmtgui, StringResource.CriteriaSchemaXsd);
                CloudReadinessCriteria cloudReadinessCriteria = ParseHelpers.ParseXml<CloudReadinessCriteria>(
                    rulesAssessmentFileContent,
                    "http://www.evtenia.com/xml/opm/mtc.xsd",
                    xsdString);
                viewModel.EnableGroupHierarchyMigration = cloudReadinessCriteria.enableGroupHierarchyMigration
                    ? Visibility.Visible
                    : Visibility.Collapsed;
                if (!cloudReadinessCriteria.enableGroupHierarchyMigration)
                {
                    MigrationCoordinator.AppendGroupPaths = false;
                }
            }
            catch (Exception)
            {
                // Any failure while refreshing, loading or parsing the rules hides hierarchy
                // migration and turns off AppendGroupPaths, so startup goes on without it.
                viewModel.EnableGroupHierarchyMigration = Visibility.Collapsed;
                MigrationCoordinator.AppendGroupPaths = false;
            }

            // Hooking the MtcVersionStatusChangeEvent so it can be tested
            MigrationCoordinator.MtcVersionStatusChangeEvent += viewModel.VersionStatusEventHandler;

            // The window gets the same WindowDetailsPersistence that App_OnExit later uses to save
            // window settings.
            View = new MainWindow(WindowDetailsPersistence)
            {
                DataContext = viewModel
            };

            // View and ViewModel are only assigned after every step has passed, so App_OnStartup
            // reads them only when success is true.
            ViewModel = viewModel;

            success = true;
            return null;
        }

        /// <summary>
        /// Protected Dispose method
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // On repeat calls the cleanup is skipped, so the coordinator is disposed once and the
            // mutex is released once.
            if (!disposed)
            {
                if (disposing)
                {
                    // Cleanup
                    if (this.MigrationCoordinator != null)
                    {
                        this.MigrationCoordinator.Dispose();
                    }

                    if (this.singleConcurrentApplicationExecutionMutex != null)
                    {
                        this.singleConcurrentApplicationExecutionMutex.ReleaseMutex();
                        this.singleConcurrentApplicationExecutionMutex.Dispose();
                    }
                }
            }

            // Set even when disposing is false, and in that case nothing is released.
            disposed = true;
        }
    }
}
