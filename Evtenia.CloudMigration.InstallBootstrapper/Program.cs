/*
 * Entry point of the setup bootstrapper, which decides whether an installer may start and in which
 * mode. Main parses the switches and then runs checks in a fixed order: administrator rights and
 * OS version first. After that it takes either the uninstall path or the install path, which
 * checks the VC++ redistributable, Windows Installer, SEC and the database before StartInstaller.
 * Each check reports failure by throwing BootstrapperException, which Main turns into an error
 * message and a log entry. Any other exception gets a generic message that points to the setup
 * log.
 */
using System;
using System.Windows.Forms;

namespace Evtenia.CloudMigration.InstallBootstrapper
{
    public static class Bootstrapper
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] argStrings)
        {
            if (argStrings.Length == 0)
            {
                // We are calling from ARP
                NativeMethods.FreeConsole();
            }

            Logger.Log("-- BOOTSTRAPPER STARTED --");
            Application.EnableVisualStyles();

            // Created before the try so both catch blocks can read IsSilent. If parsing throws, it
            // keeps the all-false defaults.
            CmdLineParser.CmdSwitches cmdSwitches = new CmdLineParser.CmdSwitches();
            try
            {
                try
                {
                    cmdSwitches = CmdLineParser.ParseCmdArgs(argStrings);
                    Logger.Log(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Parameters: silentInstall={0}, unInstall={1}, suppressWIFCheck={2}, suppressSECCheck={3}, suppressDBCheck={4}, installRedist={5}, forceUpgrade={6}", cmdSwitches.IsSilent, cmdSwitches.IsUninstall, cmdSwitches.IsWifCheckSuppressed, cmdSwitches.IsSecCheckSuppressed, cmdSwitches.IsDbCheckSuppressed, cmdSwitches.ShouldInstallRedist, cmdSwitches.ForceUpgrade));
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    // Passes true for the silent flag because the switches, including /s, could
                    // not be read. Main then returns without running any check.
                    Utilities.OutputErrorMsg((string.Format(StringResources.InvalidArg, StringResources.ProductName)), true);
                    Logger.Log(string.Format("Error parsing arguments. Exception details:\n{0}", ex));
                    Logger.Log("-- BOOTSTRAPPER ENDED --");
                    return;
                }

                // Admin rights and OS version are checked for both install and uninstall, before
                // the uninstall switch picks the path.
                SystemChecks.EnsureUserIsLocalAdmin();
                SystemChecks.EnsureOsIsSupported();
                // The uninstall path skips the redistributable, Windows Installer, SEC and
                // database checks, and returns before StartInstaller runs.
                if (cmdSwitches.IsUninstall)
                {
                    Logger.Log("Uninstall switch was found.");
                    HandleUninstall(cmdSwitches);
                    Logger.Log("-- BOOTSTRAPPER ENDED --");
                    return;
                }

                // Runs even with /nochecks, since none of the suppression flags cover the
                // redistributable.
                EnsureVCRedist2017isInstalled(cmdSwitches);
                if (cmdSwitches.IsWifCheckSuppressed)
                {
                    Logger.Log("Windows Installer Framework check skipped.");
                }
                else
                {
                    SystemChecks.EnsureCompatibleWindowsInstallerFrameworkIsPresent();
                }

                if (cmdSwitches.IsSecCheckSuppressed)
                {
                    Logger.Log("SEC installation check skipped.");
                }
                else
                {
                    SystemChecks.EnsureSecIsInstalled();
                    SystemChecks.EnsureSecIsCompatible();
                }

                if (cmdSwitches.IsDbCheckSuppressed)
                {
                    Logger.Log("Database location check skipped.");
                }
                else
                {
                    EnsureDbIsCompatible();
                }

                StartInstaller(cmdSwitches);
            }
            catch (BootstrapperException ex)
            {
                Utilities.OutputErrorMsg(ex.Message, cmdSwitches.IsSilent);
                Logger.Log(string.Format("Cannot start {0} installer. Error details:\n{1}", StringResources.ProductName, ex));
            }
            catch (Exception ex)
            {
                Utilities.OutputErrorMsg(string.Format(StringResources.CouldNotStartInstaller, LogDefines.SetupLog, LogDefines.LogDirectory), cmdSwitches.IsSilent);
                Logger.Log(string.Format("Unexpected error happened. Exception details:\n{0}", ex));
            }

            // Reached after success, a user cancellation or a caught failure. It is not reached
            // after the two early returns above, which log the end marker themselves.
            Logger.Log("-- BOOTSTRAPPER ENDED --");
        }

        /// <summary>
        /// Installs the redistributable only when the registry check finds no version at the
        /// required level. With /installredist it installs without asking. Without it, a silent run
        /// fails with BootstrapperException, and an interactive run asks the user, failing on No
        /// and installing on Yes.
        /// </summary>
        private static void EnsureVCRedist2017isInstalled(CmdLineParser.CmdSwitches cmdSwitches)
        {
            if (SystemChecks.IsVCRedist2017Installed())
            {
                Logger.Log("Found " + StringResources.VCRedistProductName + " or later.");
                return;
            }

            Logger.Log(StringResources.VCRedistProductName + " or later is not installed.");
            if (cmdSwitches.ShouldInstallRedist)
            {
                Logger.Log("'installredist' switch was found.");
            }
            else
            {
                if (cmdSwitches.IsSilent)
                {
                    throw new BootstrapperException(string.Format(StringResources.VCRedistInstallNeeded, StringResources.VCRedistProductName));
                }

                DialogResult userResponse = MessageBox.Show(string.Format(StringResources.VCRedistInstallPrompt, StringResources.VCRedistProductName, StringResources.ProductName), StringResources.ProductName, MessageBoxButtons.YesNo);
                if (userResponse == DialogResult.No)
                {
                    throw new BootstrapperException(string.Format(StringResources.VCRedistInstallNeeded, StringResources.VCRedistProductName));
                }
            }

            Utilities.InstallVCRedist();
        }

        /// <summary>
        /// Handles uninstall logic.
        /// Uninstall is allowed only if the same version is already installed.
        /// </summary>
        /// <param name="cmdSwitches">Input command-line parameters</param>
        private static void HandleUninstall(CmdLineParser.CmdSwitches cmdSwitches)
        {
            // Only the Uninstall and Change scenarios allow removal; any other deduced scenario is
            // rejected before an installer starts.
            InstallScenario scenario = Utilities.DeduceInstallScenario(cmdSwitches);
            Logger.Log(string.Format("Detected install scenario: {0}", scenario));
            if (scenario != InstallScenario.Uninstall && scenario != InstallScenario.Change)
            {
                throw new BootstrapperException(string.Format(StringResources.CannotUninstall, StringResources.ProductName));
            }

            // The installer is always started in Uninstall mode, even when the deduced scenario
            // was Change.
            Utilities.StartInstaller(InstallScenario.Uninstall, cmdSwitches.IsSilent);
        }

        /// <summary>
        /// Ensures that the database used by SEC is compatible with the CMT (SOPHOSTEST for 1.0; MTC for 2.0 and 2.1).
        /// Checks the version of the MTC database, in case of a remote database as those are independent of a SEC version.
        /// </summary>
        private static void EnsureDbIsCompatible()
        {
            // The connection string decides the path. A local database passes without a query. A
            // remote one must report schema version exactly "2.1": null means the version could
            // not be read, and any other string, for example "2.0", fails as missing the
            // compatible schema.
            string connectionString = DbConnector.GetConnectionString();
            DatabaseType dbType = Utilities.IdentifyDbType(Utilities.ConnectionStringToDictionary(connectionString));
            switch (dbType)
            {
                case DatabaseType.REMOTE:
                    string mtcVersion;
                    // The connector is disposed before the version is compared, so its connection
                    // is closed before any exception is thrown.
                    using (DbConnector dbConnector = new DbConnector(connectionString))
                    {
                        mtcVersion = dbConnector.LoadMtcDbVersion();
                    }
                    if (mtcVersion == null)
                    {
                        throw new BootstrapperException(string.Format(StringResources.UnableToConnectToRemoteMtcDb, LogDefines.SetupLog, LogDefines.LogDirectory));
                    }
                    else if (mtcVersion != "2.1")
                    {
                        throw new BootstrapperException(string.Format(StringResources.RemoteDbMissingCompatibleSchema, LogDefines.SetupLog, LogDefines.LogDirectory));
                    }
                    break;

                case DatabaseType.LOCAL:
                    return;

                // Sharing a label with UNKNOWN means any value other than REMOTE or LOCAL fails as
                // database not found.
                default:
                case DatabaseType.UNKNOWN:
                    throw new BootstrapperException(string.Format(StringResources.DatabaseNotFound, LogDefines.SetupLog, LogDefines.LogDirectory));
            }
        }

        /// <summary>
        /// Handles install/upgrade logic.
        /// </summary>
        /// <param name="cmdSwitches">Input command-line parameters</param>
        private static void StartInstaller(CmdLineParser.CmdSwitches cmdSwitches)
        {
            InstallScenario scenario = Utilities.DeduceInstallScenario(cmdSwitches);
            Logger.Log(string.Format("Detected install scenario: {0}", scenario));

            // Older unsupported versions and newer installed versions are rejected before the
            // upgrade handling, so /upgrade cannot get past them.
            if (scenario == InstallScenario.UnsupportedPreviousVersionInstalled)
            {
                throw new BootstrapperException(string.Format(StringResources.UnsupportedPreviousVersionInstalled, StringResources.ProductName));
            }
            else if (scenario == InstallScenario.NewerVersionInstalled)
            {
                // We do not support downgrades
                throw new BootstrapperException(string.Format(StringResources.NewerVersionInstalled, StringResources.ProductName));
            }

            // /upgrade skips confirmation. Without it, a detected minor or major upgrade fails in
            // silent mode and asks the user otherwise. Declining returns without throwing, so Main
            // logs only the cancel line and the end marker.
            if (!cmdSwitches.ForceUpgrade)
            {
                if (scenario == InstallScenario.MinorUpgrade || scenario == InstallScenario.MajorUpgrade)
                {
                    if (cmdSwitches.IsSilent)
                    {
                        throw new BootstrapperException(string.Format(StringResources.UpgradeDetectedCmdLine, StringResources.ProductName));
                    }
                    else
                    {
                        DialogResult userResponse = MessageBox.Show(string.Format(StringResources.UpgradeDetectedMsgBox, StringResources.ProductName), StringResources.ProductName, MessageBoxButtons.YesNo);
                        if (userResponse == DialogResult.No)
                        {
                            Logger.Log("The user cancelled the installation.");
                            return;
                        }
                    }
                }
            }

            // Whatever scenario remains is passed to the installer as deduced, together with the
            // silent flag.
            Utilities.StartInstaller(scenario, cmdSwitches.IsSilent);
        }
    }
}
