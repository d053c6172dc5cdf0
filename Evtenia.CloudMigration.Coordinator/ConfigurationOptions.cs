/*
 * Builds the coordinator's settings from constructor arguments, then, unless told not to, replaces
 * every one with a value looked up by name in the application's appSettings or, failing that, in a
 * value under an HKEY_LOCAL_MACHINE registry key. Raw text passes through one of three helpers
 * that parse and range-check integers, booleans and http/https URIs, falling back to the class's
 * default constant when the text is missing, malformed or out of range. The four certificate-name
 * and feedback strings are taken as found. All properties have private setters, so the values are
 * fixed once the constructor returns.
 */
using System;
using System.Configuration;
using log4net;
using Microsoft.Win32;
using Evtenia.CloudMigration.Common;

namespace Evtenia.CloudMigration.Coordinator
{
    /// <summary>
    /// Applies configuration from the config file or registry, if present, to the properties. The defaults are used if
    /// the config setting is missing or corrupt
    /// </summary>
    public class ConfigurationOptions : IConfigurationOptions
    {
        /// <summary>
        /// Relative path under HKEY_LOCAL_MACHINE that GetMtcRegistryValueString opens; it is
        /// consulted only for names the config file's appSettings do not define.
        /// </summary>
        private const string MtcKeyPath = "SOFTWARE\\Evtenia\\EE\\Management Tools\\MTC";

        /// <summary>
        /// The Default constants serve twice: as the constructor's parameter defaults and as the
        /// fallback OverrideWithConfigFileValues uses for a missing, unparsable or out-of-range
        /// setting, so changing one constant changes both paths.
        /// </summary>
        private const int DefaultBootstrapperLifetimeInDays = 80;
        private const bool DefaultIgnoreBoostrapperSignatureChecks = false;
        private const bool DefaultIgnoreBoostrapperChecksum = false;
        private const bool DefaultIgnoreAccountCleanUpFailure = false;
        private const bool DefaultEnforceHttpsCheck = true;

        private const bool DefaultEnableProductFeedback = true;
        private const bool DefaultLogFeedbackToFile = false;

        private const int DefaultNumberOfDatabaseCallRetries = 5;
        private const int DefaultDatabaseCallRetryIntervalInMilliseconds = 500;

        /// <summary>
        /// Timeouts are written as hours times 60, e.g. 2 * 60 gives 120 minutes, and 24 * 60 gives
        /// 1440 minutes, one day.
        /// </summary>
        private const int DefaultPendingTimeoutInMinutes = 2 * 60;
        private const int DefaultPendingTimeoutOfflineInMinutes = 24 * 60;
        private const int DefaultMigratingTimeoutInMinutes = 3 * 60;
        private const int DefaultUnknownStateTimeoutInMinutes = 10;
        private const int DefaultCriticalErrorTimeoutInMinutes = 24 * 60;

        /// <summary>
        /// Refresh intervals in seconds; a configured value is accepted from 0 up to 100000, the
        /// upper bound OverrideWithConfigFileValues takes from
        /// DefaultMaxBinaryContentLengthInKilobytes.
        /// </summary>
        private const int DefaultMigrationStateRefreshIntervalInSeconds = 51;
        private const int DefaultCloudDataRefreshIntervalInSeconds = 61;
        private const int DefaultCloudDataFullRefreshIntervalInMinutes = 30;
        private const int DefaultVersionCheckIntervalInSeconds = 250; // roughly two per 10 min
        
        private const int DefaultAgentStatusRefreshIntervalInSeconds = 60;  
        
        private const int DefaultCloudSessionKeepAliveIntervalInSeconds = 30;

        /// <summary>
        /// Content size caps in kilobytes that the factory passes to CentralSessionHandler;
        /// configured values must lie between 1 and 1000000.
        /// </summary>
        private const int DefaultMaxTextualContentLengthInKiloBytes = 10000;
        private const int DefaultMaxBinaryContentLengthInKilobytes = 100000;

        /// <summary>
        /// The constructor turns these URL strings into Uri objects with new Uri, while the
        /// override path validates configured text through CorrectUriValue instead.
        /// </summary>
        private const string DefaultCloudUrl = "https://central.vendor.example";

