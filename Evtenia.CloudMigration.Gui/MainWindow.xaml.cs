/*
 * Restores the main window's size from WindowDetailsPersistence when it is built, and writes the
 * size and grid column settings back when it closes, then shuts the application down once. Mouse
 * and key presses on the refresh button share one timestamp and are swallowed when they come
 * sooner than an interval read from a default ConfigurationOptions. Loaded and LayoutUpdated of
 * LayoutRoot are passed to ICustomization commands on the DataContext, and hyperlink requests are
 * opened through Browser.Launch.
 */
using log4net;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Coordinator;
using Evtenia.CloudMigration.Gui.ViewModel;
using Evtenia.CloudMigration.Gui.ViewModel.Interfaces;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Evtenia.CloudMigration.Gui
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Shortest allowed gap between two accepted refresh presses; it is set once in the
        /// constructor.
        /// </summary>
        private readonly TimeSpan minRefreshClickTime;
        /// <summary>
        /// UTC time of the last accepted press; it starts at DateTime.MinValue, so the first press
        /// always passes.
        /// </summary>
        private DateTime lastRefreshClickTime;
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public MainWindow(WindowDetailsPersistence windowDetailsPersistence)
        {
            WindowDetailsPersistence = windowDetailsPersistence;
            InitializeComponent();

            // A stored size whose absolute value is below double.Epsilon is treated as unset, so
            // the size from the markup, known after InitializeComponent, is kept and stored; e.g.
            // a stored 0 gives the markup width, a stored 1024 gives 1024.
            WindowDetailsPersistence.Settings.Width = Math.Abs(WindowDetailsPersistence.Settings.Width)<double.Epsilon ? this.Width : WindowDetailsPersistence.Settings.Width;
            WindowDetailsPersistence.Settings.Height = Math.Abs(WindowDetailsPersistence.Settings.Height)<double.Epsilon ? this.Height : WindowDetailsPersistence.Settings.Height;
            Width = WindowDetailsPersistence.Settings.Width;
            Height = WindowDetailsPersistence.Settings.Height;

            // Only ClickRefreshIntervalInSeconds is read from these defaults, to set the refresh
            // throttle.
            var defaultConfig = new ConfigurationOptions(true, true, false, 80, false, false, 5, 500, 120, 1440,
                180, 1440, 51, 61, 30, 250, 30, 10000, 100000, 30, "https://central.vendor.example", "https://downloads.vendor.example/version/CMT_version.json ", "https://downloads.vendor.example/tools/migration/cmt_rules2_thin.xml", 2, 10, false, false,
                CidRuleLevel.DefaultLocalShareOnLocalHost, "vendor.example", true, "vendor", false, "vendor", false, false, true, 30, 4, 60, 1440, "http://updates.vendor.example/mtc");

            minRefreshClickTime = new TimeSpan(0, 0, defaultConfig.ClickRefreshIntervalInSeconds);
        }

        private WindowDetailsPersistence WindowDetailsPersistence { get; set; }

        /// <summary>
        /// DataContext is called through dynamic, so DisconnectLogInSession is bound at run time to
        /// whatever type the DataContext has.
        /// </summary>
        private void MainWindow_OnClosed(object sender, EventArgs e)
        {
            ((dynamic)DataContext).DisconnectLogInSession();

            // Size and column settings are stored before the shutdown check, so they are written
            // on every close, also when shutdown is already in progress.
            WindowDetailsPersistence.Settings.Width = Width;
            WindowDetailsPersistence.Settings.Height = Height;
            WindowDetailsPersistence.UpdateColumnSettings(EndpointsGrid.Columns);
            if (App.IsNullOrShuttingDown())
            {
                return;
            }
            // Records the shutdown in the application properties before the remaining windows are
            // closed and the application exits with ExitStatus.Ok.
            Application.Current.Properties[App.ShuttingDown] = true;
            foreach (var window in Application.Current.Windows.OfType<Window>())
            {
                window.Close();
            }
            Logger.Info("Shutting down...");
            Application.Current.Shutdown(ExitStatus.Ok);
        }

        private void RefreshButton_OnPreview(object sender, MouseButtonEventArgs e)
        {
            // Preview events run before the button sees the press, so setting Handled here stops
            // the refresh, and a rejected press leaves lastRefreshClickTime unchanged; with a 5 s
            // interval, presses at 0 s, 3 s and 6 s are accepted, swallowed and accepted.
            if (DateTime.UtcNow - lastRefreshClickTime < minRefreshClickTime)
            {
                e.Handled = true; //stop event, it's too soon freshButtonclicking is not allowed
                return;
            }

            lastRefreshClickTime = DateTime.UtcNow;
        }

        private void RefreshButton_OnPreview(object sender, KeyEventArgs e)
        {
            // Same throttle for keyboard presses, sharing lastRefreshClickTime with the mouse
            // handler, so a key press right after an accepted click is swallowed too.
            if (DateTime.UtcNow - lastRefreshClickTime < minRefreshClickTime)
            {
                e.Handled = true; //stop event, it's too soon freshButtonclicking is not allowed
                return;
            }

            lastRefreshClickTime = DateTime.UtcNow;
        }

        private void LayoutRoot_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The saved share of the width is applied first; the share is recorded on later
            // layout passes only, so the first pass cannot overwrite the saved value.
            (DataContext as ICustomization)?.LayoutRootLoadedCommand.Execute(LayoutRoot);
            // Loaded can be raised more than once for the same element, so removing the handler
            // before adding it keeps a single subscription.
            LayoutRoot.LayoutUpdated -= LayoutRoot_OnLayoutUpdated;
            LayoutRoot.LayoutUpdated += LayoutRoot_OnLayoutUpdated;
        }

        /// <summary>
        /// Runs on every layout pass; the null-conditional skips the command when the DataContext
        /// does not implement ICustomization.
        /// </summary>
        private void LayoutRoot_OnLayoutUpdated(object sender, EventArgs e)
        {
            (DataContext as ICustomization)?.LayoutRootUpdatedCommand.Execute(LayoutRoot);
        }

        private void Hyperlink_OnRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Handled stops the request from being routed further once the browser has been
            // launched.
            Browser.Launch(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
