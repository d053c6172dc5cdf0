namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Interface to check for system relevant estate, such as registries and services.
    /// </summary>
    public interface ISystemEnvironment
    {
        /// <summary>
        /// Local AD DNS host name assigned to the computer on which the SEC or Migration Agent runs.
        /// </summary>
        string ComputerName { get; }

        /// <summary>
        /// Find out the connection string stored in the registry.
        /// </summary>
        string GetConnectionString();

        /// <summary>
        /// Validate if a service is installed.
        /// </summary>
        /// <param name="serviceName">Name of the service to check for.</param>
        /// <return>True if service is installed, false if not.</return>
        bool IsServiceInstalled(string serviceName);

        /// <summary>
        /// Validate if the registered SQL instance is a local one.
        /// </summary>
        /// <return>True if database is local, false if not.</return>
        bool IsDbLocalInstance();

        /// <summary>
        /// Validate that network settings are present and accessible.
        /// </summary>
        /// <return>True if network settings are present and endpoint accessible, false if not.</return>
        bool IsNetworkAvailable();

        /// <summary>
        /// Validate that sybase db port, service port, database name, database path and database file are
        /// present in the registry.
        /// </summary>
        /// <return>True if checks should be ignored, false if not.</return>
        bool IgnoreStartupChecks();

        /// <summary>
        /// Returns true if Evtenia Agent is installed
        /// </summary>
        bool IsAgentInstalled();

        /// <summary>
        /// Gets value of CmtCentralInstallCustomParameters instllation parameter
        /// </summary>
        string GetCentralInstallerCustomParameters();

        /// <summary>
        /// Gets value if CmtCentralInstallerDebugMode installation parameter is enabled
        /// </summary>
        bool CentralInstallerDebugMode();
    }
}