        private const string DefaultMetadataUrl          = "https://downloads.vendor.example/version/CMT_version.json ";
        private const string DefaultRulesMetadataUrl     = "https://downloads.vendor.example/tools/migration/cmt_rules2_thin.xml";

        private const int DefaultClickRefreshIntervalInSeconds = 2;

        private const bool DefaultSuppressAdSyncRuleAssessment = false;
        private const CidRuleLevel DefaultCidRuleLevel = CidRuleLevel.LocalLocationsOnLocalHost;

        private const int DefaultCloudErrorLatencyAllowanceInMinutes = 30;

        private const string DefaultCloudCertificateDomainName = "vendor.example";
        private const bool DefaultDisableCloudCertificateDomainNameCheck = false;

        private const string DefaultBootstrapperCertificatePartialName = "evtenia";
        private const bool DefaultDisableBootstrapperCertificatePartialNameCheck = false;

        private const string DefaultMigrationAgentCertificatePartialName = "evtenia";
        private const bool DefaultDisableMigrationAgentCertificatePartialNameCheck = false;
        private const bool DefaultIgnoreMigrationAgentSignatureCheck = false;

        /// <summary>
        /// These thresholds have their own narrower ranges when read from configuration: at least 1
        /// day, and 1 to 72 hours.
        /// </summary>
        private const int DefaultDormantThresholdDays = 30;
        private const int DefaultPendingPackageTimeoutHours = 4;

        private const int DefaultSessionTimeoutMinutes = 24 * 60;

        /// <summary>
        /// Kept as a string rather than a Uri, so neither the constructor nor the override path
        /// checks its format.
        /// </summary>
        private const string DefaultFeedbackUrl = "http://updates.vendor.example/mtc";

