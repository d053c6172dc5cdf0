using System.Collections.Generic;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Rules used by migration criteria checker
    /// </summary>
    public interface IRuleAssessmentData
    {
        /// <summary>
        /// The cid rule level
        /// </summary>
        CidRuleLevel TheCidRuleLevel { get; }

        /// <summary>
        /// Value indicating if the ADSync rules should not be run.
        /// </summary>
        bool SuppressAdSyncRuleAssessment { get; }

        /// <summary>
        /// Gets supported update locations
        /// </summary>
        IList<string> SupportedUpdateLocations { get; }

        /// <summary>
        /// Gets server reboot option
        /// </summary>
        RebootOption ServerRebootOption { get; }

        /// <summary>
        /// Gets work station reboot option
        /// </summary>
        RebootOption WorkstationRebootOption { get; }

        /// <summary>
        /// Gets or sets available cloud features
        /// </summary>
        ICollection<EndpointFeature> AvailableCloudFeatures { get; set; }

        /// <summary>
        /// Gets the current set of rules.
        /// </summary>
        PersistedContents GetTheRules();

        /// <summary>
        /// Gets the default, unmodified set of rules.
        /// </summary>
        PersistedContents GetTheDefaultRules();

        /// <summary>
        /// Makes the rule set compatible with a given set of rules, downloaded from Cloud.
        /// </summary>
        /// <param name="rulesXml">XML-formatted, downloaded set of rules.</param>
        /// <returns>True if rules were updated, false if not.</returns>
        bool SyncWithDownloadedRules(string rulesXml);

        /// <summary>
        /// Reload data.
        /// </summary>
        void Refresh();
    }
}
