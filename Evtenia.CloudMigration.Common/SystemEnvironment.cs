/*
 * Reads facts about this machine: the database connection string in the local-machine registry, a
 * few switches under its MTC subkey, network state, installed services, and whether the agent
 * executable exists under Program Files. GetConnectionString takes the first of three registry
 * values that is present and passes it through ConvertConnectionStringToAdoDotNetConnectionString.
 * IsDbLocalInstance builds on that result and treats its InvalidOperationException as "not local".
 * Each registry method opens and disposes its own key, so no state is kept between calls. A
 * missing key gives false or an empty string, except in GetConnectionString, which throws.
 */
namespace Evtenia.CloudMigration.Common
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.ServiceProcess;

    using Microsoft.Win32;

    public class SystemEnvironment : ISystemEnvironment
    {
        public const string MigrationAgentProgramFilesRelativeFileName = @"Evtenia\MigrationAgent\EvteniaMigrationAgent.exe";

        private const string ManagementToolsKeyPath = @"SOFTWARE\Evtenia\EE\Management Tools";
        private const string SecConnectionStringValueName = "DatabaseConnectionMS";
        private const string SecTlsConnectionStringValueName = "DatabaseConnectionMSForTLS";
        private const string MtcConnectionStringValueName = "DatabaseConnectionMtc";

        private const string MtcToolsKeyPath = @"SOFTWARE\Evtenia\EE\Management Tools\MTC";
        private const string MtcIgnoreStartupChecksValueName = "MtcIgnoreStartupChecks";
        private const string MtcCentralInstallerCustomParamsValueName = "CentralInstallerCustomParams";
        private const string MtcCentralInstallerDebugModeValueName = "IDDQD";

        private const string MigrationAgentToolName = "EvteniaMigrationAgent.exe";

        public string ComputerName => Environment.MachineName;

        public bool IsDbLocalInstance()
        {
            string connectionString;
            try
            {
                // Lowercasing once makes every substring test below case-insensitive.
                // GetConnectionString throws InvalidOperationException when no connection string
                // is found; that case counts as not local.
                connectionString = this.GetConnectionString().ToLowerInvariant();
            }
            catch (InvalidOperationException)
            {
                return false;
            }

            // These are plain substring tests, so position does not matter. For example, "Data
            // Source=(local);Initial Catalog=Db;" becomes "data source=(local);initial
            // catalog=db;", which matches the second test and returns true. The last test matches
            // the lowered machine name anywhere in the string.
            return connectionString.Contains("data source=.")
                || connectionString.Contains("data source=(local)")
                || connectionString.Contains("data source=(localhost)")
                || connectionString.Contains("data source=localhost")
                || connectionString.Contains(@"data source=(127.0.0.1)")
                || connectionString.Contains("data source=127.0.0.1")
                || connectionString.Contains("server=.")
                || connectionString.Contains("server=(local)")
                || connectionString.Contains("server=(localhost)")
                || connectionString.Contains("server=localhost")
                || connectionString.Contains(@"server=(127.0.0.1)")
                || connectionString.Contains("server=127.0.0.1")
                || connectionString.Contains(this.ComputerName.ToLowerInvariant());
        }

        public bool IsNetworkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        public string GetConnectionString()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(ManagementToolsKeyPath))
            {
                if (key != null)
                {
                    // Precedence is MTC first, then the TLS value, then the plain one. The as-cast
                    // turns a value that is not a string into null, so the next name is tried.
                    string connectionString = 
                        key.GetValue(MtcConnectionStringValueName) as string  
                        ?? key.GetValue(SecTlsConnectionStringValueName) as string  
                        ?? key.GetValue(SecConnectionStringValueName) as string;

                    if (connectionString != null)
                    {
                        return ConvertConnectionStringToAdoDotNetConnectionString(connectionString);
                    }
                }
            }
            
            // Reached when the key is missing or none of the three values is a string.
            // IsDbLocalInstance depends on this exception type.
            throw new InvalidOperationException("Connection string not found: this machine does not appear to be a SEC server.");
        }

        public bool IgnoreStartupChecks()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(MtcToolsKeyPath))
            {
                if(key == null)
                {
                    return false;
                }
                // Only an int value of exactly 1 returns true. A missing value, or one stored as
                // another type, becomes null, falls back to 0 and gives false.
                return ((key.GetValue(MtcIgnoreStartupChecksValueName) as int?) ?? 0) == 1;
            }
        }

        public bool IsServiceInstalled(string serviceName)
        {
            // Compares against the service's short name, not its display name, with case-sensitive
            // string equality.
            return ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName) != null;
        }

        public bool IsAgentInstalled()
        {
            // SpecialFolder.ProgramFiles follows the process bitness, so a 32-bit process looks
            // under the x86 Program Files folder.
            if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), MigrationAgentProgramFilesRelativeFileName)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Convert an OLE DB connection string to an ADO.NET connection string.
        /// </summary>
        /// <remarks>
        /// Careful when using this function because it:
        ///   Throws away any "Provider" or "Command Timeout" parameters, which are invalid in ADO.NET.
        ///   Throws away any parameters that have fewer than 3 characters in total (a "key=value" pair being the smallest valid expression).
        /// </remarks>
        /// <param name="connectionString">An OLE DB connection string.</param>
        /// <returns>An ADO.NET connection string.</returns>
        internal static string ConvertConnectionStringToAdoDotNetConnectionString(string connectionString)
        {
            string result = string.Empty;

            var separators = new char[] { ';' };
            // Example: "Provider=SQLOLEDB; Data Source=.;Command Timeout=30;Initial Catalog=Db"
            // gives "Data Source=.;Initial Catalog=Db;". Every kept part gets a trailing
            // semicolon, and an empty input returns an empty string.
            var inputParameters = connectionString.Split(separators);
            foreach (string parameter in inputParameters)
            {
                string parameterCopy = parameter.Trim();
                // Contains is case-sensitive, so a lowercase "provider=" part is kept. Trimmed
                // parts shorter than three characters, including the empty ones left by doubled or
                // trailing semicolons, are dropped.
                if (parameterCopy.Length < 3
                    || parameterCopy.Contains("Provider=")
                    || parameterCopy.Contains("Command Timeout="))
                {
                    continue;
                }

                result += parameterCopy + ";";
            }

            return result;
        }

        /// <summary>
        /// Retrieves currently configured custom parameters to the central installer (MSI or MSP).
        /// </summary>
        /// <returns>A string corresponding to the currently set value.Empty string if value has not been set or an error occurred.</returns>
        public string GetCentralInstallerCustomParameters()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(MtcToolsKeyPath))
            {
                if (key == null)
                {
                    return String.Empty;
                }

                // The GetValue default covers a missing value, and the null-coalesce covers a
                // value that is not a string.
                return key.GetValue(MtcCentralInstallerCustomParamsValueName, String.Empty) as string ?? String.Empty;
            }
        }

        /// <summary>
        /// Determines whether to include "/debug or IDDQD=1 in the MSP/DMG command line.
        /// This mode is used to debugg the MSI/DMG installer using WinDbg.
        /// </summary>
        public bool CentralInstallerDebugMode()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(MtcToolsKeyPath))
            {
                if (key == null)
                {
                    return false;
                }
                // A missing value defaults to 0, so only an int value of 1 enables debug mode.
                return (key.GetValue(MtcCentralInstallerDebugModeValueName, 0) as int?) == 1;
            }
        }
    }
}
