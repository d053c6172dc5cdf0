using System;
using System.Collections.Generic;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Representation of an endpoint
    /// </summary>
    public interface ISecEndpoint
    {
        /// <summary>Gets the computer id.</summary>
        int ComputerId { get; }

        /// <summary>Gets the name.</summary>
        string Name { get; }

        /// <summary>Gets the name of the domain.</summary>
        string DomainName { get; }

        /// <summary>Gets the description.</summary>
        string Description { get; }

        /// <summary>Gets the name of the DNS.</summary>
        string DnsName { get; }

        /// <summary>Gets the ip4 address.</summary>
        string Ip4Address { get; }

        /// <summary>Gets the operating system code.</summary>
        int OperatingSystemCode { get; }

        /// <summary>Gets the platform code.</summary>
        int PlatformCode { get; }

        /// <summary>Gets the service pack.</summary>
        string ServicePack { get; }

        /// <summary>Gets the identity tag.</summary>
        string IdentityTag { get; }

        /// <summary>Gets the identity tag used to select an endpoint for migration.</summary>
        string IdentityTagForMigration { get; }

        /// <summary>Gets the time of the last message.</summary>
        DateTime LastMessageTime { get; }

        /// <summary>Gets the last logged on user.</summary>
        string LastLoggedOnUser { get; }

        /// <summary>Gets the RMS IP4 address.</summary>
        string RmsAddress { get; }

        /// <summary>Gets the SAV version.</summary>
        string SavVersion { get; }

        /// <summary>Gets the SAV line.</summary>
        string SavLine { get; }

        /// <summary>Gets a value indicating whether ADSync functionality has been automatically enabled by SEC.</summary>
        bool IsAdSyncAutoProtected { get; }

        /// <summary>Gets the group identifier.</summary>
        int GroupId { get; }

        /// <summary>Gets the group path.</summary>
        string GroupPath { get; }

        /// <summary>Gets the installed endpoint features.</summary>
        List<EndpointFeature> InstalledFeatures { get; }

        /// <summary>Gets the enabled endpoint features.</summary>
        List<EndpointFeature> ActiveFeatures { get; }

        /// <summary>Gets a list of active server roles</summary>
        List<ServerRole> ServerRoles { get; }

        /// <summary>Gets a value indicating whether [primary update location is unc path].</summary>
        bool PrimaryUpdateLocationIsUncPath { get; }

        /// <summary>Gets the primary update location.</summary>
        string PrimaryUpdateLocation { get; }

        /// <summary>Gets a value indicating whether configured as Admin exclusion.</summary>
        bool ExcludedByAdministrator { get; }

        /// <summary>Gets the exclusion reason.</summary>
        string ExclusionReason { get; }

        /// <summary>Gets the migration state.</summary>
        EndpointMigrationState MigrationState { get; }

        /// <summary>Gets the migration state timestamp.</summary>
        DateTime MigrationStateTimestamp { get; }

        /// <summary>Gets the migration identified errors</summary>
        string MigrationErrors { get; }

        /// <summary>Gets a value indicating whether the endpoint is currently selected.</summary>
        bool InCurrentSubestate { get; }
    }
}
