using log4net;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Evtenia.CloudMigration.Coordinator;
using Evtenia.CloudMigration.Gui.Properties;
using Evtenia.CloudMigration.Rules;
using Evtenia.CloudMigration.Reporting;
using System.Xml.Serialization;
using System.Web.UI;
using System.Linq;
using System.Text;
using System.Xml.Xsl;
using System.Xml.XPath;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Gui.ViewModel;

namespace Evtenia.CloudMigration.Gui
{
    /// <summary>
    /// Provides helper methods for GUI invocation of core business logic.
    /// </summary>
    internal static class BusinessLogicInvocationHelper
    {
        #region Private properties

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Private properties

        #region Non-public Methods

        /// <summary>
        /// Performs the specified operation, catching any exceptions it throws and
        /// aborting the GUI if an unexpected exception is thrown.
        /// </summary>
        /// <param name="operation">Operation to perform.</param>
        /// <returns>A status code to return to the operating system.</returns>
        internal static int PerformOperationAndAbortIfUnexpectedException(Action operation)
        {
            // Stays empty when the operation succeeds, so it is only read on the failure path
            // below.
            string exitNotice;
            int exitStatus = PerformOperationAndReturnExitStatus(operation, out exitNotice);

            if (exitStatus != ExitStatus.Ok)
            {
                Logger.Error(string.Format("Operation failed. Exit status: {0}", exitStatus));

                // Two passes can fail close together. Checking here and again inside the
                // dispatcher callback means only one of them shows a message and calls Shutdown.
                if (!App.IsNullOrShuttingDown())
                {
                    Logger.Info("Invoking a shutdown delegate...");

                    if (Application.Current != null)
                    {
                        // Invoke runs synchronously on the UI thread, so the message box and
                        // shutdown happen before the exit status is returned to a caller on any
                        // thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Checked again on the UI thread, because another failure may have set
                            // the flag between the outer check and this callback running.
                            if (App.IsNullOrShuttingDown())
                            {
                                Logger.Info("Already shutting down...");

                                return;
                            }

                            Logger.Debug("Set the shutdown flag...");

                            // Set before the blocking message box, so any later failure that
                            // reaches this point returns early instead of showing a second box.
                            Application.Current.Properties[App.ShuttingDown] = true;

                            // Clears any wait cursor left by the failed operation so the user can
                            // dismiss the message.
                            Mouse.OverrideCursor = null;

                            Logger.Debug("Showing error message...");

                            // in some circumstances the Application.Current.MainWindow has become null at this point, in which case the MessageBox
                            // needs to be diplayed using a form that elimintates ownership by the main window.
                            if (Application.Current.MainWindow == null)
                            {
                                MessageBox.Show(exitNotice, Resources.title ?? String.Empty);
                            }
                            else
                            {
                                Logger.Debug($"Application.Current.MainWindow.Title={Application.Current.MainWindow.Title}");
                                MessageBox.Show(Application.Current.MainWindow, exitNotice, Resources.title ?? String.Empty);
                            }

                            Logger.Info("Shutting down...");

                            // The exit status becomes the process exit code: -2 for database
                            // errors, -3 for unexpected errors, -5 for criteria file errors.
                            Application.Current.Shutdown(exitStatus);
                        });
                    }
                }
            }

            return exitStatus;
        }

        /// <summary>
        /// Performs the specified operation, returning a status code indicating whether its execution
        /// was successful and, if not, reasons why it failed.
        /// </summary>
        /// <param name="operation">Operation to perform.</param>
        /// <param name="nonOkExitNotice">Returns the notice to port to the user if its execution failed.</param>
        /// <returns>A status code to return to the operating system.</returns>
        internal static int PerformOperationAndReturnExitStatus(Action operation, out string nonOkExitNotice)
        {
            try
            {
                // The null check is inside the try, so a null operation is reported as an
                // unexpected error (-3) instead of escaping to the caller.
                if (operation == null)
                {
                    throw new ArgumentNullException("operation");
                }
                
                operation();

                nonOkExitNotice = string.Empty;

                return ExitStatus.Ok;
            }
            catch (Exception e)
            {
                return GetExitStatus(e, out nonOkExitNotice);
            }
        }

        /// <summary>
        /// Records the specified error in the log and determines the exit status and the notice
        /// to show to the user for it.
        /// </summary>
        /// <param name="e">The exception to handle.</param>
        internal static int GetExitStatus(Exception e, out string exitNotice)
        {
            int exitStatus = ExitStatus.Ok;
            exitNotice = string.Empty;
            // A null exception is treated as success: status 0 and an empty notice.
            if (e == null)
            {
                return exitStatus;
            }

            string shutdownNotice;

            // Order matters. A subclass must be tested before any base type that would otherwise
            // match it first, and anything unmatched falls through to -3.
            if (e is DuplicateDataException)
            {
                Logger.Error(@"Terminating due to duplicate database data error.", e);
                shutdownNotice = Resources.databaseErrorExitNotice ?? String.Empty;
                exitStatus = ExitStatus.DatabaseError;
            }
            else if (e is DataOperationException)
            {
                Logger.Error(@"Terminating due to database operation failure.", e);
                shutdownNotice = Resources.databaseErrorExitNotice ?? String.Empty;
                exitStatus = ExitStatus.DatabaseError;

            }
            else if (e is System.Data.Common.DbException)
            {
                Logger.Error(@"Terminating due to database error.", e);
                shutdownNotice = Resources.databaseErrorExitNotice ?? String.Empty;
                exitStatus = ExitStatus.DatabaseError;

            }
            else if (e is CriteriaFileException)
            {
                // Only the message is logged, without the exception, so no stack trace is written
                // for criteria file problems.
                Logger.ErrorFormat(@"Terminating due to criteria file issue: {0}", e.Message);
                shutdownNotice = Resources.criteriaFileErrorExitNotice ?? String.Empty;
                exitStatus = ExitStatus.CriteriaFileError;
            }
            else
            {
                Logger.Error("Terminating due to unexpected error.", e);
                shutdownNotice = Resources.unexpectedErrorExitNotice ?? String.Empty;
                exitStatus = ExitStatus.UnexpectedError;
            }

            // The notice is title, then terminating notice, then the specific reason, joined with
            // no separators. Any spacing must come from the resources.
            var builder = new StringBuilder(Resources.title ?? String.Empty);
            builder.Append(Resources.terminatingNotice ?? String.Empty);
            builder.Append(shutdownNotice);

            exitNotice = builder.ToString();
            return exitStatus;
        }

        #endregion Non-public Methods
    }
}
