/*
 * Reports a reboot-required rule for an endpoint, returning at most one descriptor. It picks the
 * rule keyed by TamperProtection when that feature is installed, and the rule keyed by Nil
 * otherwise. Nothing is reported when the rule set or the chosen rule is absent.
 */
using System.Collections.Generic;
using System.Linq;
using Evtenia.CloudMigration.Common;

namespace Evtenia.CloudMigration.Rules
{
    public class RebootRequiredChecker : IRuleSetChecker
    {
        private readonly IRuleAssessmentData ruleAssessmentData;

        public RebootRequiredChecker(IRuleAssessmentData ruleAssessmentData)
        {
            this.ruleAssessmentData = ruleAssessmentData;
        }
        
        public IList<RuleDescriptor> Check(CloudReadinessCriteria criteria, SecEndpoint endpoint)
        {
            var errors = new List<RuleDescriptor>();
            var rebootRequiredTamperProtectionRuleSet = criteria.GetRuleSetById(RuleSet.RebootRequired);
            // An endpoint without TamperProtection installed looks up the Nil rule. So criteria
            // that define a Nil rule report it for every such endpoint.
            var rebootRequiredTamperProtectionRule = criteria.GetRule(RuleSet.RebootRequired, endpoint.InstalledFeatures.Contains(EndpointFeature.TamperProtection) ? (int)EndpointFeature.TamperProtection : (int)EndpointFeature.Nil);
            if (rebootRequiredTamperProtectionRuleSet != null && rebootRequiredTamperProtectionRule != null)
            {
                errors.Add(new RuleDescriptor(RuleSet.RebootRequired, rebootRequiredTamperProtectionRuleSet.Name, rebootRequiredTamperProtectionRule.EnumValue, rebootRequiredTamperProtectionRule.Name, rebootRequiredTamperProtectionRule.Severity.ToSeverityEnum()));
            }
            return errors;
        }
    }
}
