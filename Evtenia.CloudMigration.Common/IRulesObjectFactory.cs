namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Interface for migration criteria checker factory
    /// </summary>
    public interface IRulesObjectFactory
    {
        /// <summary>
        /// Creates the rule set provider
        /// </summary>
        IRuleAssessmentData CreateRuleAssessmentData();

        /// <summary>
        /// Creates the migration criteria checker
        /// </summary>
        /// <returns>IMigrationCriteriaChecker</returns>
        IMigrationCriteriaChecker CreateMigrationCriteriaChecker();
    }
}
