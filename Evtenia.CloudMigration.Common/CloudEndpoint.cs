using System;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// An endpoint as known to Central (cloud).
    /// </summary>
    public class CloudEndpoint
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudEndpoint"/> class.
        /// </summary>
        /// <param name="healthStatus">Health status</param>
        /// <param name="name">Endpoint name</param>
        /// <param name="domainName">Domain name</param>
        /// <param name="ipAddress">IP address</param>
        /// <param name="macAddress">MAC address</param>
        /// <param name="operatingSystem">Operating system</param>
        /// <param name="platform">Platform</param>
        /// <param name="release">Operating system release</param>
        /// <param name="identityTag">Evtenia identity tag (Central machine id)</param>
        /// <param name="cloudId">Central endpoint id</param>
        /// <param name="lastReportedAt">Time of the last report</param>
        /// <param name="status">Status</param>
        /// <param name="lastUpdateTime">Time of the last successful update, DateTime.MinValue when unknown</param>
        /// <param name="lastRegisteredAt">Time of the registration, DateTime.MinValue when unknown</param>
        public CloudEndpoint(
            int healthStatus,
            string name,
            string domainName,
            string ipAddress,
            string macAddress,
            string operatingSystem,
            PlatformGroup platform,
            string release,
            string identityTag,
            string cloudId,
            DateTime lastReportedAt,
            string status,
            DateTime lastUpdateTime,
            DateTime lastRegisteredAt)
        {
            this.Name = name;
            this.DomainName = domainName;
            this.IdentityTag = identityTag;
            this.LastUpdateTime = lastUpdateTime;
            this.LastRegisteredAt = lastRegisteredAt;
        }

        /// <summary>Gets the name.</summary>
        public string Name { get; }

        /// <summary>Gets the name of the domain.</summary>
        public string DomainName { get; }

        /// <summary>Gets the identity tag (Central machine id).</summary>
        public string IdentityTag { get; }

        /// <summary>Gets the time of the last successful update (UTC).</summary>
        public DateTime LastUpdateTime { get; }

        /// <summary>Gets the time of the registration (UTC).</summary>
        public DateTime LastRegisteredAt { get; }
    }
}