        /// <summary>
        /// Assigns every property from its argument, then, when overrideWithConfigFileSettings is
        /// true, reassigns all of them from configuration; a setting absent from both sources then
        /// falls back to the class constant, not to the argument passed here. Calling new
        /// ConfigurationOptions(false) yields exactly the given arguments with no config file or
        /// registry access.
        /// </summary>
        public ConfigurationOptions(
            bool overrideWithConfigFileSettings = true,
            bool enableProductFeedback = DefaultEnableProductFeedback,
            bool logFeedbackToFile = DefaultLogFeedbackToFile,
            int bootstrapperLifetimeInDays = DefaultBootstrapperLifetimeInDays,
            bool ignoreBootstrapperSignatureChecks = DefaultIgnoreBoostrapperSignatureChecks,
            bool ignoreBootstrapperChecksum = DefaultIgnoreBoostrapperChecksum,
            int numberOfDatabaseCallRetries = DefaultNumberOfDatabaseCallRetries,
            int databaseCallRetryIntervalInMilliseconds = DefaultDatabaseCallRetryIntervalInMilliseconds,
            int pendingTimeoutInMinutes = DefaultPendingTimeoutInMinutes,
            int pendingTimeoutOfflineInMinutes = DefaultPendingTimeoutOfflineInMinutes,
            int migratingTimeoutInMinutes = DefaultMigratingTimeoutInMinutes,
            int criticalErrorTimeoutInMinutes = DefaultCriticalErrorTimeoutInMinutes,
            int migrationStateRefreshIntervalInSeconds = DefaultMigrationStateRefreshIntervalInSeconds,
            int cloudDataRefreshIntervalInSeconds = DefaultCloudDataRefreshIntervalInSeconds,
            int cloudDataFullRefreshIntervalInMinutes = DefaultCloudDataFullRefreshIntervalInMinutes,
            int versionCheckIntervalInSeconds = DefaultVersionCheckIntervalInSeconds,
            int cloudSessionKeepAliveIntervalInSeconds = DefaultCloudSessionKeepAliveIntervalInSeconds,
            int maxTextualContentLengthInKiloBytes = DefaultMaxTextualContentLengthInKiloBytes,
            int maxBinaryContentLengthInKilobytes = DefaultMaxBinaryContentLengthInKilobytes,
            int cloudErrorLatencyAllowanceInMinutes = DefaultCloudErrorLatencyAllowanceInMinutes,
            string cloudUrl = DefaultCloudUrl,
            string metadataUrl = DefaultMetadataUrl,
            string rulesMetadataUrl = DefaultRulesMetadataUrl,
            int clickRefreshIntervalInSeconds = DefaultClickRefreshIntervalInSeconds,
            int unknownStateTimeoutInMinutes = DefaultUnknownStateTimeoutInMinutes,
            bool suppressAdSyncRuleAssessment = DefaultSuppressAdSyncRuleAssessment,
            bool ignoreAccountCleanUpFailure = DefaultIgnoreAccountCleanUpFailure,
            CidRuleLevel cidRuleLevel = DefaultCidRuleLevel,
            string cloudCertificateDomainName = DefaultCloudCertificateDomainName,
            bool disableCloudCertificateDomainNameCheck = DefaultDisableCloudCertificateDomainNameCheck,
            string bootstrapperCertificatePartialName = DefaultBootstrapperCertificatePartialName,
            bool disableBootstrapperCertificatePartialNameCheck = DefaultDisableBootstrapperCertificatePartialNameCheck,
            string migrationAgentCertificatePartialName = DefaultMigrationAgentCertificatePartialName,
            bool disableMigrationAgentCertificatePartialNameCheck = DefaultDisableMigrationAgentCertificatePartialNameCheck,
            bool ignoreMigrationAgentSignatureCheck = DefaultIgnoreMigrationAgentSignatureCheck,
            bool enforceHttpsCheck = DefaultEnforceHttpsCheck,
            int dormantThresholdDays = DefaultDormantThresholdDays,
            int pendingPackageTimeoutHours = DefaultPendingPackageTimeoutHours,
            int agentStatusRefreshIntervalSeconds = DefaultAgentStatusRefreshIntervalInSeconds,
            int sessionTimeoutMinutes = DefaultSessionTimeoutMinutes,
            string feedbackUrl = DefaultFeedbackUrl
        )
        {
            CidRuleLevel = cidRuleLevel;
            SuppressAdSyncRuleAssessment = suppressAdSyncRuleAssessment;
            UnknownStateTimeoutInMinutes = unknownStateTimeoutInMinutes;
            MigrationPendingTimeoutInMinutes = pendingTimeoutInMinutes;
            PendingTimeoutOfflineInMinutes = pendingTimeoutOfflineInMinutes;
            ClickRefreshIntervalInSeconds = clickRefreshIntervalInSeconds;
            MaxBinaryContentLengthInKilobytes = maxBinaryContentLengthInKilobytes;
            MaxTextualContentLengthInKiloBytes = maxTextualContentLengthInKiloBytes;

            NumberOfDatabaseCallRetries = numberOfDatabaseCallRetries;
            DatabaseCallRetryIntervalInMilliseconds = databaseCallRetryIntervalInMilliseconds;

            MigrationStateRefreshIntervalInSeconds = migrationStateRefreshIntervalInSeconds;
            CloudDataRefreshIntervalInSeconds = cloudDataRefreshIntervalInSeconds;
            CloudDataFullRefreshIntervalInMinutes = cloudDataFullRefreshIntervalInMinutes;
            VersionCheckIntervalInSeconds = versionCheckIntervalInSeconds;
            CloudSessionKeepAliveIntervalInSeconds = cloudSessionKeepAliveIntervalInSeconds;
            CloudErrorLatencyAllowanceInMinutes = cloudErrorLatencyAllowanceInMinutes;

            SessionTimeoutMinutes = sessionTimeoutMinutes;

            MigrationPendingTimeoutInMinutes = pendingTimeoutInMinutes;
            MigratingTimeoutInMinutes = migratingTimeoutInMinutes;
            CriticalErrorTimeoutInMinutes = criticalErrorTimeoutInMinutes;

            LogFeedbackToFile = logFeedbackToFile;
            EnableProductFeedback = enableProductFeedback;

            // new Uri throws UriFormatException for a relative or malformed string, so a bad URL
            // argument makes construction fail instead of falling back to a default.
            MetadataUrl = new Uri(metadataUrl);
            RulesMetadataUrl = new Uri(rulesMetadataUrl);
            CloudUrl = new Uri(cloudUrl);

            BootstrapperLifetimeInDays = bootstrapperLifetimeInDays;
            IgnoreBootstrapperSignatureChecks = ignoreBootstrapperSignatureChecks;
            IgnoreBootstrapperChecksum = ignoreBootstrapperChecksum;

            IgnoreAccountCleanUpFailure = ignoreAccountCleanUpFailure;

            EnforceHttpsCheck = enforceHttpsCheck;

            CloudCertificateDomainName = cloudCertificateDomainName;
            // The argument's sense is kept: true here means the domain-name check is disabled.
            SkipNamePinning = disableCloudCertificateDomainNameCheck;
            BootstrapperCertificatePartialName = bootstrapperCertificatePartialName;
            DisableBootstrapperCertificatePartialNameCheck = disableBootstrapperCertificatePartialNameCheck;
            MigrationAgentCertificatePartialName = migrationAgentCertificatePartialName;
            DisableMigrationAgentCertificatePartialNameCheck = disableMigrationAgentCertificatePartialNameCheck;
            IgnoreMigrationAgentSignatureCheck = ignoreMigrationAgentSignatureCheck;

            FeedbackUrl = feedbackUrl;

            DormantThresholdDays = dormantThresholdDays;
            PendingPackageTimeoutHours = pendingPackageTimeoutHours;

            AgentStatusRefreshIntervalInSeconds = agentStatusRefreshIntervalSeconds;
            
            // When false, the config file and registry are never read and the arguments assigned
            // above stand.
            if (overrideWithConfigFileSettings)
            {
                OverrideWithConfigFileValues();
            }
        }

