/*
 * Turns the bootstrapper's command-line arguments into a CmdSwitches object holding seven flags,
 * each false until a matching switch sets it. ParseCmdArgs matches every argument
 * case-insensitively against a fixed set of slash switches. Any argument outside that set throws
 * ArgumentOutOfRangeException, which the entry point catches to report an invalid argument and
 * stop.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceProcess;

namespace Evtenia.CloudMigration.InstallBootstrapper
{
    /// <summary>
    /// This class is used to parse command line arguments
    /// </summary>
    static class CmdLineParser
    {
        /// <summary>
        /// Command line arguments this class provides parsing support for
        /// </summary>
        internal class CmdSwitches
        {
            /// <summary>
            /// All seven flags start false, so a missing switch means the default behaviour:
            /// interactive, install rather than uninstall, and every check run.
            /// </summary>
            internal CmdSwitches()
            {
                IsSilent = false;
                IsUninstall = false;
                IsWifCheckSuppressed = false;
                IsSecCheckSuppressed = false;
                IsDbCheckSuppressed = false;
                ShouldInstallRedist = false;
                ForceUpgrade = false;
            }

            internal bool IsSilent { get; set; }
            internal bool IsUninstall { get; set; }
            internal bool IsWifCheckSuppressed { get; set; }
            internal bool IsSecCheckSuppressed { get; set; }
            internal bool IsDbCheckSuppressed { get; set; }
            internal bool ShouldInstallRedist { get; set; }
            internal bool ForceUpgrade { get; set; }
        }

        /// <summary>
        /// Parses and validates the command line arguments passed to the EvteniaCloudUpgradeAssistant.
        /// </summary>
        /// <param name="argStrings">The command line string arguments.</param>
        /// <returns>Command line argument container <see cref="CmdSwitches" /></returns>
        internal static CmdSwitches ParseCmdArgs(string[] argStrings)
        {
            // An empty argument list gives the same all-false result the loop would give; the only
            // difference is the extra log line.
            if (argStrings.Length == 0)
            {
                Logger.Log("No command line arguments have been specified.");
                return new CmdSwitches();
            }

            CmdSwitches cmdSwitches = new CmdSwitches();
            foreach (string arg in argStrings)
            {
                // Lowercasing with the invariant culture makes "/S" and "/s" equal whatever the
                // machine's locale. Repeating a switch is harmless, because it only sets the same
                // flag to true again.
                switch (arg.ToLowerInvariant())
                {
                    case "/s":
                        cmdSwitches.IsSilent = true;
                        break;

                    case "/u":
                        cmdSwitches.IsUninstall = true;
                        break;

                    // Shorthand for the three single check-suppression switches below, so
                    // combining it with any of them changes nothing. It does not suppress the
                    // redistributable check.
                    case "/nochecks":
                        cmdSwitches.IsDbCheckSuppressed = true;
                        cmdSwitches.IsSecCheckSuppressed = true;
                        cmdSwitches.IsWifCheckSuppressed = true;
                        break;

                    case "/nowifcheck":
                        cmdSwitches.IsWifCheckSuppressed = true;
                        break;

                    case "/noseccheck":
                        cmdSwitches.IsSecCheckSuppressed = true;
                        break;

                    case "/nodbcheck":
                        cmdSwitches.IsDbCheckSuppressed = true;
                        break;

                    case "/installredist":
                        cmdSwitches.ShouldInstallRedist = true;
                        break;

                    case "/upgrade":
                        cmdSwitches.ForceUpgrade = true;
                        break;

                    default:
                        // Parsing stops at the first unknown argument, so no switch after it is
                        // applied.
                        throw new ArgumentOutOfRangeException("Parameter \"" + arg + "\" is in invalid format.");
                }
            }

            return cmdSwitches;
        }
    }
}
