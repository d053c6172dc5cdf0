using System.Collections.Generic;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Interface for inspecting users and their Group membership
    /// </summary>
    public interface IUserUtil
    {
        /// <summary>
        /// Gets the username for current user
        /// </summary>
        string GetCurrentUsername();

        /// <summary>
        /// Gets the collection of username and groups for current user
        /// </summary>
        IEnumerable<string> GetCurrentUserAndMembership();
    }
}