        /// <summary>
        /// Every property has a private setter written only by the constructor and
        /// OverrideWithConfigFileValues, so an instance does not change after construction.
        /// </summary>
        public bool IgnoreAccountCleanUpFailure { get; private set; }

        public int BootstrapperLifetimeInDays { get; private set; }

        public bool IgnoreBootstrapperSignatureChecks { get; private set; }

        public bool IgnoreBootstrapperChecksum { get; private set; }

        public bool EnforceHttpsCheck { get; private set; }

        public bool EnableProductFeedback { get; private set; }

        public bool LogFeedbackToFile { get; private set; }

        public int NumberOfDatabaseCallRetries { get; private set; }
        
        public int DatabaseCallRetryIntervalInMilliseconds { get; private set; }

        public int MigrationPendingTimeoutInMinutes { get; private set; }

        public int PendingTimeoutOfflineInMinutes { get; private set; }

        public int CriticalErrorTimeoutInMinutes { get; private set; }

        public int MigratingTimeoutInMinutes { get; private set; }

        public int UnknownStateTimeoutInMinutes { get; private set; }

        public int MigrationStateRefreshIntervalInSeconds { get; private set; }

        public int CloudSessionKeepAliveIntervalInSeconds { get; private set; }

        public int CloudDataRefreshIntervalInSeconds { get; private set; }
        
        public int CloudDataFullRefreshIntervalInMinutes { get; private set; }

        public int VersionCheckIntervalInSeconds { get; private set; }

        public int AgentStatusRefreshIntervalInSeconds { get; private set; }

        public int SessionTimeoutMinutes { get; private set; }

        /// <summary>
        /// After an override each of these is an absolute http or https URI, either from
        /// configuration or built from the default constant.
        /// </summary>
        public Uri CloudUrl { get; private set; }

        public Uri MetadataUrl { get; private set; }

        public Uri RulesMetadataUrl { get; private set; }

        public int MaxTextualContentLengthInKiloBytes { get; private set; }

        public int MaxBinaryContentLengthInKilobytes { get; private set; }

        public int ClickRefreshIntervalInSeconds { get; private set; }

        public bool SuppressAdSyncRuleAssessment { get; private set; }

        public CidRuleLevel CidRuleLevel { get; private set; }

        public int CloudErrorLatencyAllowanceInMinutes { get; private set; }

        public string CloudCertificateDomainName { get; private set; }

        /// <summary>
        /// Set from the setting named DisableCloudCertificateDomainNameCheck; the factory passes
        /// its negation to CentralSessionHandler.
        /// </summary>
        public bool SkipNamePinning { get; private set; }

        public string BootstrapperCertificatePartialName { get; private set; }

        public bool DisableBootstrapperCertificatePartialNameCheck { get; private set; }

        public string MigrationAgentCertificatePartialName { get; private set; }

        public bool DisableMigrationAgentCertificatePartialNameCheck { get; private set; }

        public bool IgnoreMigrationAgentSignatureCheck { get; private set; }

        public int DormantThresholdDays { get; private set; }

        public int PendingPackageTimeoutHours { get; private set; }

        public string FeedbackUrl { get; private set; }

