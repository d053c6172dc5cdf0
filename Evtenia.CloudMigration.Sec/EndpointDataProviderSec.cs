using log4net;
using Evtenia.CloudMigration.Common;
using SelnoRen;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Evtenia.CloudMigration.Sec
{
    /// <summary>
    /// Reads and changes the endpoint data of the console database. Every member opens a new
    /// <see cref="SecDataDataContext"/> and calls the function, procedure or table of the same
    /// purpose inside the retry of <see cref="DatabaseErrorHandler"/>.
    /// List parameters go to the database as one string:
    /// <list type="bullet">
    /// <item>@ComputerIdList: the computer ids as decimal integers separated by commas, with no
    /// spaces, e.g. "1,2,3"; an empty list is the empty string.</item>
    /// <item>@UserOrGroupList and @usersAndGroups: the account names (DOMAIN\name) separated by
    /// commas, as they are given.</item>
    /// </list>
    /// Table values read here: the server's unique identifier is the Value of the Parameter row
    /// named ServerGuid; the licence family is the first non-empty LicenseFamily of
    /// LatestDataCustomerSetting in ID order; the update credentials are the UserName of each
    /// EvteniaAccount in ID order. MigrationStateTimestamp is UTC.
    /// </summary>
    public class EndpointDataProviderSec : IEndpointDataProviderSec, IDisposable
    {
        /// <summary>
        /// Agent status the coordinator writes when it cleans up the package of a previous account
        /// (MigrationCoordinator.CleanupOldUserData): that agent's package is not the latest one.
        /// </summary>
        private const int NotLatestAgentStatus = 9999;

        private const string ServerGuidParameterName = "ServerGuid";

        private readonly string computerName;
        private readonly string connectionString;
        private readonly ITransientDatabaseErrorHandler databaseErrorHandler;
        private readonly SecDatabaseAccessIdentity databaseUser;
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="EndpointDataProviderSec"/> class.
        /// </summary>
        /// <param name="computerName">Name of this computer; its migration agent status is written under its computer id.</param>
        /// <param name="databaseAccessConfiguration">Connection string and retry policy.</param>
        public EndpointDataProviderSec(string computerName, DatabaseAccessConfiguration databaseAccessConfiguration)
        {
            Logger.Debug("Entering...");

            if (databaseAccessConfiguration == null)
            {
                throw new ArgumentNullException(nameof(databaseAccessConfiguration));
            }

            this.computerName = computerName;
            connectionString = databaseAccessConfiguration.ConnectionString;

            // As in DataPersistence: identity helper failures are only logged, and the operations
            // then run under the calling identity.
            databaseUser = DataPersistence.CreateDatabaseUser();

            databaseErrorHandler = new DatabaseErrorHandler(
                databaseAccessConfiguration.RetryCount,
                databaseAccessConfiguration.RetryIntervalInMilliseconds,
                databaseUser);
        }

        /// <summary>
        /// The active subestate; endpoints in it are the visible ones.
        /// </summary>
        public int SubEstateId { get; set; }

        /// <summary>
        /// Makes the first custom subestate (lowest ID) the active one; with none, SubEstateId is
        /// left as it is.
        /// </summary>
        public void InitializeActiveSubEstate()
        {
            Logger.Debug("Initializing the active subestate...");

            int? firstSubEstateId = WithNewContext(secDataContext => secDataContext.vCustomSubestates.OrderBy(x => x.ID).Select(x => (int?)x.ID).FirstOrDefault());

            if (firstSubEstateId.HasValue)
            {
                SubEstateId = firstSubEstateId.Value;
            }
        }

        /// <summary>
        /// All endpoints of the console, split by the active subestate: Item1 those in it
        /// (InCurrentSubestate true), Item2 the others.
        /// </summary>
        public Tuple<IEnumerable<SecEndpoint>, IEnumerable<SecEndpoint>> GetAllManagedEndpoints()
        {
            Logger.Debug("Getting managed computers...");

            List<SecEndpoint> endpoints = GetEndpoints(null);
            return new Tuple<IEnumerable<SecEndpoint>, IEnumerable<SecEndpoint>>(
                endpoints.Where(x => x.InCurrentSubestate).ToList(),
                endpoints.Where(x => !x.InCurrentSubestate).ToList());
        }

        /// <summary>
        /// Subestates the given users and groups may see, as (Name, ID) pairs.
        /// </summary>
        public IEnumerable<KeyValuePair<string, int>> GetCustomSubEstates(IEnumerable<string> userOrGroups)
        {
            Logger.Debug("Getting custom subestates...");

            string userOrGroupList = string.Join(",", userOrGroups);
            return WithNewContext(secDataContext => secDataContext.SubestatesOfUser(userOrGroupList).Select(x => new KeyValuePair<string, int>(x.Name, x.ID)).ToList());
        }

        /// <summary>
        /// Endpoints of the active subestate whose MigrationStateTimestamp is at or after sinceUtc.
        /// </summary>
        public IEnumerable<SecEndpoint> GetEndpointsWithChangedMigrationStatus(DateTime sinceUtc)
        {
            Logger.Debug("Getting computers with changed migration state...");

            return GetEndpoints(sinceUtc).Where(x => x.InCurrentSubestate).ToList();
        }

        public int GetNumberOfUnmanagedEndpoints()
        {
            return WithNewContext(secDataContext => secDataContext.NumberOfUnmanagedEndpoints() ?? 0);
        }

        /// <summary>
        /// The lines of the migration list of the latest migration job.
        /// </summary>
        public IList<string> GetEndpointMigrationList(bool addGroupPaths)
        {
            return WithNewContext(secDataContext => secDataContext.EndpointMigrationList(addGroupPaths).Select(x => x.Entry).ToList());
        }

        /// <summary>
        /// The Value of the Parameter row named ServerGuid, or null when there is none.
        /// </summary>
        public string GetServerGuid()
        {
            return WithNewContext(secDataContext => secDataContext.Parameters.Where(x => x.Name == ServerGuidParameterName).Select(x => x.Value).FirstOrDefault());
        }

        public void AddExclusion(string reason, IList<int> computerIdList)
        {
            Logger.Debug("Excluding computers...");

            string computerIds = ToComputerIdList(computerIdList);
            WithNewContext(secDataContext => secDataContext.AddExclusion(reason, computerIds));
        }

        public void RemoveComputersFromExclusions(IList<int> computerIdList)
        {
            Logger.Debug("Reincluding computers...");

            string computerIds = ToComputerIdList(computerIdList);
            WithNewContext(secDataContext => secDataContext.RemoveExclusions(computerIds));
        }

        public void RefreshEndpointReportedStates()
        {
            WithNewContext(secDataContext => secDataContext.RefreshEndpointReportedStates());
        }

        public void RefreshMigrationAgentReportedStates()
        {
            WithNewContext(secDataContext => secDataContext.RefreshMigrationAgentReportedStates());
        }

        public void RefreshMigratingTimeoutStates(int migratingTimeoutInMinutes)
        {
            WithNewContext(secDataContext => secDataContext.RefreshMigratingTimeoutStates(migratingTimeoutInMinutes));
        }

        public void RefreshPendingTimeoutStates(int pendingTimeoutInMinutes, int pendingTimeoutOfflineInMinutes)
        {
            WithNewContext(secDataContext => secDataContext.RefreshPendingTimeoutStates(pendingTimeoutInMinutes, pendingTimeoutOfflineInMinutes));
        }

        public void RefreshInCloudStates(int criticalTimeoutInMinutes)
        {
            WithNewContext(secDataContext => secDataContext.RefreshInCloudStates(criticalTimeoutInMinutes));
        }

        /// <summary>
        /// SetStateInCloud with the rule's value as RuleID.
        /// </summary>
        public void SetInCloudState(List<int> computerIdList, EndpointMatchingRule rule)
        {
            string computerIds = ToComputerIdList(computerIdList);
            WithNewContext(secDataContext => secDataContext.SetStateInCloud((int)rule, computerIds));
        }

        /// <summary>
        /// SetStateMigrating with the rule's value as RuleID.
        /// </summary>
        public void SetMigratingState(List<int> computerIdList, EndpointMatchingRule rule)
        {
            string computerIds = ToComputerIdList(computerIdList);
            WithNewContext(secDataContext => secDataContext.SetStateMigrating((int)rule, computerIds));
        }

        /// <summary>
        /// AddMigrationJob: creates the job with the tag and marks its computers pending.
        /// </summary>
        public void StartMigration(string jobTag, IEnumerable<int> computerIdList)
        {
            Logger.Debug("Adding a migration job...");

            string computerIds = ToComputerIdList(computerIdList);
            WithNewContext(secDataContext => secDataContext.AddMigrationJob(jobTag, computerIds));
        }

        /// <summary>
        /// Id and start time of the latest migration job; (0, DateTime.MinValue) when there is none.
        /// </summary>
        public Tuple<int, DateTime> GetLatestMigrationJobId()
        {
            return WithNewContext(secDataContext =>
            {
                return secDataContext.LatestMigrationJobId().Select(x => new Tuple<int, DateTime>(x.ID, x.InsertedAt)).FirstOrDefault()
                       ?? new Tuple<int, DateTime>(0, DateTime.MinValue);
            });
        }

        public void DeleteMigrationJob(int jobId)
        {
            Logger.Debug("Deleting a migration job...");

            WithNewContext(secDataContext => secDataContext.DeleteMigrationJob(jobId));
        }

        public void ResetPendingStates()
        {
            WithNewContext(secDataContext => secDataContext.ResetPendingStates());
        }

        /// <summary>
        /// The first non-empty LicenseFamily of LatestDataCustomerSetting in ID order, or null.
        /// </summary>
        public string GetSecLicenseFamily()
        {
            return WithNewContext(secDataContext => secDataContext.LatestDataCustomerSetting.Where(x => x.LicenseFamily != null && x.LicenseFamily != string.Empty).OrderBy(x => x.ID).Select(x => x.LicenseFamily).FirstOrDefault());
        }

        /// <summary>
        /// SetStateCloudError; the procedure takes no rule, so the rule is not stored.
        /// </summary>
        public void SetCloudErrorState(List<int> computerIdList, EndpointMatchingRule rule)
        {
            string computerIds = ToComputerIdList(computerIdList);
            WithNewContext(secDataContext => secDataContext.SetStateCloudError(computerIds));
        }

        /// <summary>
        /// The UserName of each EvteniaAccount in ID order.
        /// </summary>
        public IList<string> GetSumUpdateCredentials()
        {
            return WithNewContext(secDataContext => secDataContext.EvteniaAccounts.OrderBy(x => x.ID).Select(x => x.UserName).ToList());
        }

        public IList<UpdateLocation> GetSumDownstreamLocations()
        {
            return WithNewContext(secDataContext => secDataContext.vUpdateLocations.Select(x => new UpdateLocation(x.Path, x.SumHostName, x.SumDomainName, x.SumIpAddress)).ToList());
        }

        /// <summary>
        /// The agent status rows, without those whose status says the package is not the latest.
        /// </summary>
        public IEnumerable<MigrationAgentStatus> GetMigrationAgentStatusList()
        {
            return WithNewContext(secDataContext => secDataContext.MigrationAgentStatus.Where(x => x.Status != NotLatestAgentStatus).ToList());
        }

        /// <summary>
        /// Writes the status of the migration agent run on this computer for the job, through
        /// UpdateMigrationAgentStatus under the computer id of the endpoint named like this
        /// computer. Nothing is written when the console does not manage this computer.
        /// </summary>
        public void SetMigrationAgentStatus(int status, int jobId)
        {
            Logger.Debug("Setting the migration agent status...");

            WithNewContext(secDataContext =>
            {
                int? computerId = secDataContext.SecEndpoints.Where(x => x.Name == computerName).Select(x => (int?)x.ComputerId).FirstOrDefault();
                if (computerId == null)
                {
                    Logger.WarnFormat("Computer {0} is not managed by the console, its migration agent status is not stored.", computerName);
                    return;
                }

                secDataContext.UpdateMigrationAgentStatus(computerId, status, jobId);
            });
        }

        public IEnumerable<Tuple<int, int>> GetDeletedMigratedComputersByOs()
        {
            return WithNewContext(secDataContext => secDataContext.DeletedMigratedComputersByOs().ToList().Select(x => new Tuple<int, int>(x.OsCode, x.Count ?? 0)).ToList());
        }

        public IEnumerable<Tuple<int, int>> GetDeletedMigratedWithErrComputersByOs()
        {
            return WithNewContext(secDataContext => secDataContext.DeletedComputersWithCentralErrorsByOs().ToList().Select(x => new Tuple<int, int>(x.OsCode, x.Count ?? 0)).ToList());
        }

        /// <summary>
        /// The single row of IsUserAllowedToMigrate; false when there is no row or on any error.
        /// </summary>
        public bool IsUserAllowedToMigrate(IEnumerable<string> namesAndGroup)
        {
            string usersAndGroups = string.Join(",", namesAndGroup);
            try
            {
                return WithNewContext(secDataContext => secDataContext.IsUserAllowedToMigrate(usersAndGroups).Select(x => x.IsAllowed).FirstOrDefault());
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to check whether the user may migrate: " + exception);
                return false;
            }
        }

        public void ResetRolledBackComputers(int unknownStateTimeoutInMinutes)
        {
            WithNewContext(secDataContext => secDataContext.ResetRolledBackComputers(unknownStateTimeoutInMinutes));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                databaseErrorHandler.Dispose();
                databaseUser?.Dispose();
            }

            disposed = true;
        }

        /// <summary>
        /// Runs the operation inside the retry of <see cref="DatabaseErrorHandler"/>, on a new
        /// <see cref="SecDataDataContext"/> for each attempt.
        /// </summary>
        private void WithNewContext(Action<SecDataDataContext> operation)
        {
            databaseErrorHandler.DoOperationAndRetryIfTransientDatabaseError(() =>
            {
                using (var secDataContext = new SecDataDataContext(connectionString))
                {
                    operation(secDataContext);
                }
            });
        }

        /// <summary>
        /// Runs the operation inside the retry of <see cref="DatabaseErrorHandler"/>, on a new
        /// <see cref="SecDataDataContext"/> for each attempt, and returns its result.
        /// </summary>
        private TResult WithNewContext<TResult>(Func<SecDataDataContext, TResult> operation)
        {
            return databaseErrorHandler.DoOperationAndRetryIfTransientDatabaseError(() =>
            {
                using (var secDataContext = new SecDataDataContext(connectionString))
                {
                    return operation(secDataContext);
                }
            });
        }

        /// <summary>
        /// The @ComputerIdList format: decimal ids separated by commas, no spaces.
        /// </summary>
        private static string ToComputerIdList(IEnumerable<int> computerIdList)
        {
            return string.Join(",", computerIdList.Select(x => x.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Endpoints of the console (those with MigrationStateTimestamp at or after sinceUtc when
        /// given), with InCurrentSubestate set from ComputerIdList of the active subestate.
        /// </summary>
        private List<SecEndpoint> GetEndpoints(DateTime? sinceUtc)
        {
            int subEstateId = SubEstateId;
            return WithNewContext(secDataContext =>
            {
                var subEstateComputerIds = new HashSet<int>(secDataContext.ComputerIdList(subEstateId).Select(x => x.ComputerId));
                List<SecEndpoint> endpoints = sinceUtc.HasValue
                    ? secDataContext.SecEndpoints.Where(x => x.MigrationStateTimestamp >= sinceUtc.Value).ToList()
                    : secDataContext.SecEndpoints.ToList();
                foreach (SecEndpoint endpoint in endpoints)
                {
                    endpoint.InCurrentSubestate = subEstateComputerIds.Contains(endpoint.ComputerId);
                }

                return endpoints;
            });
        }
    }
}
