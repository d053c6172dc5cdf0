/*
 * Holds one package's deployment status row for data binding, where each setter stores its value
 * and then raises a change notification through the base class's OnPropertyChanged. Setting
 * PackageDeploymentStatus also fills AgentStatusDescription and AgentStatusHyperlink from the
 * resources, reading PackageDeploymentDetail while doing so. Callers should therefore assign the
 * detail first and the status last, and each derived text raises its own notification before the
 * status notification fires.
 */
namespace Evtenia.CloudMigration.Gui.ViewModel
{
    #region using

    using System;
    using System.Diagnostics.CodeAnalysis;
    using Evtenia.CloudMigration.Common;

    using Evtenia.CloudMigration.Gui.Properties;
    #endregion
    public class PackageDeploymentStatusRecord : AppViewModelBase
    {
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
                // The string passed must equal the property name, because listeners match on it;
                // renaming a property without changing its literal silently stops updates.
                this.OnPropertyChanged("Name");
            }
        }

        public string Domain
        {
            get
            {
                return this.domain;
            }

            set
            {
                this.domain = value;
                this.OnPropertyChanged("Domain");
            }
        }

        public MigrationAgentError PackageDeploymentDetail
        {
            get
            {
                return this.packageDeploymentDetail;
            }

            set
            {
                this.packageDeploymentDetail = value;
                this.OnPropertyChanged("PackageDeploymentDetail");
            }
        }
        /// <summary>
        /// Unlike the other properties, this setter has side effects: it overwrites both derived
        /// texts on every assignment, even when the value is unchanged.
        /// </summary>
        public PackageDeploymentStatus PackageDeploymentStatus
        {
            get
            {
                return this.packageDeploymentStatus;
            }

            set
            {
                this.packageDeploymentStatus = value;

                // Description and link are derived here, so PackageDeploymentDetail must be set
                // before the status for the Error, NotRunning and UnknownError cases to use the
                // right detail.
                switch (value)
                {
                    case PackageDeploymentStatus.Success:
                        this.AgentStatusDescription = string.Empty;
                        this.AgentStatusHyperlink = string.Empty;
                        break;
                    case PackageDeploymentStatus.OutOfDate:
                        // The resource key is built from the enum name, e.g. OutOfDate reads
                        // kbaDescriptionOutOfDate; a missing key yields null from ResourceManager.
                        this.AgentStatusDescription = Resources.ResourceManager.GetString($"kbaDescription{value}");
                        // The link is the base link resource with the enum name appended, so
                        // OutOfDate ends in the text OutOfDate.
                        this.AgentStatusHyperlink = $"{Resources.kbaLink124906}{value}";
                        break;
                    case PackageDeploymentStatus.Error:
                        // MigrationAgentError could have number 0, means no error provided in the status file, i.e. no response
                        if (this.PackageDeploymentDetail.Equals(MigrationAgentError.Success))
                        {
                            this.AgentStatusDescription = Resources.kbaDescriptionTimedOut;
                        }
                        else
                        {
                            // Here the key is built from the detail's enum name rather than from
                            // the status, so each agent error code can have its own text.
                            this.AgentStatusDescription = Resources.ResourceManager.GetString($"kbaDescription{this.PackageDeploymentDetail}");
                        }

                        this.AgentStatusHyperlink = $"{Resources.kbaLink124906}{value}";
                        break;
                    case PackageDeploymentStatus.NotRunning:
                        // There is no zero-detail fallback here, unlike the Error case, so a
                        // detail of Success looks up the key kbaDescriptionSuccess.
                        this.AgentStatusDescription = Resources.ResourceManager.GetString($"kbaDescription{this.PackageDeploymentDetail}");
                        this.AgentStatusHyperlink = $"{Resources.kbaLink124906}{value}";
                        break;
                    case PackageDeploymentStatus.UnknownError:
                        // The detail is shown as its numeric value, since an unknown code has no
                        // named description.
                        this.AgentStatusDescription = string.Format(Resources.ResourceManager.GetString("UnknownManagementAgentErrorCode"), (int)this.PackageDeploymentDetail);
                        // The link uses the Error suffix, so unknown errors point to the same
                        // article as known errors.
                        this.AgentStatusHyperlink = $"{Resources.kbaLink124906}{PackageDeploymentStatus.Error}";
                        // The detail is cast to int for the format, so the resource text must hold
                        // a {0} placeholder for the number, or string.Format throws.
                        break;
                    // Any other status clears both texts so stale values from an earlier status
                    // are not shown.
                    default:
                        this.AgentStatusDescription = string.Empty;
                        this.AgentStatusHyperlink = string.Empty;
                        break;
                }

                // This is raised only after both derived texts are set, so a listener reacting to
                // the status change reads texts that already match it.
                this.OnPropertyChanged("PackageDeploymentStatus");
            }
        }
        public string AgentStatusDescription
        {
            get
            {
                return this.agentStatusDescription;
            }

            set
            {
                this.agentStatusDescription = value;
                this.OnPropertyChanged("AgentStatusDescription");
            }
        }

        public string AgentStatusHyperlink
        {
            get
            {
                return this.agentStatusHyperlink;
            }

            set
            {
                this.agentStatusHyperlink = value;
                // A Success status stores an empty string rather than null, so bound views show
                // nothing instead of a stale link.
                this.OnPropertyChanged("AgentStatusHyperlink");
            }
        }

        public int Rollout
        {
            get
            {
                return this.rollout;
            }

            set
            {
                this.rollout = value;
                this.OnPropertyChanged("Rollout");
            }
        }

        /// <summary>
        /// The value is stored exactly as given; no time zone conversion or rounding happens here.
        /// </summary>
        public DateTime LastUpdatedTime
        {
            get
            {
                return this.lastUpdatedTime;
            }

            set
            {
                this.lastUpdatedTime = value;
                this.OnPropertyChanged("LastUpdatedTime");
            }
        }

        /// <summary>
        /// These backing fields are written only through the setters above, which keeps every
        /// change paired with its notification.
        /// </summary>
        private string name;
        private string domain;
        private PackageDeploymentStatus packageDeploymentStatus;
        private MigrationAgentError packageDeploymentDetail;
        private string agentStatusDescription;
        private string agentStatusHyperlink;
        private int rollout;
        private DateTime lastUpdatedTime;
    }
}
