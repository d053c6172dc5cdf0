namespace Evtenia.CloudMigration.Gui.ViewModel
{
    /// <summary>
    /// Defines the AuthenticationState.
    /// </summary>
    public enum AuthenticationState
    {
        /// <summary>
        /// No Authentication occurred
        /// </summary>
        FirstTime,

        /// <summary>
        /// Able to select basic authentication
        /// </summary>
        Basic,

        /// <summary>
        /// Using token for first time
        /// </summary>
        Token,

        /// <summary>
        /// Second time user authenticating during session
        /// </summary>
        SecondTime,

        /// <summary>
        /// Authentication cycle started when authenticated as basic
        /// </summary>
        Authenticate
    }

    /// <summary>
    /// Defines the CentralLicenseState.
    /// </summary>
    public enum CentralLicenseState
    {
        /// <summary>
        /// Licensing state not determined
        /// </summary>
        FirstTime,

        /// <summary>
        /// Licensing state was different from last user authentication
        /// </summary>
        Changing,

        /// <summary>
        /// Licensing state was as the last one
        /// </summary>
        NotChanging
    }

    /// <summary>
    /// Defines the DiagnosticCode.
    /// </summary>
    internal enum DiagnosticCode
    {
        /// <summary>
        /// Ok.
        /// </summary>
        Ok = 0,

        /// <summary>
        /// Cloud assessment data could not be downloaded.
        /// </summary>
        CloudAssessmentDataDownloadProblem = 1,

        /// <summary>
        /// Cloud assessment data is possibly out of date.
        /// </summary>
        CloudAssessmentDataPossiblyOutOfDate = 2,

        /// <summary>
        /// Cloud endpoint data could not be downloaded.
        /// </summary>
        CloudEndpointDataDownloadProblem = 3,

        /// <summary>
        /// Cloud endpoint data is possibly out of date.
        /// </summary>
        CloudEndpointDataPossiblyOutOfDate = 4,

        /// <summary>
        /// Insufficient permissions to migrate.
        /// </summary>
        InsufficientPermissionsToMigrate = 5,

        /// <summary>
        /// Host environment problem.
        /// </summary>
        HostEnvironmentProblem = 1000,

        /// <summary>
        /// Disconnected from central.
        /// </summary>
        DisconnectedFromCentral = 1001
    }

    /// <summary>
    /// The grid's status filters. DetailedViewAttribute uses Null as the default for HideInFilter,
    /// meaning no filter was named.
    /// </summary>
    public enum EndpointStateFilter
    {
        /// <summary>
        /// All.
        /// </summary>
        All,

        /// <summary>
        /// Not Ready.
        /// </summary>
        NotReady,

        /// <summary>
        /// Ready.
        /// </summary>
        Ready,

        /// <summary>
        /// Selected.
        /// </summary>
        Selected,

        /// <summary>
        /// Error.
        /// </summary>
        Error,

        /// <summary>
        /// Migrating.
        /// </summary>
        Migrating,

        /// <summary>
        /// Migrated.
        /// </summary>
        Migrated,

        /// <summary>
        /// Null.
        /// </summary>
        Null
    }

    /// <summary>
    /// Defines the PackageDeploymentStatus.
    /// </summary>
    public enum PackageDeploymentStatus
    {
        /// <summary>
        /// Success.
        /// </summary>
        Success,

        /// <summary>
        /// OutOfDate.
        /// </summary>
        OutOfDate,

        /// <summary>
        /// NotRunning.
        /// </summary>
        NotRunning,

        /// <summary>
        /// Error.
        /// </summary>
        Error,

        /// <summary>
        /// UnknownError.
        /// </summary>
        UnknownError,

        /// <summary>
        /// Undefined.
        /// </summary>
        Undefined
    }

    /// <summary>
    /// Defines the RuleSetPresentation.
    /// </summary>
    public enum RuleSetPresentation
    {
        /// <summary>
        /// Display rule set errors
        /// </summary>
        Errors,

        /// <summary>
        /// Display not cloud ready reasons
        /// </summary>
        NotCloudReadyReasons,

        /// <summary>
        /// Display not cloud ready reasons and remediations
        /// </summary>
        NotCloudReadyReasonsAndRemediations
    }

    /// <summary>
    /// Defines the RuleSeverityIcon.
    /// </summary>
    public enum RuleSeverityIcon
    {
        /// <summary>
        /// Null or not defined.
        /// </summary>
        Null,

        /// <summary>
        /// Selected.
        /// </summary>
        Selected,

        /// <summary>
        /// Ready.
        /// </summary>
        Ready,

        /// <summary>
        /// Fixable.
        /// </summary>
        Fixable,

        /// <summary>
        /// Blocked.
        /// </summary>
        Blocked,

        /// <summary>
        /// Excluded.
        /// </summary>
        Excluded,

        /// <summary>
        /// Pending.
        /// </summary>
        Pending,

        /// <summary>
        /// Migrating.
        /// </summary>
        Migrating,

        /// <summary>
        /// Error.
        /// </summary>
        Error,

        /// <summary>
        /// Cloud Error.
        /// </summary>
        CloudError,

        /// <summary>
        /// Cloud Critical Error.
        /// </summary>
        CloudCriticalError,

        /// <summary>
        /// Endpoint state: Migrated.
        /// </summary>
        Migrated,
    }

    /// <summary>
    /// Warnings the view model raises about its own state, shown through the same warning box as
    /// the DiagnosticCode values.
    /// </summary>
    internal enum WarningState
    {
        /// <summary>
        /// The rule set could not be downloaded at login; shares the assessment data download
        /// problem code and text.
        /// </summary>
        ManualRuleSetDownloadNeeded = DiagnosticCode.CloudAssessmentDataDownloadProblem,

        /// <summary>
        /// Working without a Central session. Below HostEnvironmentProblem, so only an explicit
        /// clear removes it.
        /// </summary>
        BasicAssessmentMode = 6
    }
}
