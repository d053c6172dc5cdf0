/*
 * Checks an endpoint's features against readiness criteria and returns one rule descriptor for
 * each rule that applies. Check first reports required features that are missing, but only on
 * endpoints with no server roles. It then reports active and installed features that are listed as
 * unsupported. If the injected assessment data holds a cloud feature list, it also reports active
 * features that the cloud lacks. Each descriptor copies the rule set name, rule value, rule name
 * and severity from the matching criteria rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtenia.CloudMigration.Common;

namespace Evtenia.CloudMigration.Rules
{
    public class FeatureChecker : IRuleSetChecker
    {
        /// <summary>
        /// Supplies the cloud feature list; when that list is null or empty, Check returns only the
        /// core checks.
        /// </summary>
        private readonly IRuleAssessmentData ruleAssessmentData;

        public FeatureChecker(IRuleAssessmentData ruleAssessmentData)
        {
            this.ruleAssessmentData = ruleAssessmentData;
        }

        public IList<RuleDescriptor> Check(CloudReadinessCriteria criteria, SecEndpoint endpoint)
        {
            List<RuleDescriptor> errors = new List<RuleDescriptor>();

            // Any server role on the endpoint skips the required-feature block entirely.
            if (!endpoint.ServerRoles.Any())
            {
                var coreAgentFeaturesRuleSet = criteria.GetRuleSetById(RuleSet.RequiredFeatures);
                if (coreAgentFeaturesRuleSet != null)
                {
                    // Each rule's EnumValue is read as a feature and its rule is looked up again.
                    // A descriptor is made only when that rule exists and the feature is not
                    // installed. A severity string that ToSeverityEnum does not know throws here
                    // and aborts the whole check.
                    var requiredFeatures = coreAgentFeaturesRuleSet
                        .Rules
                        .Select(r => (EndpointFeature) r.EnumValue)
                        .ToList()
                        .Select(requiredFeature => new {requiredFeature, matchingRule = criteria.GetRule(RuleSet.RequiredFeatures, (int)requiredFeature) })
                        .Where(r => r.matchingRule != null && !endpoint.InstalledFeatures.Contains(r.requiredFeature))
                        .Select(r => new RuleDescriptor(RuleSet.RequiredFeatures, coreAgentFeaturesRuleSet.Name, r.matchingRule.EnumValue, r.matchingRule.Name, r.matchingRule.Severity.ToSeverityEnum()))
                        .ToList();

                    errors.AddRange(requiredFeatures);
                }
            }
            
            // Yields one descriptor per active feature that has a rule in the unsupported-active
            // set. The rule set is fetched again for every feature, and if that set is missing
            // there are no entries.
            var requirementErrors = endpoint.ActiveFeatures.Select(feature => new {feature, matchingRuleSet = criteria.GetRuleSetById(RuleSet.UnsupportedActiveFeatures) })
                .Select(r => new { r.feature, r.matchingRuleSet, matchingRule = criteria.GetRule(RuleSet.UnsupportedActiveFeatures, (int)r.feature)})
                .Where(r => r.matchingRuleSet != null && r.matchingRule != null).Select(r => new RuleDescriptor(RuleSet.UnsupportedActiveFeatures, r.matchingRuleSet.Name, r.matchingRule.EnumValue, r.matchingRule.Name, r.matchingRule.Severity.ToSeverityEnum()))
                .ToList();

            // Mirrors the active-feature query for installed features, except that the feature is
            // cast to byte for the rule lookup.
            var installedExcludedFeatures = endpoint.InstalledFeatures
                .Select(feature => new {feature, matchingRuleSet = criteria.GetRuleSetById(RuleSet.UnsupportedInstalledFeatures)})
                .Select(r => new { r.feature, r.matchingRuleSet, matchingRule = criteria.GetRule(RuleSet.UnsupportedInstalledFeatures, (byte)r.feature)})
                .Where(r => r.matchingRuleSet != null && r.matchingRule != null).Select(r => new RuleDescriptor(RuleSet.UnsupportedInstalledFeatures, r.matchingRuleSet.Name, r.matchingRule.EnumValue, r.matchingRule.Name, r.matchingRule.Severity.ToSeverityEnum()))
                .ToList();

            var union = requirementErrors;
            // When no installed feature matched, the active-feature list is used as it stands.
            // Otherwise Union joins the two lists, keeps active entries first and drops repeats by
            // RuleDescriptor equality.
            if(installedExcludedFeatures.Count > 0)
            {
                union = requirementErrors.Union(installedExcludedFeatures).ToList();
            }

            ICollection<EndpointFeature> cloudAvailableFeatures = this.ruleAssessmentData.AvailableCloudFeatures;

            if (cloudAvailableFeatures == null || cloudAvailableFeatures.Count == 0)
            {
                // ruleassesment data is not loaded so just return core checks
                errors.AddRange(union);
                return errors;
            }

            // An active feature with an unlicensed rule is reported only if the cloud feature list
            // does not contain it.
            var unsupportedFeaturesDataLoaded = endpoint.ActiveFeatures
                .Select(feature => new { feature, matchingRuleSet = criteria.GetRuleSetById(RuleSet.UnlicensedFeatures) })
                .Select(r => new { r.feature, r.matchingRuleSet, matchingRule = criteria.GetRule(RuleSet.UnlicensedFeatures, (int)r.feature) })
                .Where(r => r.matchingRuleSet != null && r.matchingRule != null && !cloudAvailableFeatures.Contains(r.feature))
                .Select(r => new RuleDescriptor(RuleSet.UnlicensedFeatures, r.matchingRuleSet.Name, r.matchingRule.EnumValue, r.matchingRule.Name, r.matchingRule.Severity.ToSeverityEnum()))
                .ToList();


            if (unsupportedFeaturesDataLoaded.Count == 0)
            {
                errors.AddRange(union);
                return errors;
            }

            // remove any duplicates
            foreach (var unsupportedFeatureDataLoaded in unsupportedFeaturesDataLoaded.ToList())
            {
                foreach (var unionFeature in union)
                {
                    // The outer loop walks a ToList copy, so removing entries from
                    // unsupportedFeaturesDataLoaded does not disturb the enumeration. An
                    // unlicensed entry is dropped when union already holds a descriptor with the
                    // same RuleId and RuleName.
                    if (unsupportedFeatureDataLoaded.RuleId == unionFeature.RuleId && unsupportedFeatureDataLoaded.RuleName == unionFeature.RuleName)
                    {
                        unsupportedFeaturesDataLoaded.Remove(unsupportedFeatureDataLoaded);
                    }
                }
            }

            // Union yields the core entries first and then appends the remaining unlicensed
            // entries.
            errors.AddRange(union.Union(unsupportedFeaturesDataLoaded).ToList());

            return errors;
        }
    }
}
