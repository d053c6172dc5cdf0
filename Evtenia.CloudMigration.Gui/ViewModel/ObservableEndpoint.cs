/*
 * Holds one endpoint as a view-model row that keeps typed internal values and public display
 * strings side by side. Setters for values such as Severity, OperatingSystemCode, LastMessageTime,
 * ActiveFeatures and ServerRoles also build the matching string property, often by looking up a
 * localized text under a key made of a prefix plus the value. A string is therefore current only
 * after its typed setter has run, and assigning the string directly leaves the typed value
 * unchanged. Equals and GetHashCode use ComputerId alone. IsIdentical compares the displayed
 * fields, so two rows with the same id can still differ. The two exclusion strings read as empty
 * while IsInCloud is true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Gui.CustomAttributes;
using Evtenia.CloudMigration.Gui.Properties;
using Visibility = System.Windows.Visibility;

namespace Evtenia.CloudMigration.Gui.ViewModel
{
    /// <summary>
    /// This class is the main entity in our model.
    /// </summary>
    public class ObservableEndpoint : AppViewModelBase, IFilterable
    {
        /// <summary>
        /// Separators for building display text. Of these, only ListItemSeparator and
        /// VerticalListItemSeparator are used inside this class, by ServerRoles and
        /// FeaturesAsTextualList.
        /// </summary>
        internal const string BeginRemediationTextSeparator = " (";
        internal const string EndRemediationTextSeparator = ")";
        internal const string ItemSeparator = " ";
        internal const string ListItemSeparator = ", ";
        internal const string VerticalListItemSeparator = ",\n";
        internal const string VerticalListSentenceSeparator = ".\n";
        /// <summary>
        /// Property name that the CombinedStatus setter passes to OnPropertyChanged.
        /// </summary>
        internal const string CombinedStatusProperty = "CombinedStatus";

        /// <summary>
        /// Backing fields for properties whose setters also fill a derived string, or whose getters
        /// filter the stored value.
        /// </summary>
        private bool markedForMigration;
        private bool excludedByAdministrator;
        private bool isAdSyncAutoProtected;
        private bool primaryUpdateLocationIsUncPath;
        private int operatingSystemCode;
        private FilterBehaviour behaviour;
        private DateTime lastMessageTime;
        private IEnumerable<EndpointFeature> activeFeatures;
        private IEnumerable<EndpointFeature> inactiveFeatures;
        private IEnumerable<ServerRole> serverRoles;
        private RuleSeverity severity;
        private CombinedStatus combinedStatus;
        /// <summary>
        /// Starts as an empty string, so the getter returns empty rather than null before any value
        /// is set.
        /// </summary>
        private string exclusionReason = string.Empty;
        /// <summary>
        /// Keeps the raw text even while the public getter hides it for endpoints in the cloud, so
        /// the text shows again if the status changes.
        /// </summary>
        private string excludedByAdministratorAsString = string.Empty;

        [LocalizedHeader("headerName")]
        [DetailedView(0, 0, false, "", EndpointStateFilter.Null)]
        [Filtering]
        [Style(100d, false, false, Visibility.Visible, false)]
        [DynamicUpdating(true, false)]
        public string Name { get; set; }

        [LocalizedHeader("headerDomainName")]
        [DetailedView(0, 10, false, "", EndpointStateFilter.Null)]
        [Filtering]
        [Style(Visibility.Visible, false, false, false)]
        [DynamicUpdating(true, false)]
        public string DomainName { get; set; }

        /// <summary>
        /// The setter raises a change notification on every assignment, even when the value is
        /// unchanged, unlike MarkedForMigration.
        /// </summary>
        [LocalizedHeader("headerCombinedStatus")]
        [Style(220d, false, false, Visibility.Visible, false)]
        [Sorting(true, false)]
        [DynamicUpdating(true, false)]
        public CombinedStatus CombinedStatus 
        { 
            get
            {
                return combinedStatus;
            }

            set
            {
                combinedStatus = value;
                OnPropertyChanged(CombinedStatusProperty);
            }
        }

        [LocalizedHeader("headerNotCloudReadyReasonsAsString")]
        [Filtering]
        [Style(Visibility.Hidden, false, false, false)]
        [DynamicUpdating(true, false)]
        public string NotCloudReadyReasons { get; set; }

        [LocalizedHeader("headerErrors")]
        [DetailedView(10, 0, false, "noneDetected", EndpointStateFilter.Null)]
        [Filtering]
        [Style(Visibility.Hidden, false, false, false)]
        [DynamicUpdating(true, false)]
        public string Errors { get; set; }

        [LocalizedHeader("headerNotCloudReadyReasonsAndRemediationsAsString")]
        [DetailedView(20, 10, true, "", EndpointStateFilter.Migrated)]
        [Style(Visibility.Hidden, false, false, false)]
        [DynamicUpdating(true, false)]
        public string NotCloudReadyReasonsAndRemediations { get; set; }

        [LocalizedHeader("headerGroupPath")]
        [DetailedView(40, 20, false, "", EndpointStateFilter.Null)]
        [Filtering]
        [Style(120d, false, false, Visibility.Visible, false)]
        [Sorting(true, true)]
        [DynamicUpdating(true, false)]
        public string GroupPath { get; set; }

        /// <summary>
        /// Filled by the Severity setter. Assigning this directly does not change Severity.
        /// </summary>
        [LocalizedHeader("headerSeverity")]
        [DetailedView(20, 0, false, "", EndpointStateFilter.Migrated)]
        [Filtering]
        [Style(Visibility.Hidden, false, false, true)]
        [DynamicUpdating(false, false)]
        public string SeverityAsString { get; set; }

        [LocalizedHeader("headerDescription")]
        [DetailedView(0, 30, false, "", EndpointStateFilter.Null)]
        [Filtering]
        [Style(Visibility.Hidden, false, false, true)]
        [DynamicUpdating(true, false)]
        public string Description { get; set; }

        [LocalizedHeader("headerDnsName")]
        [DetailedView(0, 20, false, "", EndpointStateFilter.Null)]
        [Filtering]
        [Style(Visibility.Hidden, false, false, true)]
        [DynamicUpdating(true, false)]
        public string DnsName { get; set; }

        /// <summary>
        /// Filled by the OperatingSystemCode setter from the resource key "os" plus the code. It is
        /// not compared by IsIdentical; the code is compared instead.
        /// </summary>
        [LocalizedHeader("headerOperatingSystem")]
        [DetailedView(40, 0, false, "", EndpointStateFilter.Null)]
        [Filtering]
        [Style(Visibility.Hidden, false, false, true)]
        [DynamicUpdating(true, false)]
        public string OperatingSystem { get; set; }

        [LocalizedHeader("headerServicePack")]
        [DetailedView(40, 10, false, "", EndpointStateFilter.Null)]
        [Filtering]
        [Style(Visibility.Hidden, false, false, true)]
        [DynamicUpdating(true, false)]
        public string ServicePack { get; set; }

        /// <summary>
        /// Filled by the LastMessageTime setter. It is a formatted snapshot, so it does not follow
        /// later culture changes.
        /// </summary>
        [LocalizedHeader("headerLastMessageTimeAsString")]
        [DetailedView(30, 0, false, "", EndpointStateFilter.Null)]
        [Filtering]
        [Style(Visibility.Hidden, false, false, true)]
        [DynamicUpdating(false, false)]
        public string LastMessageTimeAsString { get; set; }

        /// <summary>
        /// The getter hides the stored text once the endpoint is in the cloud. The setter always
        /// stores the value, so the text reappears if IsInCloud turns false.
        /// </summary>
        [LocalizedHeader("headerExcludedByAdministratorAsString")]
        [DetailedView(20, 30, false, "", EndpointStateFilter.Migrated)]
        [Filtering]
        [Style(Visibility.Hidden, false, false, true)]
        [DynamicUpdating(false, false)]
        public string ExcludedByAdministratorAsString
        {
            get
            {
                // The check runs on every read, so a change to CombinedStatus takes effect at once
                // without resetting this field.
                return IsInCloud() ? string.Empty : this.excludedByAdministratorAsString;
            }

            set
            {
                this.excludedByAdministratorAsString = value;
            }
        }

        [LocalizedHeader("headerExclusionReason")]
        [DetailedView(20, 40, false, "", EndpointStateFilter.Migrated)]
        [Filtering]
        [Style(Visibility.Hidden, false, false, true)]
        [DynamicUpdating(true, false)]
        public string ExclusionReason
        {
            get
            {
                // Same rule as ExcludedByAdministratorAsString: the value is empty while in the
                // cloud but kept in the field.
                return IsInCloud() ? string.Empty : this.exclusionReason;
            }

            set
            {
                this.exclusionReason = value;
            }
        }

        [LocalizedHeader("headerLastLoggedOnUser")]
        [DetailedView(30, 10, false, "", EndpointStateFilter.Null)]
        [Filtering]
        [Style(Visibility.Hidden, false, false, true)]
        [DynamicUpdating(true, false)]
        public string LastLoggedOnUser { get; set; }

        [LocalizedHeader("headerSavVersion")]
        [DetailedView(40, 50, false, "", EndpointStateFilter.Null)]
        [Filtering]
        [Style(Visibility.Hidden, false, false, true)]
        [DynamicUpdating(true, false)]
        public string SavVersion { get; set; }

        /// <summary>
        /// Filled by the IsAdSyncAutoProtected setter with the localized yes or no.
        /// </summary>
        [LocalizedHeader("headerIsAdSyncedAsString")]
        [DetailedView(40, 60, false, "", EndpointStateFilter.Null)]
        [Filtering]
        [Style(Visibility.Hidden, false, false, true)]
        [DynamicUpdating(false, false)]
        public string IsAdSyncAutoProtectedAsString { get; set; }

        /// <summary>
        /// A comma-and-space list filled by the ActiveFeatures setter, for example "A, B".
        /// </summary>
        [LocalizedHeader("headerActiveFeaturesAsString")]
        [Filtering]
        [Style(Visibility.Hidden, false, false, true)]
        [DynamicUpdating(false, false)]
        public string ActiveFeaturesAsString { get; set; }

        /// <summary>
        /// The same features as ActiveFeaturesAsString, one per line, for example "A,\nB".
        /// </summary>
        [LocalizedHeader("headerActiveFeaturesAsString")]
        [DetailedView(40, 30, false, "", EndpointStateFilter.Null)]
        [Filtering]
        [Style(Visibility.Hidden, false, false, false)]
        [DynamicUpdating(false, false)]
        public string ActiveFeaturesVerticalListAsString { get; set; }

        /// <summary>
        /// Inline form filled by the InactiveFeatures setter.
        /// </summary>
        [LocalizedHeader("headerInactiveFeaturesAsString")]
        [Filtering]
        [Style(Visibility.Hidden, false, false, false)]
        [DynamicUpdating(false, false)]
        public string InactiveFeaturesAsString { get; set; }

        /// <summary>
        /// One-per-line form filled by the InactiveFeatures setter.
        /// </summary>
        [LocalizedHeader("headerInactiveFeaturesAsString")]
        [Style(Visibility.Hidden, false, false, false)]
        [DynamicUpdating(false, false)]
        public string InactiveFeaturesVerticalListAsString { get; set; }

        /// <summary>
        /// Filled by the ServerRoles setter as a comma-and-space list.
        /// </summary>
        [LocalizedHeader("headerServerRolesAsString")]
        [DetailedView(40, 70, false, "", EndpointStateFilter.Null)]
        [Filtering]
        [Style(Visibility.Hidden, false, false, true)]
        [DynamicUpdating(false, false)]
        public string ServerRolesAsString { get; set; }

        /// <summary>
        /// Filled by the PrimaryUpdateLocationIsUncPath setter with one of two localized texts.
        /// </summary>
        [LocalizedHeader("headerPrimaryUpdateLocationIsUncPathAsString")]
        [Filtering]
        [Style(Visibility.Hidden, false, false, false)]
        [DynamicUpdating(false, false)]
        public string PrimaryUpdateLocationIsUncPathAsString { get; set; }

        [LocalizedHeader("headerPrimaryUpdateLocation")]
        [DetailedView(40, 90, false, "", EndpointStateFilter.Null)]
        [Filtering]
        [Style(Visibility.Hidden, false, false, true)]
        [DynamicUpdating(true, false)]
        public string PrimaryUpdateLocation { get; set; }

        [LocalizedHeader("headerIpv4Address")]
        [DetailedView(30, 20, false, "", EndpointStateFilter.Null)]
        [Filtering]
        [Style(Visibility.Hidden, false, false, true)]
        [DynamicUpdating(true, false)]
        public string Ip4Address { get; set; }

        /// <summary>
        /// The sole identity for Equals and GetHashCode. Changing it while the row sits in a
        /// hash-based collection makes the row unfindable there.
        /// </summary>
        [DynamicUpdating(true, false)]
        internal int ComputerId { get; set; }

        internal bool MarkedForMigration
        {
            get
            {
                return markedForMigration;
            }

            set
            {
                // Returns early on an unchanged value, so listeners are notified only on a real
                // change.
                if (value == markedForMigration)
                {
                    return;
                }

                markedForMigration = value;
                OnPropertyChanged("MarkedForMigration");
            }
        }

        [DynamicUpdating(true, false)]
        internal bool ExcludedByAdministrator
        {
            get
            {
                return excludedByAdministrator;
            }

            set
            {
                excludedByAdministrator = value;
                // Refreshes the display string on every assignment, using the localized yes or no.
                ExcludedByAdministratorAsString = excludedByAdministrator ? Resources.yes : Resources.no;
            }
        }

        [DynamicUpdating(true, false)]
        internal RuleSeverity Severity
        {
            get
            {
                return severity;
            }

            set
            {
                severity = value;
                // The key is "severity" followed by the enum value's name. A key with no resource
                // gives an empty string instead of null.
                SeverityAsString = Resources.ResourceManager.GetString("severity" + severity) ?? string.Empty;
            }
        }

        [DynamicUpdating(true, false)]
        internal string IdentityTag { get; set; }

        [DynamicUpdating(true, false)]
        internal List<EndpointFeature> InstalledFeatures { get; set; }

        [DynamicUpdating(true, false)]
        internal bool Migratable { get; set; }

        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed. Suppression is OK here.")]
        [DynamicUpdating(true, false)]
        internal bool PrimaryUpdateLocationIsUncPath
        {
            get
            {
                return primaryUpdateLocationIsUncPath;
            }

            set
            {
                primaryUpdateLocationIsUncPath = value;
                PrimaryUpdateLocationIsUncPathAsString = primaryUpdateLocationIsUncPath ? Resources.updateLocationUnc : Resources.updateLocationOther;
            }
        }

        [DynamicUpdating(true, false)]
        internal bool IsAdSyncAutoProtected
        {
            get
            {
                return isAdSyncAutoProtected;
            }

            set
            {
                isAdSyncAutoProtected = value;
                IsAdSyncAutoProtectedAsString = isAdSyncAutoProtected ? Resources.yes : Resources.no;
            }
        }

        [DynamicUpdating(true, false)]
        internal int OperatingSystemCode
        {
            get
            {
                return operatingSystemCode;
            }

            set
            {
                operatingSystemCode = value;
                // For example, code 5 gives key "os5". A code with no resource leaves
                // OperatingSystem empty.
                OperatingSystem = Resources.ResourceManager.GetString("os" + operatingSystemCode) ?? string.Empty;
            }
        }

        [DynamicUpdating(true, false)]
        internal DateTime LastMessageTime
        {
            get
            {
                return lastMessageTime;
            }

            set
            {
                lastMessageTime = value;
                // Joins the short date and the short time with a space, both in the current
                // culture.
                LastMessageTimeAsString = string.Format(CultureInfo.CurrentCulture, "{0} {1}", lastMessageTime.ToShortDateString(), lastMessageTime.ToShortTimeString());
            }
        }

        [DynamicUpdating(true, false)]
        internal IEnumerable<EndpointFeature> ActiveFeatures
        {
            get
            {
                return activeFeatures;
            }

            set
            {
                activeFeatures = value;
                // Enumerates value twice, once for each form. A null sequence throws inside
                // FeaturesAsTextualList after the field has already been set.
                ActiveFeaturesAsString = FeaturesAsTextualList(value, false);
                ActiveFeaturesVerticalListAsString = FeaturesAsTextualList(value, true);
            }
        }

        [DynamicUpdating(true, false)]
        internal IEnumerable<EndpointFeature> InactiveFeatures
        {
            get
            {
                return inactiveFeatures;
            }

            set
            {
                inactiveFeatures = value;
                // Same two-form rebuild as ActiveFeatures. The field is stored first, so it holds
                // the new value even if formatting throws.
                InactiveFeaturesAsString = FeaturesAsTextualList(value, false);
                InactiveFeaturesVerticalListAsString = FeaturesAsTextualList(value, true);
            }
        }

        [DynamicUpdating(true, false)]
        internal IEnumerable<ServerRole> ServerRoles
        {
            get
            {
                return serverRoles;
            }

            set
            {
                serverRoles = value;

                // The separator starts empty and becomes ", " after the first role, so there is no
                // leading comma. Roles A and B give "textA, textB", and an empty sequence gives an
                // empty string. A role with no resource still adds its separator, followed by
                // empty text.
                string sep = string.Empty;
                var stringBuilder = new StringBuilder();
                foreach (var role in value)
                {
                    stringBuilder.Append(sep);
                    sep = ListItemSeparator;
                    stringBuilder.Append(Resources.ResourceManager.GetString("serverRole" + role) ?? string.Empty);
                }

                ServerRolesAsString = stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Separate from the migration state that IsInCloud reads through CombinedStatus. The two
        /// are not kept in step here.
        /// </summary>
        [DynamicUpdating(true, false)]
        internal EndpointMigrationState EndpointMigrationState { get; set; }

        /// <summary>
        /// True only when the combined status says the endpoint's migration state is Migrated;
        /// a missing status or endpoint counts as not in the cloud.
        /// </summary>
        public bool IsInCloud()
        {
            // The && chain stops at the first null, so a missing status or endpoint gives false
            // before Sec is read.
            return this.CombinedStatus != null &&
                    this.CombinedStatus.Endpoint != null &&
                    this.CombinedStatus.Endpoint.Sec.MigrationState == Common.EndpointMigrationState.Migrated;
        }

        /// <summary>
        /// Copies ComputerId, the flags and the display strings, but not CombinedStatus, Severity,
        /// LastMessageTime, MarkedForMigration, filter behaviour or the feature and role sequences.
        /// The copy's IsInCloud is therefore false. Initializers run in the order written, so the
        /// text set by the ExcludedByAdministrator setter is then overwritten with the source's raw
        /// field. ExclusionReason is read through its getter, so it arrives empty when the source
        /// is in the cloud. OperatingSystemCode passes through its setter, which rebuilds
        /// OperatingSystem on the copy.
        /// </summary>
        public ObservableEndpoint CreatePartialCopy()
        {
            return new ObservableEndpoint()
            {
                ComputerId = this.ComputerId,
                ExcludedByAdministrator = this.ExcludedByAdministrator,
                IsAdSyncAutoProtected = this.isAdSyncAutoProtected,
                Migratable = this.Migratable,
                ActiveFeaturesAsString = this.ActiveFeaturesAsString,
                Description = this.Description,
                EndpointMigrationState = this.EndpointMigrationState,
                Errors = this.Errors,
                DnsName = this.DnsName,
                DomainName = this.DomainName,
                ExcludedByAdministratorAsString = this.excludedByAdministratorAsString,
                ExclusionReason = this.ExclusionReason,
                GroupPath = this.GroupPath,
                IdentityTag = this.IdentityTag,
                InactiveFeaturesAsString = this.InactiveFeaturesAsString,
                Ip4Address = this.Ip4Address,
                SeverityAsString = this.SeverityAsString,
                ServerRolesAsString = this.ServerRolesAsString,
                ServicePack = this.ServicePack,
                SavVersion = this.SavVersion,
                PrimaryUpdateLocationIsUncPathAsString = this.PrimaryUpdateLocationIsUncPathAsString,
                PrimaryUpdateLocation = this.PrimaryUpdateLocation,
                OperatingSystemCode = this.OperatingSystemCode,
                NotCloudReadyReasonsAndRemediations = this.NotCloudReadyReasonsAndRemediations,
                NotCloudReadyReasons = this.NotCloudReadyReasons,
                Name = this.Name,
                LastMessageTimeAsString = this.LastMessageTimeAsString,
                LastLoggedOnUser = this.LastLoggedOnUser,
                IsAdSyncAutoProtectedAsString = this.IsAdSyncAutoProtectedAsString,
            };
        }

        /// <summary>
        /// Compares the same fields that CreatePartialCopy copies, so a copy matches its source at
        /// the moment it is taken. Strings are compared ordinally with ==. The exclusion text is
        /// compared through the raw field, not the cloud-filtered getter. A null argument throws on
        /// the first member access.
        /// </summary>
        public bool IsIdentical(ObservableEndpoint observableEndpoint)
        {
            return this.ComputerId.Equals(observableEndpoint.ComputerId) &&
                this.ExcludedByAdministrator == observableEndpoint.ExcludedByAdministrator &&
                this.IsAdSyncAutoProtected == observableEndpoint.isAdSyncAutoProtected &&
                this.Migratable == observableEndpoint.Migratable &&
                this.ActiveFeaturesAsString == observableEndpoint.ActiveFeaturesAsString &&
                this.Description == observableEndpoint.Description &&
                this.EndpointMigrationState == observableEndpoint.EndpointMigrationState &&
                this.Errors == observableEndpoint.Errors &&
                this.DnsName == observableEndpoint.DnsName &&
                this.DomainName == observableEndpoint.DomainName &&
                this.excludedByAdministratorAsString == observableEndpoint.excludedByAdministratorAsString &&
                this.ExclusionReason == observableEndpoint.ExclusionReason &&
                this.GroupPath == observableEndpoint.GroupPath &&
                this.IdentityTag == observableEndpoint.IdentityTag &&
                this.InactiveFeaturesAsString == observableEndpoint.InactiveFeaturesAsString &&
                this.Ip4Address == observableEndpoint.Ip4Address &&
                this.SeverityAsString == observableEndpoint.SeverityAsString &&
                this.ServerRolesAsString == observableEndpoint.ServerRolesAsString &&
                this.ServicePack == observableEndpoint.ServicePack &&
                this.SavVersion == observableEndpoint.SavVersion &&
                this.PrimaryUpdateLocationIsUncPathAsString == observableEndpoint.PrimaryUpdateLocationIsUncPathAsString &&
                this.PrimaryUpdateLocation == observableEndpoint.PrimaryUpdateLocation &&
                this.OperatingSystemCode == observableEndpoint.OperatingSystemCode &&
                this.NotCloudReadyReasonsAndRemediations == observableEndpoint.NotCloudReadyReasonsAndRemediations &&
                this.NotCloudReadyReasons == observableEndpoint.NotCloudReadyReasons &&
                this.Name == observableEndpoint.Name &&
                this.LastMessageTimeAsString == observableEndpoint.LastMessageTimeAsString &&
                this.LastLoggedOnUser == observableEndpoint.LastLoggedOnUser &&
                this.IsAdSyncAutoProtectedAsString == observableEndpoint.IsAdSyncAutoProtectedAsString;
        }

        /// <summary>
        /// The hash uses ComputerId only, which matches Equals, so rows that are equal share a
        /// hash.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ComputerId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // A null argument or an object of another type yields false, with no exception.
            var observableEndpoint = obj as ObservableEndpoint;
            if (observableEndpoint != null)
            {
                return this.ComputerId.Equals(observableEndpoint.ComputerId);
            }

            return false;
        }

        /// <summary>
        /// Stores and returns whatever behaviour was last set. The default value applies until
        /// SetFilterBehaviour is called.
        /// </summary>
        public FilterBehaviour GetFilterBehaviour()
        {
            return behaviour;
        }

        public void SetFilterBehaviour(FilterBehaviour behaviour)
        {
            this.behaviour = behaviour;
        }

        /// <summary>
        /// Looks up each feature under the key "feature" plus its name. A missing key adds empty
        /// text but still gets a separator. With verticalList, two features give "A,\nB", and
        /// without it "A, B". An empty sequence returns an empty string.
        /// </summary>
        private static string FeaturesAsTextualList(IEnumerable<EndpointFeature> features, bool verticalList)
        {
            string sep = string.Empty;
            var stringBuilder = new StringBuilder();
            foreach (var feature in features)
            {
                stringBuilder.Append(sep);
                sep = verticalList ? VerticalListItemSeparator : ListItemSeparator;
                stringBuilder.Append(Resources.ResourceManager.GetString("feature" + feature) ?? string.Empty);
            }

            return stringBuilder.ToString();
        }
    }
}
