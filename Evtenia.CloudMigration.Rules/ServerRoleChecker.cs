/*
 * Reports one rule descriptor for each server role on an endpoint that has a matching rule in the
 * UnsupportedServerRoles rule set.
 */
using Evtenia.CloudMigration.Common;

using System.Collections.Generic;
using System.Linq;

namespace Evtenia.CloudMigration.Rules
{
    public class ServerRoleChecker : IRuleSetChecker
    {
        public IList<RuleDescriptor> Check(CloudReadinessCriteria criteria, SecEndpoint endpoint)
        {
            // The rule set lookup is the same for every role. Each rule is found by the role's
            // integer value. A role gets a descriptor only when both lookups succeed, so an
            // endpoint with no roles gives an empty list, and a role listed twice gives two
            // descriptors.
            return endpoint.ServerRoles.
                            Select(role => new
                                           {
                                               role,
                                               matchingRuleSet = criteria.GetRuleSetById(RuleSet.UnsupportedServerRoles)
                                           }).
                            Select(roleWithRuleSet => new
                                        {
                                            roleWithRuleSet,
                                            matchingRule = criteria.GetRule(RuleSet.UnsupportedServerRoles, (int) roleWithRuleSet.role)
                                        }).
                            Where(r => r.roleWithRuleSet.matchingRuleSet != null && r.matchingRule != null).
                            Select(r => new RuleDescriptor(RuleSet.UnsupportedServerRoles,
                                                           r.roleWithRuleSet.matchingRuleSet.Name,
                                                           r.matchingRule.EnumValue,
                                                           r.matchingRule.Name,
                                                           r.matchingRule.Severity.ToSeverityEnum())).
                            ToList();
        }
    }
}
