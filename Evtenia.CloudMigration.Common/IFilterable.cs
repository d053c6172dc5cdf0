namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Interface for filterable objects
    /// </summary>
    public interface IFilterable
    {
        /// <summary>
        /// Gets the filter behaviour
        /// </summary>
        /// <returns>FilterBehaviour</returns>
        FilterBehaviour GetFilterBehaviour();

        /// <summary>
        /// Set the filter behaviour
        /// </summary>
        /// <param name="behaviour">FilterBehaviour</param>
        void SetFilterBehaviour(FilterBehaviour behaviour);
    }
}
