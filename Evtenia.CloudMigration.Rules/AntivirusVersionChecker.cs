/*
 * Reports an UnsupportedSavVersions violation for an antivirus endpoint whose SAV version is below
 * the minimum set for its platform in the criteria. Check ignores endpoints without the AntiVirus
 * feature, works out the platform code and passes it to CheckVersionRule. CheckVersionRule reads
 * the minimum version from that platform's rule Value and adds one RuleDescriptor, built from the
 * rule set and rule, only when IsSavVersionOlderThan says the endpoint is older.
 */
#pragma warning disable 1591 // Disables warnings for missing documentation

namespace Evtenia.CloudMigration.Rules
{
    using Evtenia.CloudMigration.Common;
    using System;
    using System.Collections.Generic;

    using SavVersionRule = Evtenia.CloudMigration.Common.SavVersionRule;

    public class AntivirusVersionChecker : IRuleSetChecker
    {
        public IList<RuleDescriptor> Check(CloudReadinessCriteria criteria, SecEndpoint endpoint)
        {
            var result = new List<RuleDescriptor>();

            // sav version requirement can only apply to antivirus endpoints.
            if (!endpoint.InstalledFeatures.Contains(EndpointFeature.AntiVirus))
            {
                return result;
            }

            // Endpoint's platform code
            var platformCode = (endpoint.PlatformCode == (int)PlatformGroup.Unknown) ? MtcUtility.GuessPlatform(endpoint.SavLine) : endpoint.PlatformCode;

            CheckVersionRule(criteria, (SavVersionRule)platformCode, endpoint, result);

            return result;
        }

        private static void CheckVersionRule(
            CloudReadinessCriteria criteria,
            SavVersionRule ruleToCheck,
            SecEndpoint endpoint,
            ICollection<RuleDescriptor> result)
        {
            string minimumSavVersion = criteria.GetRuleValue(RuleSet.UnsupportedSavVersions, (int)ruleToCheck);
            // Null means the rule set is missing, this platform has no rule, or the rule has no
            // Value; the platform then has no minimum and nothing is reported.
            if (null == minimumSavVersion)
            {
                return;
            }

            if (!IsSavVersionOlderThan(minimumSavVersion, endpoint.SavVersion))
            {
                return;
            }

            // Both lookups find entries here, because GetRuleValue has just read a value from the
            // same rule set and rule.
            CloudReadinessCriteriaRuleSet savVersionRuleSet = criteria.GetRuleSetById(RuleSet.UnsupportedSavVersions);
            CloudReadinessCriteriaRuleSetRule savVersionRule = criteria.GetRule(RuleSet.UnsupportedSavVersions, (int)ruleToCheck);

            result.Add(new RuleDescriptor(RuleSet.UnsupportedSavVersions, savVersionRuleSet.Name, savVersionRule.EnumValue, savVersionRule.Name, ParseHelpers.ToSeverityEnum(savVersionRule.Severity)));
        }
        
        private static bool IsSavVersionOlderThan(string requiredVersionString, string endpointVersionString)
        {
            // A missing endpoint version counts as older, so the endpoint is reported.
            if (string.IsNullOrEmpty(endpointVersionString))
            {
                return true;
            }

            // Strip out build number (eg endpoint version of "10.2 17 E399422C" is automatically older than "10.2.16")
            var splitArray = endpointVersionString.Split(' ');

            try
            {
                var requiredVersion = new Version(requiredVersionString);
                // System.Version needs two to four dot-separated parts. With the build suffix
                // dropped, "10.2" is below "10.2.16" because its undefined build part is -1.
                var endpointVersion = new Version(splitArray[0]);

                return endpointVersion.CompareTo(requiredVersion) < 0;
            }
            catch (Exception e)
            {
                // Unparseable input on either side, such as a single-part "10" or a part above
                // Int32.MaxValue, is treated as older, so the endpoint is flagged rather than
                // passed; any other exception type propagates.
                if (e is ArgumentException || e is FormatException || e is OverflowException)
                {
                    return true;
                }

                throw;
            }
        }
    }
}