        #region Configuration

        /// <summary>
        /// Returns the parsed integer only when valueText parses and lies within minValue to
        /// maxValue inclusive, otherwise defaultValue; null text fails TryParse and so gives the
        /// default. With a range of 0 to 100, "7" gives 7 and "100" gives 100, while "101", "-1" or
        /// "ten" give the default. The default itself is not range-checked.
        /// </summary>
        internal static int CorrectNumberValue(string valueText, int defaultValue, int minValue, int maxValue)
        {
            int parsedValue;
            if (!(int.TryParse(valueText, out parsedValue) && (parsedValue >= minValue) && (parsedValue <= maxValue)))
            {
                parsedValue = defaultValue;
            }
            return parsedValue;
        }

        /// <summary>
        /// Tries true/false text first as bool.TryParse reads it, ignoring case, then any integer
        /// text where zero means false and every other number true: "0" gives false, "1" or "-2"
        /// give true, and null or text such as "yes" gives defaultValue.
        /// </summary>
        internal static bool CorrectBooleanValue(string valueText, bool defaultValue)
        {
            if (valueText == null)
            {
                return defaultValue;
            }

            bool parsedValue;
            if (bool.TryParse(valueText, out parsedValue))
            {
                return parsedValue;
            }

            int intValue;
            if (int.TryParse(valueText, out intValue))
            {
                return intValue != 0;
            }

            return defaultValue;
        }

        internal static Uri CorrectUriValue(string valueText, Uri defaultValue)
        {
            Uri parsedValue;
            if (!Uri.TryCreate(valueText, UriKind.Absolute, out parsedValue) || ((parsedValue.Scheme != "http") && (parsedValue.Scheme != "https")))
            {
                parsedValue = defaultValue;
            }
            return parsedValue;
        }
        
