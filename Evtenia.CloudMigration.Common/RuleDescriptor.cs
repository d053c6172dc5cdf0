using System;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Identifies a rule an endpoint violates. Two descriptors are equal when all their values are equal.
    /// </summary>
    public class RuleDescriptor : IEquatable<RuleDescriptor>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RuleDescriptor"/> class.
        /// </summary>
        /// <param name="ruleSetId">Rule set id</param>
        /// <param name="ruleSetName">Rule set name</param>
        /// <param name="ruleId">Rule id within the rule set</param>
        /// <param name="ruleName">Rule name</param>
        /// <param name="severity">Rule severity</param>
        public RuleDescriptor(RuleSet ruleSetId, string ruleSetName, int ruleId, string ruleName, RuleSeverity severity)
        {
            this.RuleSetId = ruleSetId;
            this.RuleSetName = ruleSetName;
            this.RuleId = ruleId;
            this.RuleName = ruleName;
            this.Severity = severity;
        }

        /// <summary>Gets the rule set id.</summary>
        public RuleSet RuleSetId { get; }

        /// <summary>Gets the rule set name.</summary>
        public string RuleSetName { get; }

        /// <summary>Gets the rule id.</summary>
        public int RuleId { get; }

        /// <summary>Gets the rule name.</summary>
        public string RuleName { get; }

        /// <summary>Gets the rule severity.</summary>
        public RuleSeverity Severity { get; }

        /// <inheritdoc />
        public bool Equals(RuleDescriptor other)
        {
            return other != null
                   && this.RuleSetId == other.RuleSetId
                   && this.RuleSetName == other.RuleSetName
                   && this.RuleId == other.RuleId
                   && this.RuleName == other.RuleName
                   && this.Severity == other.Severity;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return this.Equals(obj as RuleDescriptor);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return ((int)this.RuleSetId * 397) ^ this.RuleId;
        }
    }
}
