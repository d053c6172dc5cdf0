/*
 * Reports at most one unsupported-platform or unsupported-operating-system rule for an endpoint.
 * The platform is guessed from the endpoint's SavLine. A known platform with a matching rule wins,
 * and only otherwise is the operating system code checked.
 */
using System.Collections.Generic;
using System.Linq;
using Evtenia.CloudMigration.Common;

namespace Evtenia.CloudMigration.Rules
{
    public class PlatformChecker : IRuleSetChecker
    {
        public IList<RuleDescriptor> Check(CloudReadinessCriteria criteria, SecEndpoint endpoint)
        {
            var errors = new List<RuleDescriptor>();
            var platformRuleset = criteria.GetRuleSetById(RuleSet.UnsupportedPlatforms);
            int platformCode = MtcUtility.GuessPlatform(endpoint.SavLine);
            var platformRule = criteria.GetRule(RuleSet.UnsupportedPlatforms, platformCode);
            // The platform rule is used only when the rule set and the rule both exist and the
            // guessed code is not Unknown. If any of these fails, the result comes from the
            // operating system check instead.
            if (platformRuleset != null && platformRule != null && platformCode != (int)PlatformGroup.Unknown)
            {
                errors.Add(new RuleDescriptor(RuleSet.UnsupportedPlatforms, platformRuleset.Name, platformRule.EnumValue, platformRule.Name, platformRule.Severity.ToSeverityEnum()));
            }
            else
            {
                errors = CheckOperatingSystem(criteria, endpoint).ToList();
            }
            return errors;
        }
        
        private static IEnumerable<RuleDescriptor> CheckOperatingSystem(CloudReadinessCriteria criteria, SecEndpoint endpoint)
        {
            var errors = new List<RuleDescriptor>();
            var operatingSystemRuleset = criteria.GetRuleSetById(RuleSet.UnsupportedOperatingSystems);
            // The operating system code is cast to byte for the lookup. The method returns an
            // empty list when the rule set or the rule is missing.
            var operatingSystemRule = criteria.GetRule(RuleSet.UnsupportedOperatingSystems, (byte)endpoint.OperatingSystemCode);
            if (operatingSystemRuleset != null && operatingSystemRule != null)
            {
                errors.Add(new RuleDescriptor(RuleSet.UnsupportedOperatingSystems, operatingSystemRuleset.Name, operatingSystemRule.EnumValue, operatingSystemRule.Name, operatingSystemRule.Severity.ToSeverityEnum()));
            }

            return errors;
        }
    }
}
