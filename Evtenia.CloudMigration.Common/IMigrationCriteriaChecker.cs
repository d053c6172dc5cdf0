using System.Collections.Generic;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Provide interface to the migration criteria checker
    /// </summary>
    public interface IMigrationCriteriaChecker
    {
        /// <summary>
        /// Gets or sets the available cloud features.
        /// </summary>
        ICollection<EndpointFeature> AvailableCloudFeatures { get; set; }

        /// <summary>
        /// Load a given set of criteria into data structure.
        /// </summary>
        /// <param name="newRules">Serialized criteria</param>
        void ReplaceRules(PersistedContents newRules);

        /// <summary>
        /// Refresh endpoint assessment data from SEC database.
        /// </summary>
        void RefreshAssessmentData();

        /// <summary>
        /// Return the migration ability of an endpoint
        /// </summary>
        /// <param name="endpoint">Endpoint to assess</param>
        /// <returns>An object exposing migration ability indicator</returns>
        IMigrationAbility GetMigrationAbility(SecEndpoint endpoint);

        /// <summary>
        /// Return a detailed rule description and remediation text for a given rule id
        /// </summary>
        /// <param name="ruleSetId">Rule set id</param>
        /// <param name="ruleId">Rule id</param>
        /// <param name="languageCode">Language code to retrieve</param>
        /// <returns>A tuple with description and remediation</returns>
        RuleTextResource GetRuleDescriptionAndRemediation(RuleSet ruleSetId, int ruleId, string languageCode);

        /// <summary>
        /// Return a detailed rule description and remediation text for a given rule id
        /// </summary>
        /// <param name="ruleSetId">Rule set id</param>
        /// <param name="ruleId">Rule id</param>
        /// <param name="languageCode">Language code to retrieve</param>
        /// <param name="ruleSeverity">Specify rule severity</param>
        /// <returns>A tuple with description and remediation</returns>
        RuleTextResource GetRuleDescriptionAndRemediation(
            RuleSet ruleSetId,
            int ruleId,
            string languageCode,
            RuleSeverity ruleSeverity);

        /// <summary>
        /// Gets description & remediation for a given RuleSet
        /// </summary>
        /// <param name="ruleSetId">RuleSet Id</param>
        /// <param name="languageCode">Language locale</param>
        /// <returns>RuleTextResource with description & remediation</returns>
        RuleTextResource GetRuleSetDescriptionAndRemediation(RuleSet ruleSetId, string languageCode);
    }
}
