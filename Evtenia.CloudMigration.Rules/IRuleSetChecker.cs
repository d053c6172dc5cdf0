/*
 * Contract for checking one endpoint against the loaded criteria and returning the rule
 * descriptors it matches.
 */
using Evtenia.CloudMigration.Common;

using System.Collections.Generic;

namespace Evtenia.CloudMigration.Rules
{
    public interface IRuleSetChecker
    {
        IList<RuleDescriptor> Check(CloudReadinessCriteria criteria, SecEndpoint endpoint);
    }
}
