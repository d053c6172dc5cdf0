namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Description and remediation texts of a rule or rule set.
    /// </summary>
    public class RuleTextResource
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RuleTextResource"/> class without a severity;
        /// <see cref="RuleSeverity"/> is then empty.
        /// </summary>
        /// <param name="ruleSetId">Rule set id</param>
        /// <param name="ruleSetName">Rule set name</param>
        /// <param name="ruleName">Rule name</param>
        /// <param name="failureDescription">What causes the rule to fail</param>
        /// <param name="failureRemedy">What remediation is required</param>
        public RuleTextResource(int ruleSetId, string ruleSetName, string ruleName, string failureDescription, string failureRemedy)
        {
            this.RuleSetId = ruleSetId.ToString();
            this.RuleSetName = ruleSetName;
            this.RuleName = ruleName;
            this.FailureDescription = failureDescription;
            this.FailureRemedy = failureRemedy;
            this.RuleSeverity = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuleTextResource"/> class.
        /// </summary>
        /// <param name="ruleSetId">Rule set id</param>
        /// <param name="ruleSetName">Rule set name</param>
        /// <param name="ruleName">Rule name</param>
        /// <param name="failureDescription">What causes the rule to fail</param>
        /// <param name="failureRemedy">What remediation is required</param>
        /// <param name="ruleSeverity">Rule severity</param>
        public RuleTextResource(int ruleSetId, string ruleSetName, string ruleName, string failureDescription, string failureRemedy, RuleSeverity ruleSeverity)
            : this(ruleSetId, ruleSetName, ruleName, failureDescription, failureRemedy)
        {
            this.RuleSeverity = ruleSeverity.ToString();
        }

        /// <summary>Gets the rule set id as text, the key of the blocked reasons feedback.</summary>
        public string RuleSetId { get; }

        /// <summary>Gets the rule set name.</summary>
        public string RuleSetName { get; }

        /// <summary>Gets the rule name.</summary>
        public string RuleName { get; }

        /// <summary>Gets the rule severity name, empty when not given.</summary>
        public string RuleSeverity { get; }

        /// <summary>Gets a description of what causes the rule to fail.</summary>
        public string FailureDescription { get; }

        /// <summary>Gets a brief description of the remediation required.</summary>
        public string FailureRemedy { get; }

        /// <inheritdoc />
        public override string ToString()
        {
            return string.Format("{0} ({1}/{2})", this.RuleName, this.RuleSetId, this.RuleSetName);
        }
    }
}
