/*
 * JSON model for the agent installer locations: a list of entries, each giving a platform name, a
 * beta flag and a URL.
 */
using System.Collections.Generic;

namespace Evtenia.CloudMigration.Cloud.ResponseObjects
{
    public class DeploymentAgentLocations
    {
        public IList<InstallerInfo> InstallerInfo { get; set; }
    }

    public class InstallerInfo
    {
        public string Platform { get; set; }
        public bool Beta { get; set; }
        public string Url { get; set; }
    }
}
