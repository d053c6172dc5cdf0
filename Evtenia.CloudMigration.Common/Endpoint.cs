using System.Collections.Generic;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// An endpoint as presented by the coordinator: its SEC data, its migration ability and the
    /// texts describing why it is not cloud ready. Two endpoints are equal when their SEC computer
    /// ids are equal, so a refreshed instance replaces the one it was created for.
    /// </summary>
    public class Endpoint
    {
        /// <summary>Gets or sets the SEC data of the endpoint.</summary>
        public SecEndpoint Sec { get; set; }

        /// <summary>Gets or sets the migration ability of the endpoint.</summary>
        public IMigrationAbility MigrationAbility { get; set; }

        /// <summary>Gets or sets a value indicating whether the endpoint is marked for migration.</summary>
        public bool Migrate { get; set; }

        /// <summary>Gets or sets the description and remediation of each violated rule.</summary>
        public IEnumerable<RuleTextResource> RuleDescriptionAndRemediations { get; set; } = new List<RuleTextResource>();

        /// <summary>Gets or sets the description and remediation of each violated rule set.</summary>
        public List<RuleTextResource> NotCloudReadyRuleSetDescriptionAndRemediations { get; set; } = new List<RuleTextResource>();

        /// <summary>Gets or sets the highest severity of the violated rules.</summary>
        public RuleSeverity Severity { get; set; }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            Endpoint other = obj as Endpoint;
            return other?.Sec != null && this.Sec != null && other.Sec.ComputerId == this.Sec.ComputerId;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return this.Sec?.ComputerId ?? 0;
        }
    }
}
