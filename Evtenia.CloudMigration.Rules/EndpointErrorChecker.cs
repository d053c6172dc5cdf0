#pragma warning disable 1591 // Disables warnings for missing documentation

namespace Evtenia.CloudMigration.Rules
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using log4net;

    using Evtenia.CloudMigration.Common;
    
    /// <summary>
    /// Returns a list of contributing rule sets and rules where the migration status of an endpoint is indicated as <see cref="EndpointMigrationState.EndpointError"/>.
    /// </summary>
    public class EndpointErrorChecker : IRuleSetChecker
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public IList<RuleDescriptor> Check(CloudReadinessCriteria criteria, SecEndpoint endpoint)
        {
            var result = new List<RuleDescriptor>();

            // Only interested in endpoints with error migration state.
            if (EndpointMigrationState.EndpointError != endpoint.MigrationState)
            {
                return result;
            }

            // individual error csl can be empty or several comma seperated values.
            IEnumerable<int> endpointErrorList = ParseEndpointErrorList(endpoint.MigrationErrors);

            CloudReadinessCriteriaRuleSet ruleSet = criteria.GetRuleSetById(RuleSet.EnpointErrors);

            // Without an endpoint-error rule set nothing is reported, even for known codes.
            if (null == ruleSet)
            {
                return result;
            }

            foreach (int error in endpointErrorList)
            {
                // Set the default rule enum, name and severity based on the enum value provided with migration errors.
                var enumValue = 999999;
                var name = "Cloud bootstrapper error code: " + error;
                var ruleSeverity = RuleSeverity.Warning;

                CloudReadinessCriteriaRuleSetRule errorRule = criteria.GetRule(RuleSet.EnpointErrors, error);

                if (null != errorRule)
                {
                    enumValue = error;
                    name = errorRule.Name;
                    ruleSeverity = ParseHelpers.ToSeverityEnum(errorRule.Severity);
                }

                // Duplicate codes in the list each produce their own violation.
                result.Add(new RuleDescriptor(RuleSet.EnpointErrors, ruleSet.Name, enumValue, name, ruleSeverity));
            }

            return result;
        }

        /// <summary>
        /// CSL may have multiple error codes, each are seperated by comma. This method parses and returns individual
        /// error codes.
        /// </summary>
        /// <param name="errorCsl">
        /// Comma seperated list of error codes.
        /// </param>
        /// <returns>
        /// Individual error code list.
        /// </returns>
        private static IEnumerable<int> ParseEndpointErrorList(string errorCsl)
        {
            var errorList = new List<int>();

            string[] rawErrors = errorCsl.Split(',');

            foreach (string rawError in rawErrors)
            {
                try
                {
                    // int.Parse allows surrounding spaces, so "12, 7" parses. A value too large
                    // for an int throws OverflowException, which is not caught here.
                    errorList.Add(int.Parse(rawError));
                }
                catch (FormatException)
                {
                    Logger.ErrorFormat("Failed to parse an endpoint error list: {0} ({1})", rawError, errorCsl);
                }
            }

            return errorList;
        }
    }
}
#pragma warning restore 1591
