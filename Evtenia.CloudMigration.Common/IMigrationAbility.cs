using System.Collections.Generic;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Interface for migration ability criteria check
    /// </summary>
    public interface IMigrationAbility
    {
        /// <summary>
        /// Gets migration ability cloud readiness
        /// </summary>
        IEnumerable<RuleDescriptor> NotCloudReadyRules { get; set; }

        /// <summary>
        /// Check whether cloud ready
        /// </summary>
        /// <returns>True if cloud ready</returns>
        bool IsCloudReady();
    }
}