        /// <summary>
        /// Opens the key read-only and returns the named value as text, or null when the key or the
        /// value is absent. Non-string data is converted with ToString, so a DWORD of 1 arrives as
        /// "1", which CorrectBooleanValue reads as true and CorrectNumberValue as 1.
        /// </summary>
        internal static string GetMtcRegistryValueString(string name)
        {
            // using disposes the key handle on every path out of the block, including the early
            // return.
            using (var key = Registry.LocalMachine.OpenSubKey(MtcKeyPath))
            {
                if (key != null)
                {
                    var value = key.GetValue(name);
                    if (value != null)
                    {
                        return value.ToString();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The appSettings entry wins whenever the config file defines the name; the registry is
        /// read only when appSettings gives null, and null comes back if neither source has the
        /// name.
        /// </summary>
        private static string GetConfigurationValue(string name)
        {
            return ConfigurationManager.AppSettings.Get(name) ?? GetMtcRegistryValueString(name);
        }

        /// <summary>
        /// Reassigns every property in turn, each through the helper matching its type; every
        /// GetConfigurationValue call that misses in appSettings opens the registry key afresh.
        /// </summary>
        private void OverrideWithConfigFileValues()
        {
            // The upper bound here and on many lines below is
            // DefaultMaxBinaryContentLengthInKilobytes, 100000; e.g. a setting of 200000 yields
            // the default of 80 days.
            BootstrapperLifetimeInDays = CorrectNumberValue(GetConfigurationValue("BootstrapperLifetimeInDays"), DefaultBootstrapperLifetimeInDays, 0, DefaultMaxBinaryContentLengthInKilobytes);
            IgnoreBootstrapperSignatureChecks = CorrectBooleanValue(GetConfigurationValue("IgnoreBootstrapperSignatureChecks"), DefaultIgnoreBoostrapperSignatureChecks);
            IgnoreBootstrapperChecksum = CorrectBooleanValue(GetConfigurationValue("IgnoreBootstrapperChecksum"), DefaultIgnoreBoostrapperChecksum);

            IgnoreAccountCleanUpFailure = CorrectBooleanValue(GetConfigurationValue("IgnoreAccountCleanUpFailure"), DefaultIgnoreAccountCleanUpFailure);

            EnforceHttpsCheck = CorrectBooleanValue(GetConfigurationValue("EnforceHttpsCheck"), DefaultEnforceHttpsCheck);

            SuppressAdSyncRuleAssessment = CorrectBooleanValue(GetConfigurationValue("SuppressAdSyncRuleAssessment"), DefaultSuppressAdSyncRuleAssessment);
            // The range 0 to 2 limits the cast to three CidRuleLevel values. An out-of-range
            // number gives the default (LocalLocationsOnLocalHost) instead of an undefined enum value.
            CidRuleLevel = (CidRuleLevel)CorrectNumberValue(GetConfigurationValue("CidRuleLevel"), (int)DefaultCidRuleLevel, 0, 2);

            EnableProductFeedback = CorrectBooleanValue(GetConfigurationValue("EnableProductFeedback"), DefaultEnableProductFeedback);
            LogFeedbackToFile = CorrectBooleanValue(GetConfigurationValue("LogFeedbackToFile"), DefaultLogFeedbackToFile);

            // Retry count is limited to 0 to 100; the factory hands it and the retry interval to
            // DatabaseAccessConfiguration.
            NumberOfDatabaseCallRetries = CorrectNumberValue(GetConfigurationValue("NumberOfDatabaseCallRetries"), DefaultNumberOfDatabaseCallRetries, 0, 100);
            DatabaseCallRetryIntervalInMilliseconds = CorrectNumberValue(GetConfigurationValue("DatabaseCallRetryIntervalInMilliseconds"), DefaultDatabaseCallRetryIntervalInMilliseconds, 0, DefaultMaxBinaryContentLengthInKilobytes);

            MigrationPendingTimeoutInMinutes = CorrectNumberValue(GetConfigurationValue("MigrationPendingTimeoutInMinutes"), DefaultPendingTimeoutInMinutes, 0, DefaultMaxBinaryContentLengthInKilobytes);
            PendingTimeoutOfflineInMinutes = CorrectNumberValue(GetConfigurationValue("PendingTimeoutOfflineInMinutes"), DefaultPendingTimeoutOfflineInMinutes, 0, DefaultMaxBinaryContentLengthInKilobytes);
            MigratingTimeoutInMinutes = CorrectNumberValue(GetConfigurationValue("MigratingTimeoutInMinutes"), DefaultMigratingTimeoutInMinutes, 0, DefaultMaxBinaryContentLengthInKilobytes);
            CriticalErrorTimeoutInMinutes = CorrectNumberValue(GetConfigurationValue("CriticalErrorTimeoutInMinutes"), DefaultCriticalErrorTimeoutInMinutes, 0, DefaultMaxBinaryContentLengthInKilobytes);
            UnknownStateTimeoutInMinutes = CorrectNumberValue(GetConfigurationValue("UnknownStateTimeoutInMinutes"), DefaultUnknownStateTimeoutInMinutes, 0, DefaultMaxBinaryContentLengthInKilobytes);

            MigrationStateRefreshIntervalInSeconds = CorrectNumberValue(GetConfigurationValue("MigrationStateRefreshIntervalInSeconds"), DefaultMigrationStateRefreshIntervalInSeconds, 0, DefaultMaxBinaryContentLengthInKilobytes);
            CloudSessionKeepAliveIntervalInSeconds = CorrectNumberValue(GetConfigurationValue("CloudSessionKeepAliveIntervalInSeconds"), DefaultCloudSessionKeepAliveIntervalInSeconds, 0, DefaultMaxBinaryContentLengthInKilobytes);
            CloudDataRefreshIntervalInSeconds = CorrectNumberValue(GetConfigurationValue("CloudDataRefreshIntervalInSeconds"), DefaultCloudDataRefreshIntervalInSeconds, 0, DefaultMaxBinaryContentLengthInKilobytes);
            CloudDataFullRefreshIntervalInMinutes = CorrectNumberValue(GetConfigurationValue("CloudDataFullRefreshIntervalInMinutes"), DefaultCloudDataFullRefreshIntervalInMinutes, 0, DefaultMaxBinaryContentLengthInKilobytes);
            CloudErrorLatencyAllowanceInMinutes = CorrectNumberValue(GetConfigurationValue("CloudErrorLatencyAllowanceInMinutes"), DefaultCloudErrorLatencyAllowanceInMinutes, 0, DefaultMaxBinaryContentLengthInKilobytes);
            VersionCheckIntervalInSeconds = CorrectNumberValue(GetConfigurationValue("VersionCheckIntervalInSeconds"), DefaultVersionCheckIntervalInSeconds, 0, DefaultMaxBinaryContentLengthInKilobytes);
            AgentStatusRefreshIntervalInSeconds = CorrectNumberValue(GetConfigurationValue("AgentStatusRefreshIntervalInSeconds"), DefaultAgentStatusRefreshIntervalInSeconds, 0, DefaultMaxBinaryContentLengthInKilobytes);

            // Lower bound 1 rejects zero and negatives, so "0" gives the default 30, while any
            // positive int is kept.
            DormantThresholdDays = CorrectNumberValue(GetConfigurationValue("DormantThresholdDays"), DefaultDormantThresholdDays, 1, int.MaxValue);
            // Limited to 1 to 72 hours; "73" or "0" gives the default 4.
            PendingPackageTimeoutHours = CorrectNumberValue(GetConfigurationValue("PendingPackageTimeoutHours"), DefaultPendingPackageTimeoutHours, 1, 72);
            // The upper bound of 4320 minutes is 72 hours; out-of-range text gives the default
            // 1440.
            SessionTimeoutMinutes = CorrectNumberValue(GetConfigurationValue("SessionTimeoutMinutes"), DefaultSessionTimeoutMinutes, 1, 4320);

            // Both caps accept 1 to 1000000 KB, a wider range than the 0 to 100000 bound on the
            // timing settings.
            MaxTextualContentLengthInKiloBytes = CorrectNumberValue(GetConfigurationValue("MaxTextualContentLengthInKiloBytes"), DefaultMaxTextualContentLengthInKiloBytes, 1, 1000000);
            MaxBinaryContentLengthInKilobytes = CorrectNumberValue(GetConfigurationValue("MaxBinaryContentLengthInKilobytes"), DefaultMaxBinaryContentLengthInKilobytes, 1, 1000000);

            // A default Uri is built from the constant on each call because CorrectUriValue takes
            // a Uri fallback, not a string.
            CloudUrl = CorrectUriValue(GetConfigurationValue("CloudUrl"), new Uri(DefaultCloudUrl));
            MetadataUrl = CorrectUriValue(GetConfigurationValue("MetadataUrl"), new Uri(DefaultMetadataUrl));
            RulesMetadataUrl = CorrectUriValue(GetConfigurationValue("RulesMetadataUrl"), new Uri(DefaultRulesMetadataUrl));

            ClickRefreshIntervalInSeconds = CorrectNumberValue(GetConfigurationValue("ClickRefreshIntervalInSeconds"), DefaultClickRefreshIntervalInSeconds, 0, DefaultMaxBinaryContentLengthInKilobytes);

            // Plain strings bypass the helpers: any text found is kept as it is, and the default
            // applies only when neither source defines the name.
            CloudCertificateDomainName = GetConfigurationValue("CloudCertificateDomainName") ?? DefaultCloudCertificateDomainName;
            // The setting name differs from the property it fills.
            SkipNamePinning = CorrectBooleanValue(GetConfigurationValue("DisableCloudCertificateDomainNameCheck"), DefaultDisableCloudCertificateDomainNameCheck);
            BootstrapperCertificatePartialName = GetConfigurationValue("BootstrapperCertificatePartialName") ?? DefaultBootstrapperCertificatePartialName;
            DisableBootstrapperCertificatePartialNameCheck = CorrectBooleanValue(GetConfigurationValue("DisableBootstrapperCertificatePartialNameCheck"), DefaultDisableBootstrapperCertificatePartialNameCheck);
            MigrationAgentCertificatePartialName = GetConfigurationValue("MigrationAgentCertificatePartialName") ?? DefaultMigrationAgentCertificatePartialName;
            DisableMigrationAgentCertificatePartialNameCheck = CorrectBooleanValue(GetConfigurationValue("DisableMigrationAgentCertificatePartialNameCheck"), DefaultDisableMigrationAgentCertificatePartialNameCheck);
            IgnoreMigrationAgentSignatureCheck = CorrectBooleanValue(GetConfigurationValue("IgnoreMigrationAgentSignatureCheck"), DefaultIgnoreMigrationAgentSignatureCheck);

            // Not checked as a URI, unlike CloudUrl and the two metadata URLs.
            FeedbackUrl = GetConfigurationValue("FeedbackUrl") ?? DefaultFeedbackUrl;
        }
        #endregion
    }
}
