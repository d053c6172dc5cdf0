using Evtenia.CloudMigration.Cloud;
using System;

namespace Evtenia.CloudMigration.Coordinator
{
    /// <summary>
    /// Event arguments used for event triggered when version information
    /// in metadata changes.
    /// 
    /// e.g. MTC_CONFIGURATION_VERSION received is different from what was
    /// used to generate the configuration for customer's Migration rules
    /// </summary>
    public class VersionEventArgs : EventArgs
    {
        /// <summary>
        /// Updated metadata holding version information
        /// e.g. MTC_CONFIGURATION_VERSION
        /// </summary>
        public MtcMetadata MtcMetadata { get; set; }
    }
}
