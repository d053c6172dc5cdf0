using System;
using System.Diagnostics.CodeAnalysis;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Migration agent result codes
    /// </summary>
    public enum MigrationAgentError
    {
        /// <summary>
        /// Successful migration agent execution
        /// </summary>
        Success = 0,

        /// <summary>
        /// Failure while parsing command line parameters such as PipeServerName
        /// </summary>
        ParameterParsingFailed = 1,

        /// <summary>
        /// Missing or invalid parameters
        /// </summary>
        ParameterValidationFailed = 2,

        /// <summary>
        /// Another instance of the migration agent is currently running
        /// This error appears when a migration is started while another is still in progress
        /// </summary>
        AnotherAgentInstanceDetected = 3,

        /// <summary>
        /// Abort request file found in the package folder
        /// </summary>
        AbortRequestSignalDetected = 4,

        /// <summary>
        /// Unexpected error during migration agent execution
        /// </summary>
        UnexpectedError = 5,

        /// <summary>
        /// Unhandled exception during migration agent execution
        /// </summary>
        UnexpectedException = 6,

        /// <summary>
        /// Factory method failed
        /// </summary>
        FactoryMethodFailed = 7,

        /// <summary>
        /// Failure while replicating the source package to local folder
        /// </summary>
        SourcePackageReplicationFailed = 8,

        /// <summary>
        /// Failure while verifying package prepared for deployment to endpoints 
        /// </summary>
        LocalPackageVerificationFailed = 9,

        /// <summary>
        /// Failure while creating package prepared for deployment to endpoints 
        /// </summary>
        PackageReplicationFailed = 10,

        /// <summary>
        /// Failure while running the migration cleanup tool
        /// </summary>
        CidCleanupFailed = 11,

        /// <summary>
        /// Failure while running the Central Installer
        /// </summary>
        CidDeployFailed = 12,

        /// <summary>
        /// General error while preparing the package for deployment to endpoints
        /// </summary>
        PackagePreparationFailed = 13,

        /// <summary>
        /// Failure while verifying source package
        /// </summary>
        SourcePackageVerificationFailed = 14,

        /// <summary>
        /// Migration Agent did not progress far enough to record any result.
        /// The Tool "Tsunami" always reads its own exit code. Therefore more than 1 byte is used.
        /// </summary>
        NotRun = 9999,

        /// <summary>
        /// The migration agent executable is not signed by the expected certificate, so it was not run.
        /// Set by the tool itself, never returned by the agent.
        /// </summary>
        MigrationAgentInvalidSigningCertificate = 10000
    }

    /// <summary>
    /// Rule sets used to inspect SEC Database content.
    /// </summary>
    public enum RuleSet
    {
        /// <summary>
        /// This rule set inspects the Evtenia Management Endpoint attributes 
        /// looking for features installed and active. 
        /// </summary>
        UnsupportedActiveFeatures = 1,
        
        /// <summary>
        /// This rule set inspects the Evtenia Management Endpoint attributes 
        /// looking for registered operating systems.
        /// </summary>
        UnsupportedOperatingSystems = 2,
        
        /// <summary>
        /// This rule set inspects the Evtenia Management Endpoint attributes 
        /// looking for installed server roles.
        /// </summary>
        UnsupportedServerRoles = 3,
        
        /// <summary>
        /// This rule set inspects the Evtenia Management Endpoint attributes 
        /// looking for installed Evtenia Anti-Virus software versions.
        /// </summary>
        UnsupportedSavVersions = 4,
        
        /// <summary>
        /// This rule set inspects the Evtenia Management Endpoint attributes 
        /// looking for installed update locations and the network they are located in.
        /// </summary>
        UpdateLocations = 5,
        
        /// <summary>
        /// This rule set inspects the Evtenia Management Endpoint attributes 
        /// looking for Active Directory synchronization settings.
        /// </summary>
        UnsupportedAdSettings = 6,

        /// <summary>
        /// This rule set inspects the Evtenia Management Endpoint attributes 
        /// looking for other aspects such as administrative exclusions, etc.
        /// </summary>
        MiscellaneousRules = 7,

        /// <summary>
        /// This rule set inspects the Evtenia Management Endpoint attributes 
        /// looking for unsupported platforms.
        /// </summary>
        UnsupportedPlatforms = 8,

        /// <summary>
        /// This rule set inspects the Evtenia Management Endpoint attributes 
        /// looking for unlicensed features.
        /// </summary>
        UnlicensedFeatures = 9,

        /// <summary>
        /// This rule set inspects the Evtenia Management Endpoint attributes 
        /// looking for Tamper Protection enabled features.
        /// </summary>
        ActiveTamperProtection = 10,

        /// <summary>
        /// This rule set inspects the Evtenia Management Endpoint attributes 
        /// looking for locked policies
        /// </summary>
        PolicySettings = 11,

        /// <summary>
        /// This rule set inspects the Evtenia Management Endpoint attributes 
        /// looking for reboot required flag.
        /// </summary>
        RebootRequired = 12,

        /// <summary>
        /// This rule set inspects the Evtenia Management Endpoint attributes 
        /// looking at undefined automatic reboot option.
        /// </summary>
        AutomaticReboot = 13,

        /// <summary>
        /// This rule set inspects the Evtenia Management Endpoint attributes 
        /// looking for reported endpoint errors.
        /// </summary>
        EnpointErrors = 14,

        /// <summary>
        /// This rule set inspects the Evtenia Management Endpoint attributes to identify whether all
        /// required features are installed or not.
        /// </summary>
        RequiredFeatures = 15,

        /// <summary>
        /// This rule set inspects not installed feature lists and not migrated feature lists
        /// and report not installed features based in preference
        /// </summary>
        UnsupportedInstalledFeatures = 101,

        /// <summary>
        /// This rule set inspects the Evtenia Management Endpoint attributes 
        /// looking for installed Evtenia Anti-Virus software versions for rollback.
        /// </summary>
        UnsupportedSavVersionsForRollback = 104,

        /// <summary>
        /// This rule set holds the rules reported by the cloud migration (GERM) checks,
        /// such as the naming rules listed in <see cref="GermRules"/>.
        /// </summary>
        GermRules = 105
    }

    /// <summary>
    /// Rule generation and consumption level. Subsequent
    /// levels replace earlier levels on a named basis.
    /// </summary>
    public enum RuleSeverity
    {
        /// <summary>
        /// A rule won't be generated or consumed
        /// </summary>
        None = 0,

        /// <summary>
        /// When an endpoint is not 100% ready for migration but the user accepts the migration,
        /// then generate a warning
        /// </summary>
        Warning = 1,

        /// <summary>
        /// When an endpoint is not 100% ready but might be migrated after performing a pre-defined remediation.
        /// The remediation should fix the issue permanently and might also fix other issues on the
        /// same endpoint indirectly.
        /// </summary>
        Fixable = 2,

        /// <summary>
        /// When an endpoint is not 100% ready but might be migrated after performing a pre-defined remediation.
        /// The remediation should provide a workaround or deal with the underlying symptoms, while the issue might persist.
        /// </summary>
        Unfixable = 3
    }

    /// <summary>
    /// Miscellaneous rule codes
    /// </summary>
    /// <remarks>
    /// Note: this must match the values in the table called CriterionValue,
    /// column CriterionValueCode
    /// </remarks>
    public enum MiscellaneousRule
    {
        /// <summary>
        /// Invalid or Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Endpoint administratively excluded
        /// </summary>
        AdministratorExclusion = 1
    }

    /// <summary>
    /// Update location rule codes
    /// </summary>
    /// <remarks>
    /// Note: this must match the values in the table called CriterionValue,
    /// column CriterionValueCode
    /// </remarks>
    public enum UpdateLocationRule
    {
        /// <summary>
        /// Invalid or Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Endpoint using a valid and unique update location as defined by the CID
        /// </summary>
        WebCid = 1,

        /// <summary>
        /// Endpoint using an unknown update location as defined by the CID
        /// </summary>
        LocalCid = 2
    }

    /// <summary>
    /// SEC Version rule codes
    /// </summary>
    /// <remarks>
    /// Note: this must match the values in the table called CriterionValue,
    /// column CriterionValueCode
    /// </remarks>
    public enum SavVersionRule
    {
        /// <summary>
        /// Invalid or Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Minimum S.A.V. Linux version supported
        /// </summary>
        MinimumVersionForLinux = 1,

        /// <summary>
        /// Minimum S.A.V. Macintosh version supported
        /// </summary>
        MinimumVersionForMac = 2,

        /// <summary>
        /// Minimum S.A.V. Unix version supported
        /// </summary>
        MinimumVersionForUnix = 3,

        /// <summary>
        /// Minimum S.A.V. Windows version supported
        /// </summary>
        MinimumVersionForWindows = 4
    }

    /// <summary>
    /// Criteria for not licensed
    /// </summary>
    /// <remarks>
    /// Note: this must match the values in the table called CriterionValue,
    /// column CriterionValueCode
    /// </remarks>
    public enum MissingLicenseRule
    {
        /// <summary>
        /// Invalid or Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Evtenia Cloud license
        /// </summary>
        CloudLicense = 1
    }

    /// <summary>
    /// String resource codes
    /// </summary>
    public enum StringResource
    {
        /// <summary>
        /// Default Criteria XML
        /// </summary>
        DefaultCriteriaXml,
        
        /// <summary>
        /// Criteria schema (*.xsd) file
        /// </summary>
        CriteriaSchemaXsd
    }

    /// <summary>
    /// Operating system codes
    /// </summary>
    [SuppressMessage(
        "StyleCop.CSharp.DocumentationRules",
        "SA1602:EnumerationItemsMustBeDocumented",
        Justification = "Reviewed. Suppression is OK here.")]
    public enum OperatingSystemCode
    {
        /// <summary>
        /// Only this member has an explicit value. Every later member takes the previous value plus
        /// one, so each number depends only on position. Other is also
        /// default(OperatingSystemCode), so an unset field or a zero read back shows as Other, not
        /// Unknown.
        /// </summary>
        Other = 0,
        /// <summary>
        /// Endpoint records expose the operating system as a plain int
        /// (ISecEndpoint.OperatingSystemCode), so each member's position is what ties a stored
        /// number to a name. Inserting, removing or reordering a member renumbers everything after
        /// it. For example, one new member placed here would turn WindowsServer2016 from 41 into
        /// 42.
        /// </summary>
        Windows95,
        Windows98,
        WindowsMe,
        WindowsNt,
        WindowsNtServer,
        Windows2000,
        Windows2000Server,
        WindowsXp,
        Windows2003,
        MacOs9,
        /// <summary>
        /// Names are used as they stand, including the lower-case first letter. Enum.ToString and
        /// Enum.Parse work on the declared name, so renaming a member keeps its number but changes
        /// its printed and parsed text.
        /// </summary>
        macOS,
        Windows9X,
        macOsUnix,
        /// <summary>
        /// Unknown is 14 and separate from Other (0). A check for an unrecognised system has to
        /// choose between one, the other, or both.
        /// </summary>
        Unknown,
        WindowsWorkstation,
        WindowsServer,
        WindowsVista,
        Windows2008Server,
        /// <summary>
        /// This member comes after Windows2008Server (18) and takes 19, so the list is not in
        /// release order. A range test such as "code &gt;= WindowsVista" (17) also matches this
        /// member, Linux (20) and the Unix variants, so it does not mean "Vista or newer".
        /// </summary>
        Windows2003Workstation,
        /// <summary>
        /// Linux (20) and Unix (21) are operating system codes here. PlatformGroup has its own
        /// Linux = 1 and Unix = 3, so casting between the two enums by number gives the wrong
        /// member.
        /// </summary>
        Linux,
        Unix,
        Solaris10Intel,
        Solaris10Sparc,
        Solaris9Sparc,
        Hpux1111Hppa,
        Hpux110Hppa,
        Hpux1123Itanium,
        Hpux1131Itanium,
        FreeBsd5Intel,
        FreeBsd5Amd64,
        FreeBsd6Intel,
        FreeBsd6Amd64,
        Windows7,
        Windows2008ServerR2,
        Windows8,
        WindowsServer2012,
        WindowsSmallBusinessServer2011,
        WindowsServer2012R2,
        Windows81,
        Windows10,
        /// <summary>
        /// This is the last member, with value 41. New codes go after it so existing numbers stay
        /// fixed. An int above 41 cast to this type becomes a value with no name: Enum.IsDefined
        /// returns false for it and ToString prints the bare number.
        /// </summary>
        WindowsServer2016
    }

    /// <summary>
    /// Persisted data type
    /// </summary>
    public enum PersistedDataType
    {
        /// <summary>
        /// Invalid or Unknown
        /// </summary>
        Unknown = 0,
        
        /// <summary>
        /// Rules as XML
        /// </summary>
        RulesXml = 1,
        
        /// <summary>
        /// Evtenia Migration Copilot license data
        /// </summary>
        LicenseData = 2,

        /// <summary>
        /// Last logged in account data
        /// </summary>
        LastLoggedInAccount = 3,
        
        /// <summary>
        /// Details about the Windows that was running the last time Central Installer was used
        /// </summary>
        WindowDetailsPersistence = 4,

        /// <summary>
        /// Reboot required after successful migration (Workstations)
        /// </summary>
        ForceWorkstationReboot = 5,

        /// <summary>
        /// Reboot required after successful migration (Servers)
        /// </summary>
        ForceServerReboot = 6,

        /// <summary>
        /// Data about the Bootstrapper itself (e.g. checksum)
        /// </summary>
        BootstrapperMetadata = 7,

        /// <summary>
        /// Data about submitted feedback records.
        /// </summary>
        FeedbackRecords = 8,

        /// <summary>
        /// Data indicating whether or not to include group paths in the migration lists.
        /// </summary>
        MigrateGroupPaths = 9,
        
        /// <summary>
        /// Info about RMS availability.
        /// </summary>
        RemoteSumAlerting = 10,

        /// <summary>
        /// Unique identifier of this installation, created once.
        /// </summary>
        EndpointId = 12,

        /// <summary>
        /// Any other data; the database key is given by the caller.
        /// </summary>
        Other = 13
    }

    /// <summary>
    /// Operating System Platform Group Name
    /// String value matched with platform matching name in EndpointOS table
    /// </summary>
    public enum PlatformGroup
    {
        /// <summary>
        /// Unknown or Invalid platform
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Linux platform
        /// </summary>
        Linux = 1,

        /// <summary>
        /// Mac platform
        /// </summary>
        Mac = 2,

        /// <summary>
        /// Unix platform
        /// </summary>
        Unix = 3,

        /// <summary>
        /// Windows platform
        /// </summary>
        Windows = 4,

        /// <summary>
        /// VMWare platform
        /// </summary>
        VmWare = 5
    }

    /// <summary>
    /// Reboot options as configured on server
    /// </summary>
    public enum RebootOption
    {
        /// <summary>
        /// Force reboot
        /// </summary>
        Force = 0,

        /// <summary>
        /// No reboot
        /// </summary>
        None = 1,

        /// <summary>
        /// User prompt on reboot
        /// </summary>
        Prompt = 2
    }

    /// <summary>
    /// Endpoint server roles
    /// </summary>
    /// <remarks>
    /// Note: this must match the values in the table called EndpointServerRole
    /// </remarks>
    public enum ServerRole
    {
        /// <summary>
        /// Unknown server role
        /// </summary>
        Unknown,

        /// <summary>
        /// Evtenia Enterprise Console
        /// </summary>
        SecServer,

        /// <summary>
        /// Software Update Manager
        /// </summary>
        Sum,

        /// <summary>
        /// Remote Management System Message Relay
        /// </summary>
        RmsMessageRelay
    }

    /// <summary>
    /// Tells Windows what to do while validating a given filename as a valid file against a policy
    /// </summary>
    internal enum StateAction : uint
    {
        /// <summary>
        /// Ignore
        /// </summary>
        Ignore = 0x00000000,

        /// <summary>
        /// Verify
        /// </summary>
        Verify = 0x00000001,

        /// <summary>
        /// Close
        /// </summary>
        Close = 0x00000002,

        /// <summary>
        /// Auto cache
        /// </summary>
        AutoCache = 0x00000003,

        /// <summary>
        /// Auto cache flush
        /// </summary>
        AutoCacheFlush = 0x00000004
    }

    /// <summary>
    /// Tells Windows whether to show the UI and whether to revert to accepting the file if online verification fails.
    /// </summary>
    internal enum UiContext : uint
    {
        /// <summary>
        /// Execute
        /// </summary>
        Execute = 0x00000000,

        /// <summary>
        /// Install
        /// </summary>
        Install = 0x00000001
    }

    /// <summary>
    /// Tells Windows what UI element to display for file acceptance
    /// </summary>
    internal enum UiChoice : uint
    {
        /// <summary>
        /// All
        /// </summary>
        All = 0x00000001,

        /// <summary>
        /// No UI
        /// </summary>
        NoUi = 0x00000002,

        /// <summary>
        /// No bad
        /// </summary>
        NoBad = 0x00000003,

        /// <summary>
        /// No good
        /// </summary>
        NoGood = 0x00000004
    }

    /// <summary>
    /// Tells Windows how much to trust providers and verify policy parameters
    /// </summary>
    [Flags]
    internal enum TrustProviderFlags : uint
    {
        /// <summary>
        /// Use IE trust
        /// </summary>
        UseIe4Trust = 0x00000001,

        /// <summary>
        /// No IE chain
        /// </summary>
        NoIe4Chain = 0x00000002,

        /// <summary>
        /// No policy usage
        /// </summary>
        NoPolicyUsage = 0x00000004,

        /// <summary>
        /// Revocation check none
        /// </summary>
        RevocationCheckNone = 0x00000010,

        /// <summary>
        /// Revocation check end cert
        /// </summary>
        RevocationCheckEndCert = 0x00000020,

        /// <summary>
        /// Revocation check chain
        /// </summary>
        RevocationCheckChain = 0x00000040,

        /// <summary>
        /// Revocation check chain exclude root
        /// </summary>
        RevocationCheckChainExcludeRoot = 0x00000080,

        /// <summary>
        /// Safer
        /// </summary>
        Safer = 0x00000100,

        /// <summary>
        /// Hash only
        /// </summary>
        HashOnly = 0x00000200,

        /// <summary>
        /// Use default OS version check
        /// </summary>
        UseDefaultOsVerCheck = 0x00000400,

        /// <summary>
        /// Lifetime signing
        /// </summary>
        LifetimeSigning = 0x00000800,

        /// <summary>
        /// Cache only URL retrieval
        /// </summary>
        CacheOnlyUrlRetrieval = 0x00001000 
    }

    /// <summary>
    /// Tells Windows what sort of verification information is waiting to be verified
    /// </summary>
    internal enum UnionChoice : uint
    {
        /// <summary>
        /// File
        /// </summary>
        File = 0x00000001,

        /// <summary>
        /// Catalog
        /// </summary>
        Catalog = 0x00000002,

        /// <summary>
        /// Blob
        /// </summary>
        Blob = 0x00000003,

        /// <summary>
        /// Signer
        /// </summary>
        Signer = 0x00000004,

        /// <summary>
        /// Cert
        /// </summary>
        Cert = 0x00000005
    }

    /// <summary>
    /// Tells Windows what kind of certificate revocation check it should carry out
    /// </summary>
    internal enum RevocationCheckFlags : uint
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Whole chain
        /// </summary>
        WholeChain = 1
    }

    /// <summary>
    /// SEC Version status codes
    /// </summary>
    /// <remarks>
    /// Note: this must match the values in the table called CriterionValue,
    /// column CriterionValueCode
    /// </remarks>
    public enum VersionStatus
    {
        /// <summary>
        /// Unknown status
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Not latest version
        /// </summary>
        NotLatest = 1,

        /// <summary>
        /// Latest version
        /// </summary>
        Latest = 2
    }
    /// <summary>
    /// Migration state of an endpoint.
    /// </summary>
    /// <remarks>
    /// Note: the values are stored in the database column MigrationState.
    /// </remarks>
    public enum EndpointMigrationState
    {
        /// <summary>
        /// No migration requested
        /// </summary>
        NotMigrating = 0,

        /// <summary>
        /// Selected for migration, waiting for the endpoint to pick up the package
        /// </summary>
        Pending = 1,

        /// <summary>
        /// Migration running on the endpoint
        /// </summary>
        Migrating = 2,

        /// <summary>
        /// Migrated and managed by Central
        /// </summary>
        Migrated = 3,

        /// <summary>
        /// Migrated, but Central reports errors
        /// </summary>
        MigratedWithErrors = 4,

        /// <summary>
        /// Available in Central, but Central reports critical errors
        /// </summary>
        CloudAvailableWithErrors = 5,

        /// <summary>
        /// Pending for too long while the endpoint is online
        /// </summary>
        PendingTimeout = 6,

        /// <summary>
        /// Pending for too long while the endpoint is offline
        /// </summary>
        PendingTimeoutOffline = 7,

        /// <summary>
        /// Migrating for too long
        /// </summary>
        MigratingTimeout = 8,

        /// <summary>
        /// Migration rolled back on the endpoint
        /// </summary>
        RolledBack = 9,

        /// <summary>
        /// Migration rejected by the endpoint
        /// </summary>
        Rejected = 10,

        /// <summary>
        /// The endpoint reported an error
        /// </summary>
        EndpointError = 11
    }

    /// <summary>
    /// Endpoint features
    /// </summary>
    /// <remarks>
    /// Note: the values are the Central feature numbers
    /// </remarks>
    public enum EndpointFeature
    {
        /// <summary>
        /// Invalid or Unknown
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// No feature
        /// </summary>
        Nil = 0,

        /// <summary>
        /// Anti-Virus
        /// </summary>
        AntiVirus = 1,

        /// <summary>
        /// Update
        /// </summary>
        Update = 2,

        /// <summary>
        /// Tamper Protection
        /// </summary>
        TamperProtection = 3,

        /// <summary>
        /// Patch
        /// </summary>
        Patch = 4,

        /// <summary>
        /// Firewall
        /// </summary>
        Firewall = 5
    }

    /// <summary>
    /// Level of update location (CID) rules applied
    /// </summary>
    public enum CidRuleLevel
    {
        /// <summary>
        /// All update locations
        /// </summary>
        AllLocations = 0,

        /// <summary>
        /// Local update locations on the local host
        /// </summary>
        LocalLocationsOnLocalHost = 1,

        /// <summary>
        /// Default local share on the local host
        /// </summary>
        DefaultLocalShareOnLocalHost = 2,

        /// <summary>
        /// No CID
        /// </summary>
        Cidfree = 3
    }

    /// <summary>
    /// How an object is treated by filtering
    /// </summary>
    public enum FilterBehaviour
    {
        /// <summary>
        /// The filter criteria decide
        /// </summary>
        Filtered = 0,

        /// <summary>
        /// Always shown
        /// </summary>
        Show = 1,

        /// <summary>
        /// Always hidden
        /// </summary>
        Hide = 2
    }

    /// <summary>
    /// Rule used to match a SEC endpoint with a cloud endpoint
    /// </summary>
    public enum EndpointMatchingRule
    {
        /// <summary>
        /// By identity tag (cloud machine id)
        /// </summary>
        ByIdentityTag = 0,

        /// <summary>
        /// By name and domain name
        /// </summary>
        ByNameAndDomain = 1
    }

    /// <summary>
    /// Rule codes of the <see cref="RuleSet.GermRules"/> rule set
    /// </summary>
    public enum GermRules
    {
        /// <summary>
        /// Invalid or Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Endpoint name contents not supported
        /// </summary>
        NamingContents = 1,

        /// <summary>
        /// Endpoint naming attribute not supported
        /// </summary>
        NamingAttribute = 2
    }

    /// <summary>
    /// Update rule codes
    /// </summary>
    public enum Update
    {
        /// <summary>
        /// Invalid or Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Primary update location not supported
        /// </summary>
        UnsupportedPrimaryUpdateLocation = 1,

        /// <summary>
        /// Primary update location differs from the expected one
        /// </summary>
        PrimaryUpdateLocationMismatch = 2
    }

    /// <summary>
    /// Assemblies holding embedded resources
    /// </summary>
    [SuppressMessage(
        "StyleCop.CSharp.NamingRules",
        "SA1300:ElementMustBeginWithUpperCaseLetter",
        Justification = "Assembly name.")]
    public enum CmtAssembly
    {
        /// <summary>
        /// Evtenia.CloudMigration.Rules
        /// </summary>
        Rules,

        /// <summary>
        /// cmtgui (the GUI)
        /// </summary>
        cmtgui
    }
}
