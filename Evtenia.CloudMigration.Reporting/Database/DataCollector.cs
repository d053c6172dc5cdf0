/*
 * Gathers migration reporting figures from a list of checked endpoints and a data provider into
 * one DataCollection. It also builds tallies per OS code, per failure code and per blocking rule,
 * and compares each with the previous report's tallies. CollectData must run before GetOsCodes and
 * GetMigrationFailures, because its status pass sets the failure counters and loads the
 * deleted-computer lists that those two methods read. Every pass skips endpoints judged dormant by
 * their last message time. Each tally method returns the full current dictionary and a change set
 * from CombineDictionaries: on a first report that is every non-zero entry, and afterwards only
 * the entries that were removed, changed or added.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using log4net;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Reporting.Message;

#endregion

namespace Evtenia.CloudMigration.Reporting.Database
{
    public class DataCollector : IDataCollector
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly DataCollection dataCollection;
        private readonly IDataPersistence dataPersistence;
        /// <summary>
        /// Copied into the DataCollection by GetCloudIds, but only when it is not null or empty.
        /// </summary>
        private readonly string oldCloudId;
        private readonly string newCloudId;
        private readonly IConfigurationOptions configOptions;
        /// <summary>
        /// Source of the unmanaged endpoint count, the server GUID, the credentials list and the
        /// per-OS lists of computers deleted after migration.
        /// </summary>
        private readonly IEndpointDataProviderSec endpointDataProviderSec;

        /// <summary>
        /// Each pair holds an OS code (Item1) and a computer count (Item2). The list starts empty
        /// and is replaced by GetEndpointMigrationStatus, so if GetOsCodes runs before CollectData
        /// it adds nothing for deleted computers.
        /// </summary>
        private IEnumerable<Tuple<int, int>> deletedMigratedEpByOs;
        private IEnumerable<Tuple<int, int>> deletedMigratedWithErrEpByOs;
        /// <summary>
        /// These counters are set by GetEndpointMigrationStatus and read by GetMigrationFailures.
        /// They stay zero until CollectData has run, and are reset at the start of each run.
        /// </summary>
        private int withCloudErrors;
        private int withCloudCriticalErrors;
        private int timedOutOnline;
        private int timedOutOffline;
        private int timedOutMigrating;

        public DataCollector(
            IList<Endpoint> checkedEndpoints,
            IEndpointDataProviderSec endpointDataProviderSec,
            IDataPersistence dataPersistence,
            IConfigurationOptions configOptions,
            string oldCloudId = "",
            string newCloudId = "")
        {
            dataCollection = new DataCollection();
            this.dataPersistence = dataPersistence;
            this.oldCloudId = oldCloudId;
            this.newCloudId = newCloudId;
            this.endpointDataProviderSec = endpointDataProviderSec;
            CheckedEndpoints = checkedEndpoints;
            this.configOptions = configOptions;
            deletedMigratedEpByOs = new List<Tuple<int, int>>();
            deletedMigratedWithErrEpByOs = new List<Tuple<int, int>>();
        }

        /// <summary>
        /// The constructor overwrites this initial null, and every pass reads the current list at
        /// call time, so reassigning it changes what the next call counts.
        /// </summary>
        public IList<Endpoint> CheckedEndpoints { get; set; } = null;

        /// <summary>
        /// All steps share one try block. If one step throws, the steps after it are skipped, a
        /// warning is logged, and the partly filled collection is still returned. Every call
        /// refills and returns the same DataCollection instance.
        /// </summary>
        public DataCollection CollectData()
        {
            Logger.Debug("Data collection started.");

            try
            {
                // This runs first because it fills the counters and deleted lists that the other
                // tally methods depend on.
                GetEndpointMigrationStatus();
                GetToolVersion();
                GetOpmId();
                GetDataFeedVersion();
                GetCloudIds();

                // The invariant culture keeps the digits of the count independent of the machine's
                // locale.
                dataCollection.UnmanagedEndpoints = 
                    endpointDataProviderSec.GetNumberOfUnmanagedEndpoints().ToString(CultureInfo.InvariantCulture);

                dataCollection.ServerId = endpointDataProviderSec.GetServerGuid();
            }
            catch (Exception e)
            {
                Logger.Warn("Exception occurred while collecting data.", e);
            }

            Logger.Debug("Data collection finished.");
            return dataCollection;
        }


        public bool GetOsCodes(
            IDictionary<string, EndpointsStatusTotalForOS> previousOsCodes,
            bool isFirstTime,
            out IDictionary<string, EndpointsStatusTotalForOS> currentOsCodes,
            out IDictionary<string, EndpointsStatusTotalForOS> sendOsCodes)
        {
            Logger.Debug("Getting operating system codes started.");
            currentOsCodes = new Dictionary<string, EndpointsStatusTotalForOS>();
            sendOsCodes = new Dictionary<string, EndpointsStatusTotalForOS>();

            foreach (Endpoint endpoint in CheckedEndpoints)
            {
                // Dormant endpoints are left out of every OS total.
                if(IsDormantEp(endpoint)) continue;

                string osCodeStr = endpoint.Sec.OperatingSystemCode.ToString();
                // The endpoint's state and migration ability decide whether it also counts as
                // ready or migrated, on top of the total.
                AccumulateOsCount(currentOsCodes, osCodeStr, 1, endpoint.Sec.MigrationState, endpoint.MigrationAbility);
            }

            //checked computers had been deleted after migrating, add its count by distinct osCode here.
            foreach (var osIdCount in deletedMigratedEpByOs)
            {
                // For example, the pair (10, 3) adds 3 to both TotalCount and MigratedCount under
                // the key "10".
                AccumulateOsCount(currentOsCodes, osIdCount.Item1.ToString(), osIdCount.Item2, EndpointMigrationState.Migrated);
            }

            //checked computers had been deleted after migrating error, add its count by distinct osCode here.
            foreach (var osIdCount in deletedMigratedWithErrEpByOs)
            {
                // These entries pass NotMigrating with no ability object, so they raise only
                // TotalCount for their OS code.
                AccumulateOsCount(currentOsCodes, osIdCount.Item1.ToString(), osIdCount.Item2, EndpointMigrationState.NotMigrating);
            }

            Logger.Debug("Getting operating system codes finished.");

            // This replaces the empty dictionary assigned at the start of the method.
            sendOsCodes = CombineDictionaries(previousOsCodes, currentOsCodes, isFirstTime);
            return sendOsCodes != null;
        }

        public bool GetMigrationFailures(
            IDictionary<string, ComputerTotal> previousFailures,
            bool isFirstTime,
            out IDictionary<string, ComputerTotal> currentFailures,
            out IDictionary<string, ComputerTotal> sendFailures)
        {
            Logger.Debug("Getting migration failures started.");
            currentFailures = new Dictionary<string, ComputerTotal>();
            sendFailures = new Dictionary<string, ComputerTotal>();

            // The five fixed entries are always added, even with zero counts. On a first report,
            // zero entries are dropped by CombineDictionaries; later, a zero entry is sent only if
            // it differs from the previous one.
            currentFailures.Add(MigrationFailure.EvteniaCentral,
                new ComputerTotal {SingleOccurrenceCount = withCloudErrors});

            currentFailures.Add(MigrationFailure.EvteniaCentralCritical,
                new ComputerTotal {SingleOccurrenceCount = withCloudCriticalErrors});

            currentFailures.Add(MigrationFailure.OnlineTimeout,
                new ComputerTotal {SingleOccurrenceCount = timedOutOnline});

            currentFailures.Add(MigrationFailure.OfflineTimeout,
                new ComputerTotal {SingleOccurrenceCount = timedOutOffline});

            currentFailures.Add(MigrationFailure.MigratingTimeout,
                new ComputerTotal {SingleOccurrenceCount = timedOutMigrating});

            foreach (var endpoint in CheckedEndpoints)
            {
                if(IsDormantEp(endpoint)) continue;

                // split error codes
                var errorCodeTokens = endpoint.Sec.MigrationErrors.Split(',');
                // Blank tokens and repeated codes are dropped, so an empty error string, "A, ,B"
                // or "A,B,A" gives no codes or just "A" and "B".
                var uniqueErrorCodes = errorCodeTokens
                    .Select((string token) => token.Trim())
                    .Where(trimmed => !string.IsNullOrEmpty(trimmed))
                    .Distinct()
                    .ToList();
                var numberOfUniqueErrorCodesFound = uniqueErrorCodes.Count();
                // A computer with two or more distinct codes counts as a multiple occurrence under
                // each code. For example, "E1,E2" adds 1 to MultipleOccurrenceCount for both E1
                // and E2, while "E1" alone adds 1 to SingleOccurrenceCount for E1.
                bool computerHasMultipleErrors = numberOfUniqueErrorCodesFound > 1;


                foreach (var rule in uniqueErrorCodes)
                {
                    // The dictionary key is the mapped code, not the raw token. If two tokens map
                    // to the same code, that entry is incremented twice for this computer.
                    var failureCode = MigrationFailure.GetBootstrapperCode(rule);
                    if (!currentFailures.Keys.Contains(failureCode))
                    {
                        currentFailures.Add(failureCode, new ComputerTotal());
                    }

                    if (computerHasMultipleErrors)
                        currentFailures[failureCode].MultipleOccurrenceCount++;
                    else
                        currentFailures[failureCode].SingleOccurrenceCount++;
                }


            }

            Logger.Debug("Getting migration failures finished.");

            sendFailures = CombineDictionaries(previousFailures, currentFailures, isFirstTime);
            return sendFailures != null;
        }

        public bool GetBlockedReasonCodes(
            IDictionary<string, ComputerTotal> previousBlockingReasons,
            bool isFirstTime,
            out IDictionary<string, ComputerTotal> currentBlockingReasons,
            out IDictionary<string, ComputerTotal> sendBlockingReasons)
        {
            Logger.Debug("Getting blocked from migration codes started.");
            currentBlockingReasons =
                new Dictionary< string, ComputerTotal>();

            sendBlockingReasons =
                new Dictionary<string, ComputerTotal>();

            foreach (var endpoint in CheckedEndpoints)
            {
                if(IsDormantEp(endpoint)) continue;

                // Only not-migrating endpoints that have an ability object reporting not cloud
                // ready contribute blocking reasons; all others are skipped.
                if (endpoint.Sec.MigrationState == EndpointMigrationState.NotMigrating
                    && 
                    endpoint.MigrationAbility != null
                    &&
                    !endpoint.MigrationAbility.IsCloudReady())
                {


                    if (endpoint.RuleDescriptionAndRemediations != null)
                    {
                        // Only Unfixable and Fixable severities count. They are matched against
                        // the enum member names produced by the "G" format.
                        var blockingRuleSetIds =
                            endpoint.RuleDescriptionAndRemediations.ToList().Where(
                                    (remediation) =>
                                        remediation.RuleSeverity == RuleSeverity.Unfixable.ToString("G") ||
                                        remediation.RuleSeverity == RuleSeverity.Fixable.ToString("G")
                                )
                                .Select((remediation) => remediation.RuleSetId);
                        // The same rule should not appear multiple times on a computer, but the list is made unique here
                        // to be safe.

                        var duplicateChecker = new HashSet<string>();
                        foreach (string ruleSetId in blockingRuleSetIds)
                        {
                            duplicateChecker.Add(ruleSetId);
                        }

                        // Same rule as for failures: two or more distinct rule set IDs put the
                        // computer in MultipleOccurrenceCount for each of them.
                        bool computerHasMultipleCriticalRemediations = duplicateChecker.Count() > 1;

                        foreach (string ruleSetId in duplicateChecker)
                        {
                            if (!currentBlockingReasons.Keys.Contains(ruleSetId))
                            {
                                currentBlockingReasons.Add(ruleSetId, new ComputerTotal());
                            }

                            if (computerHasMultipleCriticalRemediations)
                                currentBlockingReasons[ruleSetId].MultipleOccurrenceCount++;
                            else
                                currentBlockingReasons[ruleSetId].SingleOccurrenceCount++;
                        }

                    }
                }
            }

            // Logs the number of distinct rule set IDs found, before any comparison with the
            // previous report.
            Logger.Info($"Current Blocked reasons: {currentBlockingReasons.Keys.Count}");

            Logger.Debug("Getting blocked from migration codes finished.");

            sendBlockingReasons = CombineDictionaries(previousBlockingReasons,currentBlockingReasons, isFirstTime);
            return sendBlockingReasons != null;
        }

        /// <summary>
        /// Produces the change set for failure and blocking-reason tallies. The result is a new
        /// dictionary, and the inputs are not modified.
        /// </summary>
        private static Dictionary<string, ComputerTotal> CombineDictionaries(
            IDictionary<string, ComputerTotal> previous,
            IDictionary<string, ComputerTotal> current,
            bool isFirstTime)
        {
            // With no baseline, every entry that has any non-zero count is returned.
            if (isFirstTime || previous == null)
            {
                return current.Where(d => d.Value.MultipleOccurrenceCount > 0 || d.Value.SingleOccurrenceCount > 0)
                    .ToDictionary(dict => dict.Key, dict => dict.Value);
            }

            // For example, with previous {A, B} and current {B, C}, A is removed, B is compared
            // and C is added. A removed key is sent as an empty ComputerTotal, so the receiver
            // sees its count drop.
            var removedKeys = previous.Keys.Except(current.Keys).ToList();
            var intersect = previous.Keys.Intersect(current.Keys).ToList();
            var addedKeys = current.Keys.Except(previous.Keys).ToList();
            var changedFailures = new Dictionary<string, ComputerTotal>();

            foreach (var f in removedKeys)
            {
                changedFailures.Add(f, new ComputerTotal());
            }

            foreach (var f in intersect)
            {
                // Change is decided by ComputerTotal.Equals, and only changed entries are sent.
                bool hasChanged = !current[f].Equals(previous[f]);
                if (hasChanged)
                {
                    changedFailures.Add(f, current[f]);
                }
            }

            foreach (var f in addedKeys)
            {
                // A new key is sent only if it has a non-zero count, unlike the OS-code overload,
                // which sends every new key.
                if (current[f].SingleOccurrenceCount > 0 ||
                    current[f].MultipleOccurrenceCount > 0)
                {
                    changedFailures.Add(f, current[f]);
                }
            }

            return changedFailures;
        }

        /// GetOsCodes default optional parameters
        private static void AccumulateOsCount(IDictionary<string, EndpointsStatusTotalForOS> currentOsCodes, string osCodeStr, int numberOfComputers,
            EndpointMigrationState migrationState = EndpointMigrationState.NotMigrating, IMigrationAbility migrationAbility = null)
        {
            // Adds numberOfComputers to the OS code's TotalCount. It also adds to ReadyCount (only
            // when NotMigrating with a cloud-ready ability, then returns) or to MigratedCount
            // (only when Migrated); any other state raises only the total. With the default
            // arguments, only the total changes.
            if (!currentOsCodes.Keys.Contains(osCodeStr))
            {
                currentOsCodes.Add(osCodeStr, new EndpointsStatusTotalForOS());
            }

            currentOsCodes[osCodeStr].TotalCount += numberOfComputers;

            if (migrationState == EndpointMigrationState.NotMigrating && null!=migrationAbility && migrationAbility.IsCloudReady())
            {
                currentOsCodes[osCodeStr].ReadyCount += numberOfComputers;
                return;
            }

            if (migrationState == EndpointMigrationState.Migrated)
            {
                currentOsCodes[osCodeStr].MigratedCount += numberOfComputers;
            }
        }

        /// <summary>
        /// Works like the ComputerTotal overload for OS totals, except that every added key is
        /// included whatever its counts.
        /// </summary>
        private static Dictionary<string, EndpointsStatusTotalForOS> CombineDictionaries(
            IDictionary<string, EndpointsStatusTotalForOS> previous,
            IDictionary<string, EndpointsStatusTotalForOS> current,
            bool isFirstTime)
        {
            if (isFirstTime || previous == null)
            {
                // An entry is kept if any of its three counts is non-zero.
                return current.Where(d => d.Value.TotalCount > 0 || d.Value.MigratedCount > 0 || d.Value.ReadyCount > 0)
                    .ToDictionary(dict => dict.Key, dict => dict.Value);
            }

            var removedKeys = previous.Keys.Except(current.Keys).ToList();
            var intersect = previous.Keys.Intersect(current.Keys).ToList();
            var addedKeys = current.Keys.Except(previous.Keys).ToList();

            var changedOsCodes = new Dictionary<string, EndpointsStatusTotalForOS>();

            foreach (var f in removedKeys)
            {
                changedOsCodes.Add(f, new EndpointsStatusTotalForOS());
            }

            foreach (var f in intersect)
            {
                bool hasChanged = !current[f].Equals(previous[f]);
                if (hasChanged)
                {
                    changedOsCodes.Add(f, current[f]);
                }
            }

            foreach (var f in addedKeys)
            {
                // Every new OS code is included, even one whose counts are all zero.
                changedOsCodes.Add(f, current[f]);
            }

            return changedOsCodes;
        }

        /// <summary>
        /// Returns true only when the state is not one of the three migrated or error states,
        /// LastMessageTime has been set, and more than DormantThresholdDays have passed since the
        /// last message.
        /// </summary>
        private bool IsDormantEp(Endpoint endpoint)
        {
            // if state is Cloud Migrated or the cloud reported errors there's no dormancy
            if (endpoint.Sec.MigrationState == EndpointMigrationState.Migrated ||
                endpoint.Sec.MigrationState == EndpointMigrationState.CloudAvailableWithErrors ||
                endpoint.Sec.MigrationState == EndpointMigrationState.MigratedWithErrors)
            {
                return false;
            }

            // Note that some computers will not have had a ping for a while until a user rings in about an a issue after migration
            // through no fault of their own. We don't want to discard these anymore because we might be getting migration success / failures
            // for computers which have newly appeared or which we have never checked.
            if (endpoint.Sec.LastMessageTime == DateTime.MinValue)
            {
                // this can happen if during an endpoint refresh operation we re-discover a computer we thought had been removed
                // previously in the deletion processing (i.e. an LT which has been on holiday or where the tamper protection service
                // drops it).
                // However this case is a computer which has been discovered but not yet re-checked, so how long it has beem missing is irrelevant
                // - it could have been a lot or a little.
                return false;
            }

            // LastMessageTime is subtracted from UtcNow, so it is treated as a UTC time.
            var timeSinceLastMsg = DateTime.UtcNow - endpoint.Sec.LastMessageTime;
            // The comparison is strict. With a threshold of 30 days, an endpoint last heard from
            // 31 days ago is dormant; one heard from exactly 30 days ago is not.
            return timeSinceLastMsg > TimeSpan.FromDays(configOptions.DormantThresholdDays);
        }

        private void GetOpmId()
        {
            Logger.Debug("Getting OPM identity started.");

            List<string> data;
            try
            {
                // The list is materialised so its count and first item can be checked. On any
                // exception, OpmId keeps the DataCollection's default value.
                data = endpointDataProviderSec.GetSumUpdateCredentials().ToList();
            }
            catch (Exception e)
            {
                Logger.Warn("Exception while getting OPM identity. Using default value.", e);
                return;
            }

            if (data.Count == 0)
            {
                Logger.Debug("Getting OPM identity failed, empty list was returned. Using default value.");
                return;
            }

            // Only the first item of the list is used as the identity.
            if (string.IsNullOrEmpty(data[0]))
            {
                Logger.Debug("Getting OPM identity failed, value is null or empty. Using default value.");
                return;
            }

            dataCollection.OpmId = data[0];

            Logger.Debug("Getting OPM identity finished.");
        }


        private void GetDataFeedVersion()
        {
            Logger.Debug("Getting data feed version started.");

            PersistedContents cachedRules;
            try
            {
                // The version comes from the persisted RulesXml contents. A throw or a null result
                // leaves DataFeedVersion at its default value.
                cachedRules = dataPersistence.LoadPersistedData(PersistedDataType.RulesXml, null);
            }
            catch (Exception e)
            {
                Logger.Warn("Getting rules failed. Using default value for rules version.", e);
                return;
            }

            if (cachedRules == null)
            {
                Logger.Warn("Getting rules failed. Using default value for rules version.");
                return;
            }

            dataCollection.DataFeedVersion = cachedRules.Version;

            Logger.Debug("Getting data feed version finished.");
        }


        private void GetToolVersion()
        {
            Logger.Debug("Getting tool version started.");

            // This is the four-part assembly version of the assembly that contains DataCollector.
            var toolVersion = typeof(DataCollector).Assembly.GetName().Version.ToString();

            if (string.IsNullOrEmpty(toolVersion))
            {
                Logger.Warn("Getting tool version failed. Empty string or null was returned. Using default value.");
                return;
            }

            dataCollection.ToolVersion = toolVersion;

            Logger.Debug("Getting tool version finished.");
        }


        private void GetEndpointMigrationStatus()
        {
            Logger.Debug("Getting endpoint migration status started.");

            var cloudReady = 0;
            var cloudNotReady = 0;
            var investigationNeeded = 0;
            var migrating = 0;
            var pending = 0;
            var cloudMigratedCount = 0;
            var dormant = 0;

            // Resetting the fields here stops repeated CollectData calls from adding onto the
            // previous run's figures.
            this.withCloudErrors = 0;
            this.withCloudCriticalErrors = 0;
            this.timedOutOnline = 0;
            this.timedOutOffline = 0;
            this.timedOutMigrating = 0;

            foreach (var checkedEndpoint in CheckedEndpoints)
            {
                // A dormant endpoint counts only toward the dormant total and adds to no other
                // counter.
                if (IsDormantEp(checkedEndpoint))
                {
                    dormant++;
                    continue;
                }

                switch (checkedEndpoint.Sec.MigrationState)
                {
                    case EndpointMigrationState.NotMigrating:
                        // Not-migrating endpoints are split into ready and not ready by their
                        // ability's IsCloudReady result.
                        if (checkedEndpoint.MigrationAbility.IsCloudReady())
                        {
                            cloudReady++;
                        }
                        else
                        {
                            cloudNotReady++;
                        }

                        break;
                    // Each of the three timeout states raises its own counter and
                    // investigationNeeded; RolledBack raises only investigationNeeded.
                    case EndpointMigrationState.PendingTimeout:
                        timedOutOnline++;
                        investigationNeeded++;
                        break;
                    case EndpointMigrationState.PendingTimeoutOffline:
                        timedOutOffline++;
                        investigationNeeded++;
                        break;
                    case EndpointMigrationState.MigratingTimeout:
                        timedOutMigrating++;
                        investigationNeeded++;
                        break;
                    case EndpointMigrationState.RolledBack:
                        investigationNeeded++;
                        break;
                    case EndpointMigrationState.Migrating:
                        migrating++;
                        break;
                    case EndpointMigrationState.Pending:
                        pending++;
                        break;
                    case EndpointMigrationState.Migrated:
                        cloudMigratedCount++;
                        break;
                    case EndpointMigrationState.MigratedWithErrors:
                        withCloudErrors++;
                        break;
                    case EndpointMigrationState.CloudAvailableWithErrors:
                        withCloudCriticalErrors++;
                        break;
                    // Any other state is left out of every counter.
                    default:
                        continue;
                }
            }

            // These lists replace the fields that GetOsCodes reads later for deleted computers.
            deletedMigratedEpByOs = endpointDataProviderSec.GetDeletedMigratedComputersByOs();
            deletedMigratedWithErrEpByOs = endpointDataProviderSec.GetDeletedMigratedWithErrComputersByOs();

            int deletedMigratedComputers = 0;
            // Sums the Item2 counts; for example, (10, 3) and (6, 2) give 5.
            foreach (var item in deletedMigratedEpByOs) deletedMigratedComputers += item.Item2;
            int deletedMigratedWithErrComputers = 0;
            foreach (var item in deletedMigratedWithErrEpByOs) deletedMigratedWithErrComputers += item.Item2;

            dataCollection.CloudReadySecManagedEndpoints = cloudReady.ToString(CultureInfo.InvariantCulture);
            dataCollection.NotCloudReadySecManagedEndpoints = cloudNotReady.ToString(CultureInfo.InvariantCulture);
            dataCollection.InvestigationNeededEndpoints = investigationNeeded.ToString(CultureInfo.InvariantCulture);
            dataCollection.MigratingEndpoints = migrating.ToString(CultureInfo.InvariantCulture);
            dataCollection.PendingEndpoints = pending.ToString(CultureInfo.InvariantCulture);
            // The cloud-managed figure adds computers deleted after migration to the live migrated
            // count.
            dataCollection.CloudManagedEndpoints = (cloudMigratedCount+ deletedMigratedComputers).ToString(CultureInfo.InvariantCulture);

            // Changes the field that GetMigrationFailures reads, so its EvteniaCentral count also
            // takes in computers deleted after migration errors.
            withCloudErrors += deletedMigratedWithErrComputers;
            dataCollection.ComputersWithCloudErrors = withCloudErrors.ToString(CultureInfo.InvariantCulture);
            dataCollection.ComputersWithCloudCriticalErrors = withCloudCriticalErrors.ToString(CultureInfo.InvariantCulture);
            dataCollection.DormantComputers = dormant.ToString(CultureInfo.InvariantCulture);
            dataCollection.DeletedMigratedComputers = deletedMigratedComputers.ToString(CultureInfo.InvariantCulture);
            dataCollection.DeletedMigratedWithErrComputers = deletedMigratedWithErrComputers.ToString(CultureInfo.InvariantCulture);

            Logger.Debug("Getting endpoint migration status finished.");
        }


        /// <summary>
        /// Only non-empty IDs overwrite the DataCollection's values, so empty constructor defaults
        /// leave them unchanged.
        /// </summary>
        private void GetCloudIds()
        {
            Logger.Debug($"Getting cloud identities started. OldCloudId: {oldCloudId}, NewCloudId: {newCloudId}");

            if (!string.IsNullOrEmpty(oldCloudId))
            {
                dataCollection.OldCloudId = oldCloudId;
            }

            if (!string.IsNullOrEmpty(newCloudId))
            {
                dataCollection.NewCloudId = newCloudId;
            }

            Logger.Debug("Getting cloud identities finished.");
        }
    }
}
