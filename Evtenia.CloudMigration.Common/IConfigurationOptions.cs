using System;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Provide interface for configuration options for migration agent.
    /// </summary>
    public interface IConfigurationOptions
    {
        /// <summary>
        /// Gets a value indicating whether the tool should continue to execute if account clean up fails.
        /// </summary>
        /// <value>True if remaining steps should execute if account clean up fails. False if they should not execute.</value>
        bool IgnoreAccountCleanUpFailure { get; }

        /// <summary>
        /// Gets the number of days from the instantiation of the Bootstrapper after which it will deem itself expired. 
        /// </summary>
        /// <value>The number of days.</value>
        int BootstrapperLifetimeInDays { get; }

        /// <summary>
        /// Gets a value indicating whether signature checks on the Bootstrapper should be ignored.
        /// </summary>
        /// <value>True if signature checks are ignored, false if not.</value>
        bool IgnoreBootstrapperSignatureChecks { get; }

        /// <summary>
        /// Gets a value indicating whether checksum on the Bootstrapper should be ignored.
        /// </summary>
        /// <value>True if checksum is ignored, false if not.</value>
        bool IgnoreBootstrapperChecksum { get; }

        /// <summary>
        /// Gets a value indicating whether to enforce HTTPS checking.
        /// </summary>
        /// <value>True if check is enforced, false if not.</value>
        bool EnforceHttpsCheck { get; }

        /// <summary>
        /// Gets a value indicating whether product feedback is enabled.
        /// </summary>
        /// <value>True if feedback is enabled, false if not.</value>
        bool EnableProductFeedback { get; }

        /// <summary>
        /// Gets a value indicating whether to log feedback to file.
        /// </summary>
        /// <value>True if logging to file is enabled, false if not.</value>
        bool LogFeedbackToFile { get; }

        /// <summary>
        /// Gets the number of retries to use when failing to connect to the Database.
        /// </summary>
        int NumberOfDatabaseCallRetries { get; }

        /// <summary>
        /// Gets the interval between the Database retries, in milliseconds.
        /// </summary>
        int DatabaseCallRetryIntervalInMilliseconds { get; }

        /// <summary>
        /// Gets the interval after which a pending migration state will be converted to
        /// migration failed.
        /// </summary>
        /// <value>The interval in minutes.</value>
        int MigrationPendingTimeoutInMinutes { get; }

        /// <summary>
        /// Gets the interval after which a pending migration state will be converted to
        /// migration failed when the endpoint is offline.
        /// </summary>
        /// <value>The interval in minutes.</value>
        int PendingTimeoutOfflineInMinutes { get; }

        /// <summary>
        /// Gets the interval after which an in-cloud state will be converted to
        /// migration failed according to Cloud's information. 
        /// </summary>
        /// <value>The interval in minutes.</value>
        int CriticalErrorTimeoutInMinutes { get; }

        /// <summary>
        /// Gets the interval after which a migrating state will be converted to
        /// installation timed out.
        /// </summary>
        /// <value>The interval in minutes.</value>
        int MigratingTimeoutInMinutes { get; }

        /// <summary>
        /// Gets the timeout in minutes for a "migrating" endpoint that goes offline.
        /// After this interval its state will be converted to "Unknown".
        /// </summary>
        int UnknownStateTimeoutInMinutes { get; }

        /// <summary>
        /// Gets the interval used to obtain the migration status of all endpoints.
        /// </summary>
        /// <value>The interval in seconds.</value>
        int MigrationStateRefreshIntervalInSeconds { get; }

        /// <summary>
        /// Gets the interval used to verify the Cloud session is still active.
        /// </summary>
        /// <value>The interval in seconds.</value>
        int CloudSessionKeepAliveIntervalInSeconds { get; }

        /// <summary>
        /// Gets the interval used to obtain the Cloud migration status of all
        /// endpoints.
        /// </summary>
        /// <value>The interval in seconds.</value>
        int CloudDataRefreshIntervalInSeconds { get; }

        /// <summary>
        /// Gets the interval used to obtain a full refresh of the Cloud migration status of all endpoints.
        /// </summary>
        /// <value>The interval in minutes.</value>
        int CloudDataFullRefreshIntervalInMinutes { get; }

        /// <summary>
        /// Gets the allowance to adjust the Cloud error status timeout.
        /// </summary>
        /// <value>The time in minutes.</value>
        int CloudErrorLatencyAllowanceInMinutes { get; }

        /// <summary>
        /// Gets the interval used to check if there are new versions of the migration
        /// agent.
        /// </summary>
        /// <value>The interval in seconds.</value>
        int VersionCheckIntervalInSeconds { get; }

        /// <summary>
        /// Gets the interval used to refresh the current status of migration agent and
        /// bootstrapper.
        /// </summary>
        /// <value>The interval in seconds.</value>
        int AgentStatusRefreshIntervalInSeconds { get; }

        /// <summary>
        /// Gets the timeout in minutes for a session when user is inactive.
        /// Before expiration an extension dialog is shown.
        /// </summary>
        int SessionTimeoutMinutes { get; }

        /// <summary>
        /// Gets the Evtenia Cloud URL.
        /// </summary>
        Uri CloudUrl { get; }

        /// <summary>
        /// Gets the metadata URL.
        /// </summary>
        Uri MetadataUrl { get; }

        /// <summary>
        /// Gets the URL to reach the rules that should be applied in Cloud.
        /// </summary>
        Uri RulesMetadataUrl { get; }

        /// <summary>
        /// Gets the maximum text length in kBs.
        /// </summary>
        int MaxTextualContentLengthInKiloBytes { get; }

        /// <summary>
        /// Gets the maximum binary data length in kBs.
        /// </summary>
        int MaxBinaryContentLengthInKilobytes { get; }

        /// <summary> 
        /// Gets the interval used to refresh the form after a click (user input)
        /// </summary>
        /// <value>The interval in seconds.</value>
        int ClickRefreshIntervalInSeconds { get; }

        /// <summary>
        /// Get whether the ADSync rule generators should be suppressed or not. If value is true, rule generation
        /// for ADSync not configured and ADSync disabled will be skipped
        /// </summary>
        bool SuppressAdSyncRuleAssessment { get; }

        /// <summary>
        /// Gets a value which indicates at what granularity endpoints may be excluded or included 
        /// </summary>
        CidRuleLevel CidRuleLevel { get; }

        /// <summary>
        /// Domain name for Cloud certificate verification
        /// </summary>
        string CloudCertificateDomainName { get; }

        /// <summary>
        /// Flag to skip name pinning in certificate validation process
        /// This should only be used for testing
        /// </summary>
        bool SkipNamePinning { get; }

        /// <summary>
        /// Flag to disable whitelist check for migration agent file names.
        /// This should only be used for testing
        /// </summary>
        bool DisableMigrationAgentCertificatePartialNameCheck { get; }

        /// <summary>
        /// Bootstrapper common name in Authentic-EVTENIA-CM certificate
        /// </summary>
        string BootstrapperCertificatePartialName { get; }

        /// <summary>
        /// Flag to disable whitelist check for bootstrapper file names.
        /// This should only be used for testing
        /// </summary>
        bool DisableBootstrapperCertificatePartialNameCheck { get; }

        /// <summary>
        /// Migration agent common name
        /// </summary>
        string MigrationAgentCertificatePartialName { get; }

        /// <summary>
        /// Flag to skip signature check for migration agent
        /// </summary>
        bool IgnoreMigrationAgentSignatureCheck { get; }

        /// <summary>
        /// Endpoints will be considered dormant from a given time. This value will defines how far that is.
        /// </summary>
        int DormantThresholdDays { get; }

        /// <summary>
        /// Gets the interval after which clean-up for a pending package kicks in. Pending packages are ones
        /// that haven't yet been picked up by an endpoint.
        /// </summary>
        int PendingPackageTimeoutHours { get; }

        /// <summary>
        /// Gets the Summary Email Logging Server URL.
        /// </summary>
        string FeedbackUrl { get; }

    }
}
