namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Interface for FilterCriterion
    /// </summary>
    public interface IFilterCriterion
    {
        /// <summary>
        /// Gets a value indicating if the filter is applied
        /// </summary>
        bool IsApplied { get; }

        /// <summary>
        /// Filter's name
        /// </summary>
        string FilterName { get; }

        /// <summary>
        /// Filter's value
        /// </summary>
        string FilterValue { get; }

        /// <summary>
        /// Gets a value indicating if the filter match should be exact or if it should include values above and below
        /// </summary>
        bool ExactMatch { get; }
    }
}
