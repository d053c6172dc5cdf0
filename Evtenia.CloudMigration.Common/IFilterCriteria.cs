using System.Collections.Generic;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Interface for a collection of FilterCriterion
    /// </summary>
    public interface IFilterCriteria : IEnumerable<IFilterCriterion>
    {
        /// <summary>
        /// Returns a collection of filter names
        /// </summary>
        IEnumerable<string> FilterNames { get; }
    }
}
