/*
 * Returns at most one failure for an endpoint: the administrator-exclusion rule of the
 * Miscellaneous set, added only when the endpoint is excluded by an administrator and the criteria
 * hold both that rule set and that rule.
 */
using System.Collections.Generic;
using Evtenia.CloudMigration.Common;

namespace Evtenia.CloudMigration.Rules
{
    public class MiscellaneousRuleChecker : IRuleSetChecker
    {
        /// <summary>
        /// Reports the administrator exclusion failure, which always uses rule 1 of the
        /// Miscellaneous set.
        /// </summary>
        public IList<RuleDescriptor> Check(CloudReadinessCriteria criteria, SecEndpoint endpoint)
        {
            var ruleSet = criteria.GetRuleSetById(RuleSet.MiscellaneousRules);
            var rule = criteria.GetRule(RuleSet.MiscellaneousRules, (int)MiscellaneousRule.AdministratorExclusion);
            
            var miscellaneousErrors = new List<RuleDescriptor>();
            // If either the rule set or the rule is missing, the result is an empty list, even for
            // an excluded endpoint.
            if (ruleSet != null && rule != null)
            {
                if (endpoint.ExcludedByAdministrator)
                {
                    miscellaneousErrors.Add(new RuleDescriptor(RuleSet.MiscellaneousRules, ruleSet.Name, rule.EnumValue, rule.Name, rule.Severity.ToSeverityEnum()));
                }
            }
            
            return miscellaneousErrors;
        }
    }
}
