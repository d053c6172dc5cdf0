using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Linq;

namespace Evtenia.CloudMigration.InstallBootstrapper
{
    static class Utilities
    {
        /// <summary>
        /// Gets a custom attribute assigned to the entry assembly for a specific constant value
        /// </summary>
        /// <typeparam name="T">The constant value indicating which attribute type we're looking for</typeparam>
        /// <returns>The attribute or null of not found</returns>
        internal static T GetAssemblyAttribute<T>() where T : class
        {
            // Returns null when the entry assembly lacks the attribute. Callers that dereference
            // the result will throw in that case.
            return Assembly.GetEntryAssembly().GetCustomAttributes(typeof(T), false).FirstOrDefault() as T;
        }

        /// <summary>
        /// Outputs an error message and its source to the console or message box, depending on the install mode
        /// </summary>
        /// <param name="errorMsg"></param>
        /// <param name="isSilent"></param>
        internal static void OutputErrorMsg(string errorMsg, bool isSilent)
        {
            if (isSilent)
            {
                // In silent mode errors go to stdout, so they are visible only if the console is
                // still attached.
                Console.WriteLine(Environment.NewLine + errorMsg);
            }
            else
            {
                // DefaultDesktopOnly shows the box on the active desktop even when no form of this
                // process is open.
                MessageBox.Show(errorMsg, StringResources.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        /// <summary>
        /// Parses the connection string into a key-value dictionary
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns>A lower case key to value collection of all tokens profided in the connection string</returns>
        internal static Dictionary<string, string> ConnectionStringToDictionary(string connectionString)
        {
            if (connectionString == null)
                throw new ArgumentNullException("No connection string provided.");

            Logger.Log("Parsing connection string ...");

            Dictionary<string, string> connectionTokens = new Dictionary<string, string>();

            // Empty segments from ";;" or a trailing ';' are dropped. An empty string gives an
            // empty dictionary.
            foreach (string connectionPair in connectionString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A value that itself contains '=' splits into more than two parts and is skipped.
                // So is a pair with an empty key or an empty value, because RemoveEmptyEntries
                // leaves just one part.
                string[] tokenParts = connectionPair.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (tokenParts.Length != 2)
                {
                    Logger.Log("Error while parsing some connection string segments. Continuing ..");
                }
                else
                {
                    // Keys are lower-cased so lookups such as "server" and "data source" ignore
                    // case. Values keep their case, and a key that repeats keeps its last value.
                    connectionTokens[tokenParts[0].ToLowerInvariant()] = tokenParts[1];
                }
            }

            return connectionTokens;
        }

        /// <summary>
        /// Identifies whether the connection string provided point to a local or remote database instance
        /// </summary>
        /// <param name="dbConnectionInfo"></param>
        /// <returns>LOCAL | REMOTE | UNKNOWN</returns>
        internal static DatabaseType IdentifyDbType(Dictionary<string, string> dbConnectionInfo)
        {
            string dbInstance = null;

            // A null dictionary, or a missing or blank "server" entry, falls through to "data
            // source". If both are missing the result is UNKNOWN.
            dbConnectionInfo?.TryGetValue("server", out dbInstance);

            if (string.IsNullOrWhiteSpace(dbInstance))
            {
                dbConnectionInfo?.TryGetValue("data source", out dbInstance);

                if (string.IsNullOrWhiteSpace(dbInstance))
                {
                    Logger.Log("Cannot determine the database type.");
                    return DatabaseType.UNKNOWN;
                }
            }

            // The machine name is read at run time, so whether a server counts as local depends on
            // the host running this code.
            string[] localInstancePatterns = new string[] { ".", "(local)", "(localhost)", "localhost", "(127.0.0.1)", "127.0.0.1", Environment.MachineName };

            // A pattern matches the whole server name or its host part, so a named instance such as
            // ".\SQLEXPRESS" or "localhost,1433" counts as local, while "PC1" does not match "PC12".
            if (localInstancePatterns.Any(pattern => dbInstance.Equals(pattern, StringComparison.InvariantCultureIgnoreCase)
                || dbInstance.StartsWith(pattern + "\\", StringComparison.InvariantCultureIgnoreCase)
                || dbInstance.StartsWith(pattern + ",", StringComparison.InvariantCultureIgnoreCase)))
            {
                Logger.Log("Local database found.");
                return DatabaseType.LOCAL;
            }

            Logger.Log("Remote database found.");
            return DatabaseType.REMOTE;
        }

        internal static InstallScenario DeduceInstallScenario(CmdLineParser.CmdSwitches cmdSwitches)
        {            
            StringBuilder productCodeBuffer = new StringBuilder(39);

            // Only index 0 is read, so at most one related product is ever seen. The buffer holds
            // 39 characters: a 38-character braced GUID plus the terminator. Any nonzero return,
            // whether no more items or another error, is treated as no product installed.
            uint retCode = NativeMethods.MsiEnumRelatedProducts("{C68C287A-A25C-4165-B91E-4CB172EBA5A5}", 0, 0, productCodeBuffer);

            // Not found; we are doing a clean install
            if (retCode != 0)
            {
                return InstallScenario.CleanInstall;
            }
            else
            {
                // MsiEnumRelatedProducts writes a product code in registry-brace form. Parsing it
                // as a Guid and formatting with "B" and upper case gives the braced upper-case
                // form the case labels below are written in.
                string productCode = new Guid(productCodeBuffer.ToString()).ToString("B").ToUpper();

                switch(productCode)
                {
                    // This was our first deprecated public beta which shouldn't be upgraded from, nor co-installed with a recent version. This will result in a messed up host.
                    case "{70086325-10F3-4F6C-9DBB-10F11DECC86B}":
                        return InstallScenario.UnsupportedPreviousVersionInstalled;

                    // Our second legacy public beta release, as well as our first production release (2.0.0.0) which doesn't persist the local database instance name and isn't able to sense that it was installed on a different host, thereby allowing the user to doo a cross host upgrade easily.
                    case "{6409C289-A5C8-45B4-B16A-04D4CFD1D94D}":
                    case "{2D20B569-8E68-45D5-9DA6-C146FBE7D9A6}":
                        {
                            return InstallScenario.MajorUpgrade;
                        }

                    // Our current production release
                    case "{9A23C744-113C-4410-97D7-F99EE07267C9}":
                        {
                            // MsiGetProductInfo reads this length as the buffer size on input and
                            // sets it to the value length on output.
                            int maxProductVersionLen = 11512;
                            StringBuilder strProductVersion = new StringBuilder(maxProductVersionLen);

                            int result = NativeMethods.MsiGetProductInfo(productCode, "VersionString", strProductVersion, ref maxProductVersionLen);

                            if (result != 0)
                            {
                                throw new ArgumentException(String.Format("Unable to retrieve the version of the installed product. {0} returned {1}.", "MsiGetProductInfo", result));
                            }

                            // This throws if the version string cannot be parsed as a Version.
                            // Comparison is numeric by component, so 2.10 is greater than 2.9.
                            Version installedVersion = new Version(strProductVersion.ToString());
                            Version currentVersion = new Version(Utilities.GetAssemblyAttribute<AssemblyFileVersionAttribute>().Version);

                            // Installed version is newer than our version
                            if (currentVersion < installedVersion)
                            {
                                return InstallScenario.NewerVersionInstalled;
                            }
                            else if (currentVersion > installedVersion)
                            {
                                return InstallScenario.MinorUpgrade;
                            }
                            else //installedVersion == currentVersion
                            {
                                // With equal versions, a run with UI offers Change. A silent run
                                // either repairs, or uninstalls when the uninstall switch is set.
                                if (cmdSwitches.IsSilent)
                                {
                                    if (cmdSwitches.IsUninstall)
                                    {
                                        return InstallScenario.Uninstall;
                                    }
                                    return InstallScenario.Repair;
                                }
                                else
                                {
                                    return InstallScenario.Change;
                                }
                            }
                        }
                    // A product code not listed above is treated as newer, so an unknown product
                    // blocks the install instead of being overwritten.
                    default:
                        {
                            return InstallScenario.NewerVersionInstalled;
                        }
                }
            }
        }

        /// <summary>
        /// Composes the msiexec command line parameters for the selected scenario
        /// </summary>
        /// <param name="msiPath"></param>
        /// <param name="scenario"></param>
        /// <param name="isSilent"></param>
        /// <returns>The correct command line parameters to use when calling msiexec</returns>
        internal static string GetMsiCommandLineParams(string msiPath, InstallScenario scenario, bool isSilent)
        {
            StringBuilder sb = new StringBuilder();
            if (isSilent)
            {
                // /qn must come before the action switch. With it, msiexec shows no UI, and errors
                // are left to the log.
                sb.Append(" /qn");
            }

            switch (scenario)
            {
                case InstallScenario.CleanInstall:
                case InstallScenario.MajorUpgrade:
                case InstallScenario.Change:
                    sb.Append(" /i \"" + msiPath + "\" /L*v \"" + Path.Combine(LogDefines.LogDirectory, LogDefines.InstallLog) + "\"");
                    break;

                case InstallScenario.MinorUpgrade:
                case InstallScenario.Repair:
                    // REINSTALL=ALL with REINSTALLMODE=vamus re-caches the package and reinstalls
                    // every feature. Without it, /i on an installed product with a changed version
                    // would not apply the new files.
                    sb.Append(" /i \"" + msiPath + "\" /L*v \"" + Path.Combine(LogDefines.LogDirectory, LogDefines.InstallLog) + "\""
                        + " REINSTALLMODE=vamus REINSTALL=ALL");
                    break;

                case InstallScenario.Uninstall:
                    // Uninstall writes to its own log, so it does not overwrite the install log.
                    sb.Append(" /x \"" + msiPath + "\" /L*v \"" + Path.Combine(LogDefines.LogDirectory, LogDefines.UninstallLog) + "\"");
                    break;

                // Blocked scenarios throw here, so StartInstaller never launches msiexec for them.
                case InstallScenario.UnsupportedPreviousVersionInstalled:
                    throw new InvalidOperationException("Cannot upgrade from this version.");

                case InstallScenario.NewerVersionInstalled:
                    throw new InvalidOperationException("A newer version is installed.");

                default:
                    throw new InvalidOperationException("Unsupported install scenario.");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Assumes the redist install was successful by looking at the exit code of the installer
        /// </summary>
        internal static void InstallVCRedist()
        {
            // Find the VC redist install executable
            string vcRedistPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"pre-reqs\vcredist\vcredist_x86.exe");

            if (!File.Exists(vcRedistPath))
            {
                Logger.Log("Cannot find VC redist on path: " + vcRedistPath);
                throw new BootstrapperException(String.Format(StringResources.ProductInstallFailed, StringResources.VCRedistProductName, LogDefines.SetupLog, LogDefines.LogDirectory));
            }

            Logger.Log("Installing " + StringResources.VCRedistProductName + "...");
            Logger.Log("Executing redist package: " + vcRedistPath + " /install /passive /norestart");

            // WaitForExit below blocks until the redist finishes, so the main package only starts
            // after the runtime is in place.
            using (Process vcRedistProc = Process.Start(vcRedistPath, "/install /passive /norestart"))
            {
                if (vcRedistProc == null)
                {
                    Logger.Log("Cannot start VCRedist installer, maybe because the installer is already running.");
                    throw new BootstrapperException(String.Format(StringResources.ProductInstallFailed, StringResources.VCRedistProductName, LogDefines.SetupLog, LogDefines.LogDirectory));
                }
                
                vcRedistProc.WaitForExit();
                

                Logger.Log(String.Format("VCRedist install returned: {0}", vcRedistProc.ExitCode));

                // Exit codes 0 and 1638 are both taken as success. Any other code aborts the
                // install before the main package runs.
                if (vcRedistProc.ExitCode != 0 && vcRedistProc.ExitCode != 1638)
                {
                    Logger.Log("The redist install was unsuccessful.");
                    throw new BootstrapperException(String.Format(StringResources.ProductInstallFailed, StringResources.VCRedistProductName, LogDefines.SetupLog, LogDefines.LogDirectory));
                }

                Logger.Log("The redist install was successful.");
            }
        }

        internal static void StartInstaller(InstallScenario scenario, bool isSilentInstall)
        {
            if(scenario == InstallScenario.Uninstall)
            {
                Logger.Log("Starting uninstallation...");
            }
            else
            {
                Logger.Log("Starting installation...");
            }

            string msiPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"resources\en-us\CloudMigrationTool.msi");

            if (!File.Exists(msiPath))
            {
                Logger.Log("Cannot find MSI on path: " + msiPath);
                throw new BootstrapperException(String.Format(StringResources.CouldNotStartInstaller, LogDefines.SetupLog, LogDefines.LogDirectory));
            }

            string cmdParams = GetMsiCommandLineParams(msiPath, scenario, isSilentInstall);
            Logger.Log("Calling msiexec with command line: " + cmdParams);

            // This only launches msiexec and does not wait or check its exit code. Success here
            // means the process started, not that the install worked.
            using (Process msi = Process.Start("msiexec.exe", cmdParams))
            {
                // Process.Start returns null when no new process was started.
                if (msi == null)
                {
                    Logger.Log("Cannot start msiexec.exe, maybe because the installer is already running.");
                    throw new BootstrapperException(String.Format(StringResources.CouldNotStartInstaller, LogDefines.SetupLog, LogDefines.LogDirectory));
                }
            }

            if (scenario == InstallScenario.Uninstall)
            {
                Logger.Log("Uninstallation has started.");
            }
            else
            {
                Logger.Log("Installation has started");
            }
        }
    }
}
