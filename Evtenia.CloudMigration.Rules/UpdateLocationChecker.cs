/*
 * Checks an endpoint's primary update location against a given list of supported UNC prefixes and
 * reports at most one UpdateLocations rule failure.
 */
using Evtenia.CloudMigration.Common;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Evtenia.CloudMigration.Rules
{
    public class UpdateLocationChecker : IRuleSetChecker
    {
        /// <summary>
        /// The list is expected to hold upper-cased prefixes, such as those built by
        /// RuleAssessmentData, because the endpoint path is upper-cased before matching.
        /// </summary>
        public UpdateLocationChecker(IList<string> supportedUpdateLocations, bool theRuleIsDisabled)
        {
            SupportedUpdateLocations = supportedUpdateLocations;
            TheRuleIsDisabled = theRuleIsDisabled;
        }

        private IList<string> SupportedUpdateLocations { get; }

        private bool TheRuleIsDisabled { get; }

        /// <summary>
        /// Each early return gives an empty list. This happens when the rule is disabled, when the
        /// endpoint lacks the Update feature, when the rule set is absent, or when the mismatch
        /// rule is absent.
        /// </summary>
        public IList<RuleDescriptor> Check(CloudReadinessCriteria criteria, SecEndpoint endpoint)
        {
            var failures = new List<RuleDescriptor>();

            if (TheRuleIsDisabled)
            {
                return failures;
            }

            if (!endpoint.InstalledFeatures.Contains(EndpointFeature.Update))
            {
                return failures;
            }

            var ruleSetMatch = criteria.GetRuleSetById(RuleSet.UpdateLocations);

            if (ruleSetMatch == null)
            {
                return failures;
            }

            var primaryUpdateLocationRuleMatch = criteria.GetRule(RuleSet.UpdateLocations, (int) Update.UnsupportedPrimaryUpdateLocation);

            // If the unsupported-location rule is missing, a non-UNC path falls through to the
            // mismatch check below.
            if (primaryUpdateLocationRuleMatch != null && !endpoint.PrimaryUpdateLocationIsUncPath)
            {
                // if the primary location is not a unc path, then we can't check it any further.
                failures.Add(new RuleDescriptor(RuleSet.UpdateLocations,
                                                ruleSetMatch.Name,
                                                primaryUpdateLocationRuleMatch.EnumValue,
                                                primaryUpdateLocationRuleMatch.Name,
                                                primaryUpdateLocationRuleMatch.Severity.ToSeverityEnum()));

                return failures;
            }

            var updateLocationMismatchMatch = criteria.GetRule(RuleSet.UpdateLocations, (int) Update.PrimaryUpdateLocationMismatch);

            if (updateLocationMismatchMatch == null)
            {
                return failures;
            }

            // This is a prefix match on the upper-cased path. For example, supported \\SRV1\SHARE\
            // accepts \\srv1\share\x. If the list is empty, Any returns false and the mismatch
            // failure is added.
            bool endpointUsingSupportedLocation = SupportedUpdateLocations.Any(loc => endpoint.PrimaryUpdateLocation.
                                                                                              ToUpper(CultureInfo.
                                                                                                          InvariantCulture).
                                                                                              StartsWith(loc,
                                                                                                         StringComparison.
                                                                                                             InvariantCulture));

            if (!endpointUsingSupportedLocation)
            {
                failures.Add(new RuleDescriptor(RuleSet.UpdateLocations,
                                                ruleSetMatch.Name,
                                                updateLocationMismatchMatch.EnumValue,
                                                updateLocationMismatchMatch.Name,
                                                updateLocationMismatchMatch.Severity.ToSeverityEnum()));
            }

            return failures;
        }
    }
}
