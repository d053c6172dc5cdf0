using System.Collections.Generic;
using System.Linq;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Migration ability of an endpoint: the rules it violates. Cloud ready when there are none.
    /// </summary>
    public class MigrationAbility : IMigrationAbility
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationAbility"/> class.
        /// </summary>
        /// <param name="notCloudReadyRules">Violated rules</param>
        public MigrationAbility(List<RuleDescriptor> notCloudReadyRules)
        {
            this.NotCloudReadyRules = notCloudReadyRules;
        }

        /// <inheritdoc />
        public IEnumerable<RuleDescriptor> NotCloudReadyRules { get; set; }

        /// <inheritdoc />
        public bool IsCloudReady()
        {
            return this.NotCloudReadyRules == null || !this.NotCloudReadyRules.Any();
        }
    }
}
