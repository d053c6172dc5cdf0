namespace Evtenia.CloudMigration.Gui.ViewModel
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Evtenia.CloudMigration.Common;
    using Evtenia.CloudMigration.Gui.Properties;

    /// <summary>
    /// Data Transfer Object used for serialisation of Endpoint Data, removing overhead of any fields deemed not required for serialisation currently.
    /// N.B. if more data is required, e.g. in order to populate a new column you can extend this type with extra Properties.
    /// 
    /// This type is how Endpoints will be serialised for "Export" of MCS Dashboard result data, hence the export will be limited to the contents of
    /// this type.
    /// 
    /// N.B.2 -  Ensure This type does NOT Reference the UI namespace, and is designed to be pushed to a shared library
    /// e.g. alongside the <see cref="IUiServerEntity"/> Interface  / <see cref="T:Evtenia.CloudMigration.Gui.Server.UiServerEntity"/>) so
    /// that it can be more easily used as a rule endpoint data source, in the event of Laptop being used as the "client" for rule evaluations.
    /// 
    /// If UI-specific fields are needed (e.g. IsFiltered) extend <see cref="EndpointView"/> as required.  See <see cref="OperatingSystemStr"/> which
    /// is populated directly from the OperatingSystemCode property.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed. Suppression is OK here.")]
    public class SerialisableEndpoint
    {
        /// <summary>
        /// Parameterless so a serializer can create the object and set its properties; every field
        /// stays at its default until it is set.
        /// </summary>
        internal SerialisableEndpoint()
        {           
        }

        internal SerialisableEndpoint(Endpoint endpoint)
        {
            // Copies the values once, so the object is a snapshot and does not track later changes
            // to the endpoint.
            PopulateFieldsFromEndpoint(endpoint);
        }

        /// <summary>
        /// Gets or sets a value indicating whether true if the endpoint is Migratable, false otherwise.
        /// </summary>
        public bool Migratable { get; set; }

        /// <summary>
        /// Gets or sets endpoint Id.
        /// </summary>
        public int ComputerId { get; set; }

        /// <summary>
        /// Gets or sets endpoint Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets windows domain name of endpoint.
        /// </summary>
        public string DomainName { get; set; }

        /// <summary>
        /// Gets or sets endpoint Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets Dns name of endpoint.
        /// </summary>
        public string DnsName { get; set; }

        /// <summary>
        /// Gets or sets Ip address of endpoint.
        /// </summary>
        public string Ip4Address { get; set; }

        /// <summary>
        /// Gets or sets operating system as a displayable string by the localised version of the client.
        /// </summary>
        public string OperatingSystemStr { get; set; }

        /// <summary>
        /// Gets or sets platform code of endpoint's operating system.
        /// </summary>
        public int PlatformCode { get; set; }

        /// <summary>
        /// Gets or sets endpoint service pack version.
        /// </summary>
        public string ServicePack { get; set; }

        /// <summary>
        /// Gets or sets endpooint's computer IdentityTag, e.g. a Windows Domain SID.
        /// </summary>
        public string IdentityTag { get; set; }

        /// <summary>
        /// Gets or sets a string representation of the time of the endpoint's last message to Enterprise dashboard.
        /// </summary>
        public string LastMessageTimeStr { get; set; }

        /// <summary>
        /// Gets or sets name of last logged on user for endpoint.
        /// </summary>
        public string LastLoggedOnUser { get; set; }

        /// <summary>
        /// Gets or sets a string of the installed evtenia endpoint product version on the client.
        /// </summary>
        public string SavVersion { get; set; }

        /// <summary>
        /// Gets or sets a string of the installed evtenia endpoint product "line"/"type" on the client.   E.g. MCS or SA.
        /// </summary>
        public string SavLine { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether true if endpoint is Ad Synchronised, false otherwise.
        /// </summary>
        public string IsAdSyncedStr { get; set; }

        /// <summary>
        /// Gets or sets the Id of the computer's parent group.
        /// </summary>
        public int GroupId { get; set; }

        /// <summary>
        /// Gets or sets the path of the computer's parent group in the tree.
        /// </summary>
        public string GroupPath { get; set; }

        /// <summary>
        /// Gets or sets a component concatenated string of all  rule failure descriptions that prevent the endpoint from being migrated.
        /// </summary>
        public string NotCloudReadyReasonsStr { get; set; }

        /// <summary>
        /// Gets or sets as a localised string the criticality/severity of the number of rules failing for the endpoint.
        /// Critical = 2, Moderate = 1, 0 = Ready.
        /// </summary>
        public string RemediationStr { get; set; }

        /// <summary>
        /// Gets or sets a comma-delimited string of installed features on the client for the endpoint.
        /// </summary>
        public string InstalledFeaturesStr { get; set; }

        /// <summary>
        /// Gets or sets a list of all evtenia features active on the client for the endpoint.
        /// </summary>
        public List<EndpointFeature> ActiveFeatures { get; set; }

        /// <summary>
        /// Gets or sets a list of all evtenia features inactive on the client for the endpoint.
        /// </summary>
        public List<EndpointFeature> InactiveFeatures { get; set; }

        /// <summary>
        /// Gets or sets a comma-delimited string list of all detectable server roles on the client for the endpoint.
        /// </summary>
        public string ServerRolesStr { get; set; }

        /// <summary>
        /// Gets or sets a UNC path if the endpoint has its primary update location specified as a shared folder path.
        /// In such a case a Remote Protection Agent will be recommended at time of migration, over standard SAV client.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed. Suppression is OK here.")]
        public string PrimaryUpdateLocationIsUncPathStr { get; set; }

        /// <summary>
        /// Gets or sets the the file path to the endpoint's primary update location, if any. this will be null if <see cref="PrimaryUpdateLocationIsUncPathStr"/> is false.
        /// </summary>
        public string PrimaryUpdateLocation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether true if the endpoint is explicitily excluded for migration by an administrator, false otherwise.
        /// </summary>
        public string ExcludedByAdministratorStr { get; set; }

        /// <summary>
        /// Gets or sets a string of the reason if the endpoint has been explictly excluded for migration by an administrator, null otherwise.
        /// </summary>
        public string ExclusionReason { get; set; }

        /// <summary>
        /// Gets or sets endpoint MigrationState as a String.
        /// </summary>
        public string MigrationStateStr { get; set; }

        /// <summary>
        /// Gets or sets Rule Severity as a String.
        /// </summary>
        public string SeverityStr { get; set; }

        /// <summary>
        /// Gets or sets A list containing rule info for all rules for the endpoint.
        /// </summary>
        public List<SerialisableRuleTextResource> RuleTexts { get; set; }

        internal static string FormatServerRoles(IEnumerable<ServerRole> serverRoles)
        {
            // The delimiter starts empty and switches to ", " after the first item, so there is no
            // leading or trailing separator. Roles X and Y give "X, Y", and an empty sequence
            // gives "".
            string delimiter = string.Empty;
            StringBuilder serverRoleBuilder = new StringBuilder();
            foreach (ServerRole serverRole in serverRoles)
            {
                serverRoleBuilder.Append(delimiter);
                delimiter = ", ";
                // An unmapped role still gets its separator but adds no text, which can leave gaps
                // such as "X, , Y".
                serverRoleBuilder.Append(Resources.ResourceManager.GetString("serverRole" + serverRole) ?? string.Empty);
            }

            return serverRoleBuilder.ToString();
        }

        internal static string FormatInstalledFeatures(IEnumerable<EndpointFeature> installedFeatures)
        {
            var delimiter = string.Empty;
            var installedFeaturesBuilder = new StringBuilder();
            foreach (var installedFeature in installedFeatures)
            {
                installedFeaturesBuilder.Append(delimiter);
                delimiter = ", ";
                // As with server roles, a feature with no "feature" resource leaves an empty slot
                // between separators.
                installedFeaturesBuilder.Append(Resources.ResourceManager.GetString("feature" + installedFeature) ?? string.Empty);
            }

            return installedFeaturesBuilder.ToString();
        }

        internal static string FormatNotCloudReadyReasons(IEnumerable<RuleTextResource> notCloudReadyReasons)
        {
            var delimiter = string.Empty;
            var notCloudReadyReasonsBuilder = new StringBuilder();

            // for each failure description, but not the ones that are null or whitespace (due to failure "group" by ruleset in NotCloudReadyRuleSetDescriptionAndRemediations) add the string with a delim in between
            foreach (var notCloudReadyReason in notCloudReadyReasons.Where(description => !string.IsNullOrWhiteSpace(description.FailureDescription)))
            {
                notCloudReadyReasonsBuilder.Append(delimiter);
                delimiter = ", ";
                notCloudReadyReasonsBuilder.Append(notCloudReadyReason.FailureDescription);
            }

            return notCloudReadyReasonsBuilder.ToString();
        }

        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed. Suppression is OK here.")]
        internal void PopulateFieldsFromEndpoint(Endpoint endpoint)
        {
            ComputerId = endpoint.Sec.ComputerId;
            Name = ConvertToSafeString(endpoint.Sec.Name);
            DomainName = ConvertToSafeString(endpoint.Sec.DomainName);
            Description = ConvertToSafeString(endpoint.Sec.Description);
            DnsName = ConvertToSafeString(endpoint.Sec.DnsName);
            ExclusionReason = ConvertToSafeString(endpoint.Sec.ExclusionReason);
            GroupPath = ConvertToSafeString(endpoint.Sec.GroupPath);
            Ip4Address = ConvertToSafeString(endpoint.Sec.Ip4Address);
            IdentityTag = ConvertToSafeString(endpoint.Sec.IdentityTag);
            LastLoggedOnUser = ConvertToSafeString(endpoint.Sec.LastLoggedOnUser);
            PrimaryUpdateLocation = ConvertToSafeString(endpoint.Sec.PrimaryUpdateLocation);
            SavLine = ConvertToSafeString(endpoint.Sec.SavLine);
            SavVersion = ConvertToSafeString(endpoint.Sec.SavVersion);
            ServicePack = ConvertToSafeString(endpoint.Sec.ServicePack);

            // A null list from the source becomes an empty list, so Except and the export never
            // meet null.
            ActiveFeatures = endpoint.Sec.ActiveFeatures ?? new List<EndpointFeature>();

            // Calculate InactiveFeatures
            var installedFeatures = endpoint.Sec.InstalledFeatures ?? new List<EndpointFeature>();
            // Inactive features are installed features minus active ones, with duplicates removed
            // by Except. Active features that are not installed never appear here. For example,
            // installed {A, B, C} with active {B, D} gives inactive {A, C}.
            InactiveFeatures = installedFeatures.Except(ActiveFeatures).ToList();

            // Both parts use the current culture's short formats, so the exported text depends on
            // the locale of the machine doing the export and cannot be parsed back reliably
            // elsewhere.
            LastMessageTimeStr = string.Format(CultureInfo.CurrentCulture, "{0} {1}", endpoint.Sec.LastMessageTime.ToShortDateString(), endpoint.Sec.LastMessageTime.ToShortTimeString());
            IsAdSyncedStr = endpoint.Sec.IsAdSyncAutoProtected ? Resources.yes : Resources.no;
            PrimaryUpdateLocationIsUncPathStr = endpoint.Sec.PrimaryUpdateLocationIsUncPath ? Resources.updateLocationUnc : Resources.updateLocationOther;
            ExcludedByAdministratorStr = endpoint.Sec.ExcludedByAdministrator ? Resources.yes : Resources.no;
            // Migratable needs both a cloud-ready verdict and a migration state outside the
            // in-cloud set, so a machine already moved to cloud is never reported as migratable
            // even if every rule passes.
            Migratable = endpoint.MigrationAbility.IsCloudReady() && !(RuleConstants.TheInCloudStates.Contains(endpoint.Sec.MigrationState));

            // Resource keys are built from the enum's name. A value with no matching resource
            // yields an empty string rather than null or an exception.
            SeverityStr = Resources.ResourceManager.GetString("severity" + endpoint.Severity) ?? string.Empty;
            OperatingSystemStr = Resources.ResourceManager.GetString("os" + endpoint.Sec.OperatingSystemCode) ?? string.Empty;

            NotCloudReadyReasonsStr = FormatNotCloudReadyReasons(endpoint.NotCloudReadyRuleSetDescriptionAndRemediations);
            // Must stay after the Migratable and SeverityStr assignments:
            // FormatMigrationStatus reads both, and moving it earlier would turn every
            // fallback status into "not migratable" with an empty severity.
            MigrationStateStr = FormatMigrationStatus(endpoint.Sec.MigrationState);

            // Uses the null-guarded installedFeatures rather than the raw source list, so a
            // missing installed list exports as an empty string.
            InstalledFeaturesStr = FormatInstalledFeatures(installedFeatures);
            // Unlike the feature lists, ServerRoles gets no null guard here; the enumeration in
            // FormatServerRoles needs a non-null sequence.
            ServerRolesStr = FormatServerRoles(endpoint.Sec.ServerRoles);

            // Every rule is copied, passing and failing alike, unlike NotCloudReadyReasonsStr
            // which drops entries without a failure description.
            RuleTexts = endpoint.RuleDescriptionAndRemediations.Select(ruleText => new SerialisableRuleTextResource(ruleText)).ToList();
        }

        internal string FormatMigrationStatus(EndpointMigrationState migrationStatus)
        {
            var migrationStatusVal = Resources.ResourceManager.GetString("migrationStatus" + migrationStatus);
            // NotCloudReady always takes the fallback even when a resource text exists, and so
            // does any state with no "migrationStatus" resource. The shown text then becomes the
            // ready text or the severity text, depending on Migratable.
            if (migrationStatus == EndpointMigrationState.NotMigrating || string.IsNullOrEmpty(migrationStatusVal))
            {
                // SeverityStr can itself be empty when no "severity" resource matches, so an
                // endpoint that is neither migratable nor severity-mapped exports an empty
                // migration status.
                migrationStatusVal = Migratable ? Resources.migrationStatusReady : SeverityStr;
            }

            return migrationStatusVal;
        }

        /// <summary>
        /// Returns the provided string if not null or an empty string otherwise.
        /// App protocol requires UI preferring empty strings for missing values.
        /// </summary>
        /// <param name="possibleNullString">The string to convert.</param>
        /// <returns>The string to use in the UI.</returns>
        private static string ConvertToSafeString(string possibleNullString)
        {
            // Applied to every plain text field copied from Sec, so those exported columns are
            // never null. Fields filled from resources get the same treatment through "??
            // string.Empty".
            return possibleNullString ?? string.Empty;
        }

        /// <summary>
        /// Rule Text serialisation format sub-type.
        /// </summary>
        public class SerialisableRuleTextResource
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="SerialisableRuleTextResource"/> class with Rule text properties.
            /// </summary>
            /// <param name="ruleTextResource">The RuleTextResource instance to serialise.</param>
            public SerialisableRuleTextResource(RuleTextResource ruleTextResource)
            {
                // The values are copied as they are, with no null substitution, so null rule texts
                // stay null in the export.
                RuleSetName = ruleTextResource.RuleSetName;
                RuleName = ruleTextResource.RuleName;
                RuleSeverity = ruleTextResource.RuleSeverity;
                FailureDescription = ruleTextResource.FailureDescription;
                FailureRemedy = ruleTextResource.FailureRemedy;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="SerialisableRuleTextResource"/> class for deserialisation use.
            /// </summary>
            public SerialisableRuleTextResource()
            {
            }

            /// <summary>
            /// Gets or sets Rule severity.
            /// </summary>
            public string RuleSeverity { get; set; }

            /// <summary>
            /// Gets or sets Name of the ruleset that was applied.
            /// </summary>
            public string RuleSetName { get; set; }

            /// <summary>
            /// Gets or sets A non localised name to identify this rule with.
            /// </summary>
            public string RuleName { get; set; }

            /// <summary>
            /// Gets or sets A description of what causes the rule to fail AND effect of not remediating should the rule fail.
            /// </summary>
            public string FailureDescription { get; set; }

            /// <summary>
            /// Gets or sets A very brief description of what remediation is required to fix the rule.
            /// </summary>
            public string FailureRemedy { get; set; }
        }
    }
}
