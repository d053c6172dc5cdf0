using Evtenia.CloudMigration.Common;

namespace Evtenia.CloudMigration.Coordinator
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Agent status update event arguments
    /// </summary>
    public class AgentEventArgs : EventArgs
    {
        /// <summary>
        /// Agent status list
        /// </summary>
        public IList<MigrationAgentStatus> Agents { get; set; }

        /// <summary>
        /// Latest agent bootstrap rollout number
        /// </summary>
        public int LatestRollout { get; set; }
    }
}
