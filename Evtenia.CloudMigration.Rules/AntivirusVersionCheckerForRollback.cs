/*
 * Reports an UnsupportedSavVersionsForRollback violation for an antivirus endpoint whose SAV
 * version is below the minimum set for its platform. It follows the same path as the migration
 * version check but uses a separate rule set. Check skips endpoints without the AntiVirus feature,
 * resolves the platform code and passes it to CheckVersionRule as the rule enum value.
 * CheckVersionRule reads the minimum from the rule's Value and adds one descriptor only when
 * IsMinimumSavVersion returns false.
 */
#pragma warning disable 1591 // Disables warnings for missing documentation

namespace Evtenia.CloudMigration.Rules
{
    using Evtenia.CloudMigration.Common;
    using System;
    using System.Collections.Generic;

    using SavVersionRule = Evtenia.CloudMigration.Common.SavVersionRule;

    /// <summary>
    /// A rule to determine eligibility for rollback, which must be at or above the specific Sav (av-only) version.
    /// </summary>
    public class AntivirusVersionCheckerForRollback : IRuleSetChecker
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
            var platformCode = endpoint.PlatformCode;

            // Resolving an Unknown code from SavLine keeps the lookup aimed at a platform-specific
            // rule instead of the Unknown entry.
            if ((int)PlatformGroup.Unknown == platformCode)
            {
                // Back-level endpoints don't report the PlatformCode feature
                // (whilst being migrated back-level endpoints will have zero value)
                platformCode = MtcUtility.GuessPlatform(endpoint.SavLine);
            }

            CheckVersionRule(criteria, (SavVersionRule)platformCode, endpoint, result);

            return result;
        }

        private static void CheckVersionRule(
            CloudReadinessCriteria criteria,
            SavVersionRule ruleToCheck,
            SecEndpoint endpoint,
            ICollection<RuleDescriptor> result)
        {
            string minimumSavVersion = criteria.GetRuleValue(
                RuleSet.UnsupportedSavVersionsForRollback,
                (int)ruleToCheck);

            // With no rule set, no rule for this platform, or a rule without a Value, the endpoint
            // is unconstrained and nothing is added.
            if (null == minimumSavVersion)
            {
                return;
            }

            if (IsMinimumSavVersion(minimumSavVersion, endpoint.SavVersion))
            {
                // compliant
                return;
            }

            // Both lookups find entries, since GetRuleValue has already read a value from this
            // rule set and rule.
            CloudReadinessCriteriaRuleSet versionConstraintRuleSet =
                criteria.GetRuleSetById(RuleSet.UnsupportedSavVersionsForRollback);

            CloudReadinessCriteriaRuleSetRule savVersionRule = criteria.GetRule(
                RuleSet.UnsupportedSavVersionsForRollback,
                (byte)ruleToCheck);

            result.Add(
                new RuleDescriptor(
                    RuleSet.UnsupportedSavVersionsForRollback,
                    versionConstraintRuleSet.Name,
                    savVersionRule.EnumValue,
                    savVersionRule.Name,
                    ParseHelpers.ToSeverityEnum(savVersionRule.Severity)));
        }

        private static bool IsMinimumSavVersion(string minimumVersionString, string endpointVersionString)
        {
            // The method answers "meets the minimum", so every doubtful case returns false and
            // becomes a violation: an empty version here, and unparseable versions below.
            if (string.IsNullOrEmpty(endpointVersionString))
            {
                return false;
            }

            // Strip out build number (eg endpoint version of "10.2 17 E399422C" is automatically older than "10.2.16")
            var splitArray = endpointVersionString.Split(' ');

            try
            {
                var minimumVersion = new Version(minimumVersionString);
                var endpointVersion = new Version(splitArray[0]);

                // Equal versions pass. With a minimum of "10.2.16", an endpoint reporting "10.2.16
                // 5" passes, while "10.2 17" fails because "10.2" has build -1, which is below 16.
                return endpointVersion.CompareTo(minimumVersion) >= 0;
            }
            catch (Exception e)
            {
                // ArgumentException also covers ArgumentOutOfRangeException, which a negative
                // version part raises; any other exception type propagates to the caller.
                if (e is ArgumentException || e is FormatException || e is OverflowException)
                {
                    return false;
                }

                throw;
            }
        }
    }
}
#pragma warning restore 1591
