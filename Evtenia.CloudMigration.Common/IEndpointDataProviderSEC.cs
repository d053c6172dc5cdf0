using System;
using System.Collections.Generic;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Provide interface to the Sec endpoint data layer
    /// </summary>
    public interface IEndpointDataProviderSec
    {
        /// <summary>
        /// Property to keep track and work on a single sub-estate.
        /// </summary>
        int SubEstateId { get; set; }

        /// <summary>
        /// Fetch active sub-estate by calling the available stored proc.
        /// </summary>
        void InitializeActiveSubEstate();

        /// <summary>
        /// Fetch managed endpoints from SEC Database.
        /// A managed endpoint is one that's registered directly agains this SEC.
        /// Chained SECs are currently not supported.
        /// </summary>
        /// <returns>A sequence of SEC endpoints</returns>
        Tuple<IEnumerable<SecEndpoint>, IEnumerable<SecEndpoint>> GetAllManagedEndpoints();

        /// <summary>
        /// Get all groups with endpoints to migrate
        /// </summary>
        /// <param name="userOrGroups">List of user or group the user belongs to</param>
        /// <returns>List of group paths</returns>
        IEnumerable<KeyValuePair<string, int>> GetCustomSubEstates(IEnumerable<string> userOrGroups);

        /// <summary>
        /// Return a list of endpoints and their current migration status on which a change
        /// has occurred since a given moment in time.
        /// </summary>
        /// <param name="sinceUtc">Timestamp expressed in Universal Time Coordinates</param>
        IEnumerable<SecEndpoint> GetEndpointsWithChangedMigrationStatus(DateTime sinceUtc);

        /// <summary>
        /// Get the number of endpoints that are unmanaged, which includes not migrated and migration failed
        /// </summary>
        int GetNumberOfUnmanagedEndpoints();

        /// <summary>
        /// Gets the list of endpoints to migrate
        /// </summary>
        /// <returns>List of endpoints to migrate</returns>
        IList<string> GetEndpointMigrationList(bool addGroupPaths);

        /// <summary>
        /// Returns the SEC instance unique identifier.
        /// </summary>
        string GetServerGuid();

        /// <summary>
        /// Updates a set of endpoints to be excluded from migration.
        /// </summary>
        /// <param name="reason">Reason why these endpoints must not be migrated.</param>
        /// <param name="computerIdList">List of endpoints to exempt.</param>
        void AddExclusion(string reason, IList<int> computerIdList);

        /// <summary>
        /// Removes a set of endpoints from exemption list.
        /// </summary>
        /// <param name="computerIdList">A group of endpoints to remove from exemption.</param>
        void RemoveComputersFromExclusions(IList<int> computerIdList);

        /// <summary>
        /// Update all endpoint active and migration status by querying the database statuses.
        /// </summary>
        void RefreshEndpointReportedStates();

        /// <summary>
        /// Update the MigrationAgent reported states of all endpoints.
        /// </summary>
        void RefreshMigrationAgentReportedStates();

        /// <summary>
        /// Check for recent updates(based on given timeoutInMinutes) to "migrating" states 
        /// and mark the ones with dead packages as Unknown.
        /// </summary>
        /// <param name="migratingTimeoutInMinutes">timeout in minutes to mark pending state as "migration timeout".</param>
        void RefreshMigratingTimeoutStates(int migratingTimeoutInMinutes);

        /// <summary>
        /// Check and update any endpoints that haven't been checked-in
        /// based on the given pendingTimeoutInMinutes.
        /// </summary>
        /// <param name="pendingTimeoutInMinutes">timeout in minutes to mark pending state as "migration timeout".</param>
        /// <param name="pendingTimeoutOfflineInMinutes">timeout in minutes to mark pending state
        /// for offline endpoints as "migration timeout".</param>
        void RefreshPendingTimeoutStates(int pendingTimeoutInMinutes, int pendingTimeoutOfflineInMinutes);

        /// <summary>
        /// Check and update any "in-cloud" state endpoints based on given timeout in minutes.
        /// </summary>
        /// <param name="criticalTimeoutInMinutes">timeout in minutes to mark in-cloud so "migration timeout" </param>
        void RefreshInCloudStates(int criticalTimeoutInMinutes);

        /// <summary>
        /// Update a set of endpoints migration status to In-Cloud.
        /// </summary>
        /// <param name="computerIdList">List of endpoints to be updated.</param>
        /// <param name="rule">origin of the state, inferred from the given rule parameter</param>
        void SetInCloudState(List<int> computerIdList, EndpointMatchingRule rule);

        /// <summary>
        /// Reset migration to pending state for a set of endpoints.
        /// </summary>
        /// <param name="computerIdList">List of endpoints to be updated.</param>
        /// <param name="rule">origin of the state, inferred from the given rule parameter</param>
        void SetMigratingState(List<int> computerIdList, EndpointMatchingRule rule);

        /// <summary>
        /// Creates a new migration job and associates it with the list of selected endpoints.
        /// </summary>
        /// <param name="jobTag">Unique migration job identifier.</param>
        /// <param name="computerIdList">List of selected endpoint identifiers.</param>
        void StartMigration(string jobTag, IEnumerable<int> computerIdList);

        /// <summary>
        /// Gets the migration job identifier from database
        /// </summary>
        /// <returns>Tuple consiting of job Id and selection start time</returns>
        Tuple<int, DateTime> GetLatestMigrationJobId();

        /// <summary>
        /// Deletes a migration job.
        /// </summary>
        /// <param name="jobId">Job identifier.</param>
        void DeleteMigrationJob(int jobId);

        /// <summary>
        /// Restore endpoints migration status to not migrated for those stuck in a pending
        /// state.
        /// </summary>
        void ResetPendingStates();

        /// <summary>
        /// Get the first available license family from available licenses.
        /// </summary>
        /// <returns>Name of the SEC license's first family entry.</returns>
        string GetSecLicenseFamily();

        /// <summary>
        /// Update a set of endpoints migration status to Critical Error.
        /// </summary>
        /// <param name="computerIdList">List of endpoints to be updated.</param>
        /// <param name="rule">origin of the state, inferred from the given rule</param>
        void SetCloudErrorState(List<int> computerIdList, EndpointMatchingRule rule);

        /// <summary>
        /// Get software update management server credentials
        /// </summary>
        /// <returns>Credentials in CID in the database</returns>
        IList<string> GetSumUpdateCredentials();

        /// <summary>
        /// Get list of downstream locations for software update management
        /// </summary>
        /// <returns>List of locations in the CID in database</returns>
        IList<UpdateLocation> GetSumDownstreamLocations();

        /// <summary>
        /// Get MigrationAgentStatusList where we ignore the entries in it with "NotLatest" version status.
        /// </summary>
        IEnumerable<MigrationAgentStatus> GetMigrationAgentStatusList();

        /// <summary>
        /// Update the <see cref="MigrationAgentStatus"/> only for those migration agents whose version status is 'not latest'
        /// </summary>
        void SetMigrationAgentStatus(int status, int jobId);

        /// <summary>
        /// Get a list of deleted migrated computers in the database
        /// </summary>
        IEnumerable<Tuple<int, int>> GetDeletedMigratedComputersByOs();

        /// <summary>
        /// Get a list of deleted migrated with error computers in the database
        /// </summary>
        IEnumerable<Tuple<int, int>> GetDeletedMigratedWithErrComputersByOs();

        /// <summary>
        /// Whether the user is allowed to migrate based on the allowed and denied access list
        /// </summary>
        /// <param name="namesAndGroup">user name or its groups its belonged to</param>
        /// <returns>True if user is allow to migrate</returns>
        bool IsUserAllowedToMigrate(IEnumerable<string> namesAndGroup);


        /// <summary>
        /// Check and update rolled back to Unknown state computers if needed and reset the reported states.
        /// </summary>
        /// <param name="unknownStateTimeoutInMinutes">timeout in minutes to mark MA State as Unknown.</param>
        void ResetRolledBackComputers(int unknownStateTimeoutInMinutes);
    }
}
