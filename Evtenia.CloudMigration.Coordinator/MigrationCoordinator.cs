using log4net;
using Evtenia.CloudMigration.Cloud;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Reporting;
using Evtenia.CloudMigration.Reporting.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;

namespace Evtenia.CloudMigration.Coordinator
{
    public partial class MigrationCoordinator : IMigrationCoordinator, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IEndpointDataProviderSec secDataProvider;
        private readonly IDataPersistence dataPersistence;
        private readonly ICidUpdater cidUpdater;
        private readonly ICloudApi cloudAccessor;
        private readonly IMtcVersionInfoDownloader versionInfoDownloader;
        private readonly IBootstrapperStorage bootstrapperStorage;
        private readonly IConfigurationOptions configurationOptions;
        private readonly IRulesObjectFactory rulesObjectFactory;

        private readonly TimeSpan bootstrapperLifetime;
        private readonly TimeSpan cloudEndpointsFullUpdateInterval;

        // Represents the computers visible in the active subestate. These need to be refreshed when the active subestate changes.
        private readonly Dictionary<int, Endpoint> viewableEndpoints;
        private readonly List<string> subEstates;

        // Manages update of SubestateEndpoints to avoid unnecessary events being raised.
        private readonly CollectionHelper<Endpoint, List<Endpoint>> computerCollectionHelper;

        /// <summary>
        /// Guards lastMigrationStateUpdate and rebuilds of the endpoint collections. When taken
        /// together with cloudDataUpdateLock, it is taken first.
        /// </summary>
        private readonly object migratingEndpointsUpdateLock;
        /// <summary>
        /// Guards sessionState and the rules and features held by the criteria checker; it is also
        /// held for the whole of session start and stop.
        /// </summary>
        private readonly object cloudDataUpdateLock;
        private readonly CancellationTokenSource tokenSource;
        // Map subestates to sec SubestateId
        private IEnumerable<KeyValuePair<string, int>> subEstateKVP;

        private readonly Background updateMigrationStateTask;
        private readonly Background refreshCloudAssessmentDataTask;
        private readonly Background refreshVersionStatusTask;
        private readonly Background refreshAgentStatusTask;

        private bool disposed;
        private SessionState sessionState;
        public IReportManager ReportManager { get; }
        private IRuleAssessmentData ruleAssessmentData;
        private IMigrationCriteriaChecker migrationCriteriaChecker;
        private readonly object migrationCriteriaCheckerLock = new object();
        /// <summary>
        /// UTC. MinValue makes the next cloud fetch a full one.
        /// </summary>
        private DateTime lastCloudEndpointsUpdateTime;
        private DateTime lastCloudEndpointsFullUpdateTime;
        private string lastUsedCloudAccount;
        private DateTime lastMigrationStateUpdate;
        private bool? appendGroupPaths;
        private bool? remoteSumAlerting;
        /// <summary>
        /// Set by Refresh from visible computers only. While true, every cloud fetch is a full one.
        /// </summary>
        private bool inCentralWithErrorsEpPresent;

        public MigrationCoordinator(IEndpointDataProviderSec secDataProvider, IDataPersistence dataPersistence,
            IRulesObjectFactory rulesObjectFactory, ICidUpdater cidUpdater, IReportManager reportManager, ICloudApi cloudAccessor,
            IMtcVersionInfoDownloader versionInfoDownloader, IBootstrapperStorage bootstrapperStorage,
            IConfigurationOptions configurationOptions)
        {
            Logger.Debug("Coordinator initializing...");

            this.configurationOptions = configurationOptions;
            tokenSource = new CancellationTokenSource();

            this.secDataProvider = secDataProvider;
            this.dataPersistence = dataPersistence;
            this.rulesObjectFactory = rulesObjectFactory;
            this.cidUpdater = cidUpdater;
            ReportManager = reportManager;
            // The same token is used by reporting and cloud calls, so cancelling it stops those as
            // well.
            ReportManager.Token = tokenSource.Token;
            this.cloudAccessor = cloudAccessor;
            this.cloudAccessor.SessionHandler.Token = tokenSource.Token;
            this.cloudAccessor.SessionHandler.SessionExpiredEvent += FireSessionExpiryEvent;
            this.versionInfoDownloader = versionInfoDownloader;
            this.bootstrapperStorage = bootstrapperStorage;

            this.configurationOptions = configurationOptions;

            computerCollectionHelper = new CollectionHelper<Endpoint, List<Endpoint>>();
            viewableEndpoints = new Dictionary<int, Endpoint>();
            HiddenEndpoints = new List<Endpoint>();
            subEstateKVP = new List<KeyValuePair<string, int>>();
            subEstates = new List<string>();
            migratingEndpointsUpdateLock = new object();
            cloudDataUpdateLock = new object();
            // Starts from a fixed early time, so a MigratingEndpointsUpdate run before the first
            // Refresh asks for every change.
            LastMigrationStateUpdate = new DateTime(2001, 1, 1);
            CloudSessionState = SessionState.None;

            // All tasks share the coordinator's token, so Dispose cancels them together.
            updateMigrationStateTask = new Background(MigratingEndpointsUpdate,
                configurationOptions.MigrationStateRefreshIntervalInSeconds,
                RaiseBackgroundTaskFailureEvent, tokenSource.Token);
            refreshCloudAssessmentDataTask = new Background(() => { RefreshCloudAssessmentData(); },
                configurationOptions.CloudDataRefreshIntervalInSeconds,
                RaiseBackgroundTaskFailureEvent, tokenSource.Token);
            refreshVersionStatusTask = new Background(CheckForNewVersionOfMtc,
                configurationOptions.VersionCheckIntervalInSeconds,
                RaiseBackgroundTaskFailureEvent, tokenSource.Token);
            refreshAgentStatusTask = new Background(CheckForAgentStatusChanges,
                configurationOptions.AgentStatusRefreshIntervalInSeconds,
                RaiseBackgroundTaskFailureEvent, tokenSource.Token);
            // TimeSpan(hours, minutes, seconds) normalises the minutes: 1440 becomes one day. Zero
            // turns off periodic full fetches.
            cloudEndpointsFullUpdateInterval =
                new TimeSpan(0, this.configurationOptions.CloudDataFullRefreshIntervalInMinutes, 0);
            // TimeSpan(days, hours, minutes, seconds). Zero turns off bootstrapper expiry in
            // DownloadBootstrapper.
            bootstrapperLifetime = new TimeSpan(this.configurationOptions.BootstrapperLifetimeInDays, 0, 0, 0);

            Logger.Debug("Coordinator initialized.");
        }

        /// <summary>
        /// Positional defaults for ConfigurationOptions; the order must match that constructor's
        /// parameters.
        /// </summary>
        public MigrationCoordinator(IEndpointDataProviderSec secDataProvider, IDataPersistence dataPersistence,
            IRulesObjectFactory rulesObjectFactory, ICidUpdater cidUpdater, IReportManager reportManager, ICloudApi cloudAccessor,
            IMtcVersionInfoDownloader versionInfoDownloader, IBootstrapperStorage bootstrapperStorage)
            : this(secDataProvider, dataPersistence, rulesObjectFactory,
                cidUpdater, reportManager, cloudAccessor, versionInfoDownloader, bootstrapperStorage,
                new ConfigurationOptions(true, true, false, 80, false, false,
                    5, 500, 120, 1440, 180, 1440,
                    51, 61, 30, 250, 30, 10000, 100000, 30,
                    "https://central.vendor.example",
                    "https://downloads.vendor.example/version/CMT_version.json ",
                    "https://downloads.vendor.example/tools/migration/cmt_rules2_thin.xml", 2, 10, false,
                    false, CidRuleLevel.AllLocations, "vendor.example", true, "evtenia", false, "evtenia", false, false, true, 30,
                    4, 60, 1440, "http://d1.vendorupd.example/mtc")

                )
        { }

        ~MigrationCoordinator()
        {
            // false, because managed objects may already be finalized at this point.
            Dispose(false);
        }

        public event EventHandler<EndpointEventArgs> EndpointStatusChangeEvent;

        public event EventHandler<AgentEventArgs> AgentStatusChangeEvent;

        public event EventHandler<TaskFailureEventArgs> BackgroundTaskFailureEvent;

        public event EventHandler CloudSessionLostEvent;

        public event EventHandler CloudSessionSuccessEvent;

        public event EventHandler<DownloadStatusEventArgs> CloudAssessmentDataDownloadStatusEvent;

        public event EventHandler<DownloadStatusEventArgs> CloudEndpointDataDownloadStatusEvent;

        public event EventHandler<VersionEventArgs> MtcVersionStatusChangeEvent;

        public event EventHandler<EventArgs> SessionExpiredEvent;

        /// <summary>
        /// Exposes the source itself, so callers can cancel all of the coordinator's work.
        /// </summary>
        public CancellationTokenSource TokenSource => tokenSource;

        public SessionState CloudSessionState
        {
            get
            {
                lock (cloudDataUpdateLock) return sessionState;
            }
            private set
            {
                // The lost event is raised after this setter's own lock block ends, so handlers do
                // not run inside it unless the caller already holds the lock.
                bool fireSessionLostEvent = false;
                lock (cloudDataUpdateLock)
                {
                    // Set to AuthenticationError: Lost session, may need to refresh assessment data regularly to detect this.
                    // Raise session event only if the state changed, otherwise discard session info to make sure that future connection attempts
                    // (including those made by the background refresh) get again an AuthEx query if that's our CloudSessionState. Prvents zeroing
                    // session info on successive AuthEx failure from two different threads at the same time.
                    if (sessionState == SessionState.Authenticated && value == SessionState.AuthenticationError)
                    {
                        fireSessionLostEvent = true;
                        cloudAccessor.SessionHandler.DisconnectSession();
                    }

                    sessionState = value;
                }

                if (fireSessionLostEvent)
                {
                    RaiseCloudSessionLostEvent();
                }
            }
        }

        /// <summary>
        /// A new list on every call, but the Endpoint objects in it are shared.
        /// </summary>
        public IList<Endpoint> SubestateEndpoints => viewableEndpoints.Values.ToList();

        public IList<Endpoint> HiddenEndpoints { get; private set; }

        /// <summary>
        /// The live list, which Refresh clears and refills.
        /// </summary>
        public IList<string> SubEstates => subEstates;

        public bool AppendGroupPaths
        {
            get
            {
                // Loaded once and then cached; if nothing is stored, the value is false.
                if (appendGroupPaths == null)
                {
                    PersistedContents persistedGroupPathsOption =
                        dataPersistence.LoadPersistedData(PersistedDataType.MigrateGroupPaths);

                    if (persistedGroupPathsOption == null)
                    {
                        appendGroupPaths = false;
                        return appendGroupPaths.Value;
                    }

                    // A failed parse leaves false, so unreadable stored content reads as false.
                    // The setter stores bool.ToString(), which TryParse reads back.
                    bool.TryParse(persistedGroupPathsOption.Content, out bool persistedGroupPathSetting);
                    appendGroupPaths = persistedGroupPathSetting;
                }

                return appendGroupPaths.Value;
            }
            set
            {
                appendGroupPaths = value;
                dataPersistence.SavePersistedData(PersistedDataType.MigrateGroupPaths,
                    new PersistedContents(value.ToString()));
            }
        }

        public string LastUsedTokenAccount
        {
            get
            {
                if (lastUsedCloudAccount == null)
                {
                    PersistedContents persistedAccountInfo =
                        dataPersistence.LoadPersistedData(PersistedDataType.LastLoggedInAccount);
                    // A missing record is cached as an empty string, so storage is not read on
                    // every call.
                    lastUsedCloudAccount = persistedAccountInfo == null ? string.Empty : persistedAccountInfo.Content;
                }

                return lastUsedCloudAccount;
            }
            set
            {
                lastUsedCloudAccount = value;
                dataPersistence.SavePersistedData(PersistedDataType.LastLoggedInAccount, new PersistedContents(value));
            }
        }

        public Uri CloudBaseAddress => configurationOptions.CloudUrl;

        /// <summary>
        ///     Indicates whether if the user has explicitly activated remote SUM alerting or not.
        ///     Remote SUM alerting is disabled by default.
        /// </summary>
        public bool UserDeactivatedRemoteSumAlerting
        {
            get
            {
                // Storage is read on every get. Both a missing record and unparsable content give
                // false.
                PersistedContents persistedContents = dataPersistence.LoadPersistedData(PersistedDataType.RemoteSumAlerting);

                if (persistedContents == null)
                {
                    remoteSumAlerting = false;//by default it will be disabled.
                    return remoteSumAlerting.Value;
                }

                if (!bool.TryParse(persistedContents.Content, out bool persistedRemoteAlertSetting))
                {
                    persistedRemoteAlertSetting = false;
                }
                remoteSumAlerting = persistedRemoteAlertSetting;
                return remoteSumAlerting.Value;
            }
            set
            {
                remoteSumAlerting = value;
                dataPersistence.SavePersistedData(PersistedDataType.RemoteSumAlerting, new PersistedContents(value.ToString()));

            }
        }

        public IRuleAssessmentData RuleAssessmentData
        {
            get
            {
                // Created once on first use and then reused, so UpdateRules and the criteria
                // checker work on the same instance.
                if (ruleAssessmentData == null) ruleAssessmentData = rulesObjectFactory.CreateRuleAssessmentData();

                return ruleAssessmentData;
            }
        }

        //each migration criteria checker instance query the cloud for available features that can lead to a cloud server timeout.
        // that's why MigrationCriteriaChecker will lazy initialize.
        private IMigrationCriteriaChecker MigrationCriteriaChecker
        {
            get
            {
                lock (migrationCriteriaCheckerLock)
                {
                    if (migrationCriteriaChecker == null)
                    {
                        migrationCriteriaChecker = rulesObjectFactory.CreateMigrationCriteriaChecker();
                    }
                }

                return migrationCriteriaChecker;
            }
        }

        /// <summary>
        ///     This is in UTC time.
        /// </summary>
        private DateTime LastMigrationStateUpdate
        {
            get
            {
                lock (migratingEndpointsUpdateLock)
                {
                    return lastMigrationStateUpdate;
                }
            }
            set
            {
                lock (migratingEndpointsUpdateLock)
                {
                    lastMigrationStateUpdate = value;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void SendFeedbackReport(FeedbackEvent feedbackEvent, string oldCloudId = "", string newCloudId = "")
        {
            //Send an aggregage of both active sub estate computers and hidden computers
            //as we need to get information of hidden computers too ex:-previous migration failed endpoints.
            List<Endpoint> reportingComputers = new List<Endpoint>(SubestateEndpoints);
            reportingComputers.AddRange(HiddenEndpoints);
            ReportManager.Send(feedbackEvent, reportingComputers, oldCloudId, newCloudId);
        }

        public void InitializeActiveSubEstate()
        {
            secDataProvider.InitializeActiveSubEstate();
        }

        public void Refresh()
        {
            Logger.Debug("Refreshing computer data...");
            // Taken before the database read, so changes made during the read are picked up by the
            // next changed-status query.
            DateTime migrationRefreshtime = DateTime.UtcNow;

            IUserUtil userUtils = new UserUtil();
            // Get the subestates accessible by logged in users(Admin/standard/restricted)
            subEstateKVP = secDataProvider.GetCustomSubEstates(userUtils.GetCurrentUserAndMembership());

            //if there are no sub estates, make sure we reset the current active subestate id
            if (!subEstateKVP.Any())
            {
                secDataProvider.SubEstateId = -999;
                Logger.Info("Did not find custom subestates belonging to the user...");
            }
            // check if the active subestateid is accessible by the user, if not set first one as active sub estate.
            else if (!subEstateKVP.Any(x => x.Value.Equals(secDataProvider.SubEstateId)))
            {
                // An active subestate the user cannot access falls back to the first one the user
                // can access.
                secDataProvider.SubEstateId = subEstateKVP.First().Value;
            }

            //Keep a copy of subestate names
            subEstates.Clear();
            subEstates.AddRange(subEstateKVP.Select(s => s.Key).ToList());
            Tuple<IEnumerable<SecEndpoint>, IEnumerable<SecEndpoint>> managedEndpoints = secDataProvider.GetAllManagedEndpoints();
            LastMigrationStateUpdate = migrationRefreshtime;

            lock (migratingEndpointsUpdateLock)
            {
                IList<Endpoint> createdEndpoints = CreateEndpoints(managedEndpoints.Item1, out inCentralWithErrorsEpPresent);
                // false skips reloading the assessment data the previous call just refreshed. The
                // error flag of hidden computers is discarded, so only visible computers can force
                // full cloud fetches.
                HiddenEndpoints = CreateEndpoints(managedEndpoints.Item2, out _, false);
                //store a copy of selected endpoint Ids in this active subestate to make sure they are selected after refresh
                List<int> selectedEndpointIdsInActiveSubestate = viewableEndpoints.Values.Where(e => e.Migrate).Select(e => e.Sec.ComputerId).ToList();
                viewableEndpoints.Clear();
                foreach (Endpoint endpoint in createdEndpoints)
                {
                    viewableEndpoints[endpoint.Sec.ComputerId] = endpoint;
                }

                // Only computers that are still visible, cloud-ready and not already migrating get
                // their selection back.
                MarkEndpointsForMigration(selectedEndpointIdsInActiveSubestate, true); // raiseevent is true to refresh gui coz viewable endpoints were just recreated.
            }

            Logger.Info("Endpoint data refreshed.");
            // Persisted report data is loaded once per coordinator, before the first full report
            // is sent.
            if (!ReportManager.FirstReportSent)
            {
                ReportManager.LoadPersistedReportData();
                ReportManager.FirstReportSent = true;
            }

            //Reset the feedback handler datastore on each refresh
            List<Endpoint> allSecEndpoints = new List<Endpoint>(SubestateEndpoints);
            allSecEndpoints.AddRange(HiddenEndpoints);
            ReportManager.SendFullEndpointsReport(allSecEndpoints);
        }

        /// <summary>
        ///     Used to determine if the user has permission to migrate before allowing the user to proceed with migration.
        ///     The CMT UI allows the user to start a migration even if this is false, but the sec stored procedures will
        ///     not allow them to lock endpoints, etc. for migration.  This method is just a way to check before presenting
        ///     a migration page to the user, but it is not enough to prevent the user from migrating.  If,
        ///     with this check set to false, the user manually enables the "Migrate" checkbox on the computers which
        ///     they are allowed to migrate, the "StartMigration" call will fail since the computers will not be able
        ///     to be locked for migration.
        /// </summary>
        /// <returns>True if the user may migrate, false if they do not have permission to migrate (or on any error)</returns>
        public bool IsCurrentUserAllowedToMigrate()
        {
            UserUtil userUtils = new UserUtil();
            return secDataProvider.IsUserAllowedToMigrate(userUtils.GetCurrentUserAndMembership());
        }

        public void ExcludeEndpoints(string reason, IList<int> computerIdList)
        {
            secDataProvider.AddExclusion(reason, computerIdList);
            RaiseEndpointStatusChangeEvent(computerIdList);
        }

        public void ReincludeEndpoints(IList<int> computerIdList)
        {
            secDataProvider.RemoveComputersFromExclusions(computerIdList);
            RaiseEndpointStatusChangeEvent(computerIdList);
        }

        public void MarkEndpointsForMigration(IList<int> computersToMigrate, bool raiseEvent = true)
        {
            CheckEndpointsToMigrate(computersToMigrate,
                out IList<int> migratingEndpointIds,
                out IList<int> alreadyMigratingEndpointIds,
                out _);

            // Safe to index: CheckEndpointsToMigrate only returns ids present in
            // viewableEndpoints. Already-migrating and ineligible computers are left unmarked
            // without notice.
            foreach (int migratingEndpointId in migratingEndpointIds) viewableEndpoints[migratingEndpointId].Migrate = true;
            // RaiseEndpointStatusChangeEvent calls back into this method with raiseEvent false;
            // passing true from there would recurse.
            if (raiseEvent) RaiseEndpointStatusChangeEvent(migratingEndpointIds);
        }

        public void UnmarkEndpointsForMigration(IList<int> computersNotToMigrate)
        {
            foreach (int computerNotToMigrate in computersNotToMigrate)
            {
                if (viewableEndpoints.ContainsKey(computerNotToMigrate))
                {
                    viewableEndpoints[computerNotToMigrate].Migrate = false;
                }
            }

            RaiseEndpointStatusChangeEvent(computersNotToMigrate);
        }

        /// <summary>
        ///     Given a list of marked endpoints, chooses those that can be migrated by filtering out those
        ///     that were part of earlier migration jobs that are still in progress or which have become
        ///     ineligible for migration since their last assessment.
        /// </summary>
        /// <param name="computersToMigrate">List of marked endpoints that need to be checked</param>
        /// <param name="newMigratingEndpointIds">List of endpoints that can be successfully migrated</param>
        /// <param name="oldMigratingEndpointIds">List of endpoints that are marked for migration but already migrating</param>
        /// <param name="notMigratingEndpointIds">List of endpoints that are marked for migration but cannot be migrated</param>
        public void CheckEndpointsToMigrate(IList<int> computersToMigrate,
            out IList<int> newMigratingEndpointIds, out IList<int> oldMigratingEndpointIds,
            out IList<int> notMigratingEndpointIds)
        {
            oldMigratingEndpointIds = new List<int>();
            newMigratingEndpointIds = new List<int>();
            notMigratingEndpointIds = new List<int>();
            // Distinct makes a duplicated id appear in only one output list, once. An empty input
            // gives three empty lists.
            foreach (int computerId in computersToMigrate.Distinct())
            {
                // Ids outside the active subestate are treated the same as computers that are not
                // cloud-ready.
                if (!viewableEndpoints.ContainsKey(computerId) || !viewableEndpoints[computerId].MigrationAbility.IsCloudReady())
                {
                    notMigratingEndpointIds.Add(computerId);
                }
                else
                {
                    EndpointMigrationState migrationState = viewableEndpoints[computerId].Sec.MigrationState;

                    // NotMigrating, Rejected, MigratingTimeout, RolledBack and PendingTimeout may
                    // be started again. Any other state counts as already migrating.
                    switch (migrationState) {
                        case EndpointMigrationState.NotMigrating:
                        case EndpointMigrationState.Rejected:
                        case EndpointMigrationState.MigratingTimeout:
                            break;
                        default:
                            if (migrationState != EndpointMigrationState.RolledBack
                            && migrationState != EndpointMigrationState.PendingTimeout)
                            {
                                oldMigratingEndpointIds.Add(computerId);
                                continue;
                            }
                            break;
                    }
                    newMigratingEndpointIds.Add(computerId);
                }
            }
        }

        /// <summary>
        ///     This will cause a rollout of the migration agent to the computers.
        /// </summary>
        public StartMigrationResult StartMigration(IRunCloudInstallerBuilder builder)
        {
            Logger.Debug("Checking request for migrating computers...");

            StartMigrationResult startMigrationResult = new StartMigrationResult();

            // Get the list of currently marked computers from the current subestate
            List<int> computersToMigrate = viewableEndpoints.Values.Where(e => e.Migrate).Select(e => e.Sec.ComputerId).ToList();

            //Refresh to get past migration info from secdataprovider , that database will have been just updated
            //with exclusions resulting from the reinclusion in last migration
            Refresh();

            CheckEndpointsToMigrate(computersToMigrate,
                out IList<int> endpointsToMigrate, out IList<int> endpointsAlreadyMigrating, out IList<int> endpointsNotMigrating);

            IEnumerable<int> invalidEndpointsToMigrate = endpointsNotMigrating.Union(endpointsAlreadyMigrating);

            Logger.Debug("Resetting the selected flag in those endpoints that were found to be no longer " +
                         "migrateable or already migrating...");
            foreach (int invalidEndpointId in invalidEndpointsToMigrate)
            {
                if (viewableEndpoints.ContainsKey(invalidEndpointId))
                {
                    viewableEndpoints[invalidEndpointId].Migrate = false;
                }
            }
            RaiseEndpointStatusChangeEvent(invalidEndpointsToMigrate.ToList());

            BootstrapperState status;

            Logger.Debug("Downloading latest Evtenia Cloud computer bootstrappers...");
            status = DownloadBootstrapper(Platform.Windows, configurationOptions.IgnoreBootstrapperSignatureChecks);
            startMigrationResult.BootstrapperStates[Platform.Windows] = status;
            // Only a missing or unsigned bootstrapper stops here. UnknownVersionDownloaded means an
            // older stored one is still used. The stop happens before any migration job is
            // written, so nothing has to be undone.
            if (status == BootstrapperState.NotDownloaded || status == BootstrapperState.NotSigned)
            {
                startMigrationResult.EndpointsMigrating.AddRange(endpointsAlreadyMigrating);
                startMigrationResult.EndpointsNotMigrating.AddRange(endpointsNotMigrating.Union(endpointsToMigrate));
                return startMigrationResult;
            }

            Logger.Debug("Starting new computer migrations...");
            string migrationNumber = Guid.NewGuid().ToString();
            // The job is written to the database before the package is built, so the failure
            // branch below must delete it again.
            secDataProvider.StartMigration(migrationNumber, endpointsToMigrate);

            // Update the package
            if (!cidUpdater.UpdatePackage(secDataProvider, AppendGroupPaths, bootstrapperStorage, builder))
            {
                startMigrationResult.MigrationPackageStates[Platform.Windows] = MigrationPackageState.Invalid;
                startMigrationResult.EndpointsMigrating.AddRange(endpointsAlreadyMigrating);
                startMigrationResult.EndpointsNotMigrating.AddRange(endpointsNotMigrating.Union(endpointsToMigrate));
                Logger.Error("Package did not update successfully.");

                Logger.Info("Rolling back the changes made to the database to create a new migration job...");
                try
                {
                    // get the migration Id of the job started (min) to avoid any update issues
                    int migrationJobId = secDataProvider.GetLatestMigrationJobId().Item1;

                    // Cleanup the migration job
                    if (migrationJobId > 0)
                    {
                        secDataProvider.DeleteMigrationJob(migrationJobId);
                    }
                }
                catch (Exception ev)
                {
                    Logger.Error("Failed to delete the latest migration job from the database: " + ev);
                }

                return startMigrationResult;
            }

            Logger.Debug("Resetting the selected flag in all newly migrating endpoints...");
            // Safe to index: these ids came out of CheckEndpointsToMigrate, which only returns ids
            // present in viewableEndpoints after the Refresh above.
            foreach (int endpointToMigrateId in endpointsToMigrate)
            {
                viewableEndpoints[endpointToMigrateId].Migrate = false;
            }

            Logger.Debug("Refreshing endpoint states with the latest data from the database...");
            MigratingEndpointsUpdate();

            // A CID deployment failure does not undo the job. The computers are still reported as
            // migrating, and only the package state shows the failure.
            if (UpdateCids())
            {
                startMigrationResult.MigrationPackageStates[Platform.Windows] = MigrationPackageState.Updated;
                Logger.Info("All relevant CID locations updated successfully with migration packages.");
            }
            else
            {
                startMigrationResult.MigrationPackageStates[Platform.Windows] = MigrationPackageState.CidDeploymentFailed;
                Logger.Error("Not all CID locations were updated successfully.");
            }

            startMigrationResult.EndpointsMigrating.AddRange(endpointsToMigrate);
            startMigrationResult.EndpointsNotMigrating.AddRange(endpointsNotMigrating);

            return startMigrationResult;
        }

        public CloudRequestStatus StartCentralSession(string tokenInfo, SecureString passPhrase)
        {
            // prevent async background task or other worker started before session created
            lock (cloudDataUpdateLock)
            {
                // StopCentralSession takes the same lock again. Monitor locks are re-entrant, so
                // this does not block.
                StopCentralSession();

                Logger.Debug("Starting cloud session...");
                TokenInfo token = TokenInfo.ParseToken(tokenInfo, configurationOptions.EnforceHttpsCheck);

                cloudAccessor.SessionHandler.ConnectSession(token.TokenId, token.ApiKey, passPhrase, token.ApiUrl, configurationOptions.SessionTimeoutMinutes);

                // The licence request also checks the credentials. Only a successful one moves the
                // state to Authenticated; on failure it stays None, as set by StopCentralSession.
                CloudRequestStatus status = cloudAccessor.GetCustomerLicenses(out _);

                if (status != CloudRequestStatus.Ok)
                {
                    Logger.Warn("Failed to start cloud session.");
                    return status;
                }

                Logger.Info("Started cloud session.");

                CloudSessionState = SessionState.Authenticated;
                // MinValue makes the next GetEndpointDataFromCloud treat the fetch as the first
                // one and fetch everything.
                lastCloudEndpointsUpdateTime = DateTime.MinValue;
                lastCloudEndpointsFullUpdateTime = DateTime.MinValue;

                return status;
            }
        }

        public void StopCentralSession()
        {
            lock (cloudDataUpdateLock)
            {
                // Only an authenticated session is disconnected. Setting None never raises the
                // lost event, because the setter raises it only on Authenticated to
                // AuthenticationError.
                if (CloudSessionState == SessionState.Authenticated)
                {
                    cloudAccessor.SessionHandler.DisconnectSession();
                }

                CloudSessionState = SessionState.None;
                Logger.Info("Stopped cloud session.");
            }
        }

        public Tuple<CloudRequestStatus, CloudRequestStatus> RefreshCloudAssessmentData()
        {
            CloudRequestStatus universalRulesStatus =  CloudRequestStatus.Ok;
            CloudRequestStatus featuresStatus =  CloudRequestStatus.Ok;

            universalRulesStatus = UpdateRules();
            // Features are not queried when the rules download already hit a connection problem.
            // featuresStatus then stays Success, so only the rules status reports the problem.
            if(!HttpHelper.IsConnectionProblem(universalRulesStatus))
            {
                featuresStatus= UpdateAvailableCloudFeatures();
            }

            // An auth error returns before the download-status event, so subscribers see only the
            // session-lost event.
            if (featuresStatus == CloudRequestStatus.Unauthorized)
            {
                CloudSessionState = SessionState.AuthenticationError;

                return Tuple.Create(universalRulesStatus, featuresStatus);
            }

            if (CloudAssessmentDataDownloadStatusEvent != null)
            {
                Logger.Debug("Raising assessment data download status event...");
                bool connectionProblem = HttpHelper.IsConnectionProblem(universalRulesStatus) || HttpHelper.IsConnectionProblem(featuresStatus);

                // && binds tighter than ||, so this is any non-success status that is not a
                // connection problem. For example, InvalidDownloadedRules with features Success
                // gives DownloadProblem true and ConnectionProblem false.
                bool downloadProblem = universalRulesStatus != CloudRequestStatus.Ok && !HttpHelper.IsConnectionProblem(universalRulesStatus)
                                           || featuresStatus != CloudRequestStatus.Ok && !HttpHelper.IsConnectionProblem(featuresStatus);
                CloudAssessmentDataDownloadStatusEvent.Invoke(this, new DownloadStatusEventArgs
                {
                    ConnectionProblem = connectionProblem,
                    DownloadProblem = downloadProblem
                });
            }

            return Tuple.Create(universalRulesStatus, featuresStatus);
        }

        public string GetWindowDetails(string key)
        {
            var windowDetails = dataPersistence.LoadPersistedData(PersistedDataType.WindowDetailsPersistence, key);
            if (windowDetails != null)
            {
                return windowDetails.Content;
            }
            else { return null; }
        }

        public void SaveWindowDetails(string key, string value)
        {
            var pcd = new PersistedContents(value, string.Empty, string.Empty);
            dataPersistence.SavePersistedData(PersistedDataType.WindowDetailsPersistence, pcd, key);
        }
        public List<CentralLicense> GetCentralLicenseInformation()
        {
            cloudAccessor.GetCustomerLicenses(out List<CentralLicense> availableLobLicenses);
            return availableLobLicenses;
        }

        public string GetSecLicenseFamily()
        {
            return secDataProvider.GetSecLicenseFamily();
        }

        public IList<string> GetSumUpdateCredentials()
        {
            return secDataProvider.GetSumUpdateCredentials();
        }

        public bool DatabaseNotAccessible()
        {
            return !dataPersistence.DatabaseAccessible();
        }

        public void ResetPendingStates()
        {
            secDataProvider.ResetPendingStates();
        }

        /// <summary>
        ///     Remove any migration-specific shared items existing from a prior user. If successful, the coordinator can support a
        ///     new migration session.
        /// </summary>
        /// <returns>True if all is ready, false otherwise</returns>
        public bool CleanupOldUserData()
        {
            Logger.Info("Different account detected. Attempting to clean up old account data...");

            // Runs outside the try, so an exception here reaches the caller even when
            // IgnoreAccountCleanUpFailure is set.
            CleanupBootstrapper(Platform.Windows);

            try
            {
                cidUpdater.CleanUpCidLocations();
                cidUpdater.CleanUpPackageLocation();
                secDataProvider.SetMigrationAgentStatus((int)MigrationAgentError.NotRun, 0);
            }
            catch (Exception e)
            {
                // With this option set, the exception is swallowed and the cleanup counts as
                // successful.
                if (configurationOptions.IgnoreAccountCleanUpFailure)
                {
                    return true;
                }

                Logger.Error("Failed to clean up old user data from CIDs with error: " + e.Message + ".");
                return false;
            }

            return true;
        }

        public void SetSelectedSubEstate(string subEstateName)
        {
            //Set the Active subestateid from saved setting
            //if not found use id 1
            int subEstateId = subEstateKVP.Where(s => s.Key == subEstateName).Select(s => s.Value).FirstOrDefault();
            secDataProvider.SubEstateId = subEstateId == 0 ? 1 : subEstateId;
        }

        public string GetSelectedSubEstateName()
        {
            // Returns an empty string when the active id is not in the list.
            return subEstateKVP.Where(s => s.Value == secDataProvider.SubEstateId).Select(s => s.Key).DefaultIfEmpty(string.Empty).FirstOrDefault();
        }

        public IEnumerable<MigrationAgentStatus> GetPackageDeploymentStatus()
        {
            return secDataProvider.GetMigrationAgentStatusList();
        }

        public Tuple<int, DateTime> GetLatestMigrationJob()
        {
            return secDataProvider.GetLatestMigrationJobId();
        }

        public int GetRolloutNumber()
        {
            return secDataProvider.GetLatestMigrationJobId().Item1;
        }

        internal void CleanupBootstrapper(Platform platform)
        {
            Logger.Info("Attempting to delete bootstrapper...");

            string bootstrapperPath = bootstrapperStorage.GetBootstrapperPath(platform);
            if (bootstrapperPath==null)
            {
                return;
            }
        
            CidUpdater tempCidUpdater = new CidUpdater(false);
            tempCidUpdater.DeleteFile(bootstrapperPath);
            bootstrapperStorage.ResetPersistedMetadata(Platform.Windows);
        }

        internal void RaiseCloudSessionLostEvent()
        {

            Logger.Debug("Raising cloud session lost event...");
            CloudSessionLostEvent?.Invoke(this, null);
        }

        internal void RaiseCloudSessionSuccessEvent()
        {
            Logger.Debug("Raising cloud session success event...");
            CloudSessionSuccessEvent?.Invoke(this, null);
        }

        internal bool UpdateCids()
        {
            Logger.DebugFormat("Deploying package to all CID locations...");
            try {
                int status = cidUpdater.RunMigrationAgentDeploy();

                // A negative status is not recorded, but it still fails the check below like any
                // non-zero value.
                if (status >= 0)
                {
                  secDataProvider.SetMigrationAgentStatus(status, (secDataProvider.GetLatestMigrationJobId().Item1));
                }

                if (status != 0)
                {
                    throw new CidOperationException(
                        "Failed to run migration agent to deploy migration package to the CIDs.");
                }
                        Logger.Info("Successfully updated all CID locations.");
            }
            catch (Exception ex) {
                Logger.ErrorFormat("Failed to update local CIDs: {0}", ex.Message);
                Logger.ErrorFormat("Computers updating from local CIDs may not be able to migrate.");
            return false;
            }

            return true;
        }

        internal CloudRequestStatus UpdateRules()
        {
            Logger.Debug("Downloading migration rules...");
            // A failed download returns before the stored rules are touched.
            CloudRequestStatus result = cloudAccessor.GetRulesXml(configurationOptions.RulesMetadataUrl, out string rules);

            if (result != CloudRequestStatus.Ok)
            {
                Logger.Warn("Migration rules cannot be downloaded or are invalid.");
                return result;
            }

            lock (cloudDataUpdateLock)
            {
                try
                {
                    // Only if internal rules are older than the downloaded rules, will they be replaced.
                    // It helps to update rules in a "lazy" way.
                    if (RuleAssessmentData.SyncWithDownloadedRules(rules))
                    {
                        // MigrationCriteriaChecker indirectly holds a copy of the RuleAssessmentData (MigrationRules) member.
                        // And every Migration Criteria Checker has to be updated too, so it can evaluate migration ability with the new rules.
                        MigrationCriteriaChecker.ReplaceRules(RuleAssessmentData.GetTheRules());
                    }
                }
                catch (InvalidOperationException e)
                {
                    Logger.ErrorFormat("Invalid downloaded rules: {0}", e.Message);
                    // Only InvalidOperationException is turned into a status; other exceptions
                    // reach the caller.
                    return CloudRequestStatus.InvalidDownloadedRules;
                }
            }

            return CloudRequestStatus.Ok;
        }

        /// <summary>
        ///     Gets the entire collection of endpoints. Any future get requests made to the Migration Coordinator will
        ///     refer to an updated copy of this collection, if the coordinator successfully retrieved new data from the Cloud.
        /// </summary>
        /// <remarks>
        ///     The caller can't determine if the session is alive just by checking this.CloudSessionState, because that may
        ///     indicate that a session remains active even if we've lost contact with the cloud (i.e. no auth error),
        ///     therefore the caller should also empty the cloudEndpoints collection after calling this method.
        /// </remarks>
        internal void GetEndpointDataFromCloud(out List<CloudEndpoint> cloudEndpoints)
        {
            cloudEndpoints = new List<CloudEndpoint>();

            if (CloudSessionState == SessionState.None)
            {
                return;
            }

            if (CloudSessionState != SessionState.Authenticated)
            {
                Logger.Warn("No session available to obtain cloud computer data.");
                return;
            }

            bool firstFetch = lastCloudEndpointsFullUpdateTime == DateTime.MinValue;

            // Periodically (unless the interval is 0) fetch all endpoints regardless of last refreshed time (to detect any
            // missed updates due to transient hiccups in our network connection to the cloud server)

            CloudRequestStatus status;

            // An interval of zero turns off periodic full fetches. The first fetch of a session is
            // still a full one.
            bool fullUpdateDisabled = cloudEndpointsFullUpdateInterval == TimeSpan.Zero;
            // With an interval of 1440 minutes, a full fetch becomes due once the last successful
            // one is more than a day old.
            bool fullUpdateDue = lastCloudEndpointsFullUpdateTime + cloudEndpointsFullUpdateInterval < DateTime.UtcNow;

            // A full fetch happens on the first fetch of a session, and otherwise only when full
            // updates are enabled and either a visible computer has errors or the interval has
            // passed. While errored computers are visible, every fetch is a full one.
            if (firstFetch || (!fullUpdateDisabled && (inCentralWithErrorsEpPresent || fullUpdateDue)))
            {
                Logger.Info("Updating all cloud computer data...");
                status = cloudAccessor.GetCloudEndpointsSince(DateTime.MinValue, out cloudEndpoints);

                if (status == CloudRequestStatus.Ok)
                {
                    // Only a successful fetch moves the full-update time. The incremental time is
                    // moved by ProcessEndpointDataFromCloud.
                    lastCloudEndpointsFullUpdateTime = DateTime.UtcNow;
                }

            }
            else
            {
                Logger.DebugFormat("Updating cloud computer data modified since {0}...", lastCloudEndpointsUpdateTime);
                status = cloudAccessor.GetCloudEndpointsSince(lastCloudEndpointsUpdateTime, out cloudEndpoints);
            }

            Logger.DebugFormat("Computer data status: {0}", status);

            // Goes through the setter, which disconnects and raises the lost event only when the
            // state was Authenticated. Repeated auth errors therefore raise it once.
            if (status == CloudRequestStatus.Unauthorized)
            {
                Logger.Debug("Raising cloud session lost event...");
                CloudSessionState = SessionState.AuthenticationError;
                return;
            }

            // A timeout raises the lost event but leaves the session state unchanged, so the next
            // background run tries again with the same session.
            if (status == CloudRequestStatus.TimedOut)
            {
                RaiseCloudSessionLostEvent();
                return;
            }

            // Not raised for auth errors or timeouts, which return above.
            if (CloudEndpointDataDownloadStatusEvent != null)
            {
                Logger.Debug("Raising computer data download status event...");

                bool connectionProblem = HttpHelper.IsConnectionProblem(status);
                bool downloadProblem = status != CloudRequestStatus.Ok && !connectionProblem;
                CloudEndpointDataDownloadStatusEvent.Invoke(this, new DownloadStatusEventArgs
                {
                    ConnectionProblem = connectionProblem,
                    DownloadProblem = downloadProblem
                });
            }

            if (status != CloudRequestStatus.Ok)
            {
                Logger.Warn("Failed to update cloud computer data.");
                return;
            }

            // Raised on every successful fetch, including one that returns no computers.
            RaiseCloudSessionSuccessEvent();
            Logger.DebugFormat("Retrieved {0} new computers.", cloudEndpoints.Count);
        }

        internal void ProcessEndpointDataFromCloud()
        {
            GetEndpointDataFromCloud(out List<CloudEndpoint> cloudEndpoints);

            if (cloudEndpoints == null || cloudEndpoints.Count == 0)
            {
                return;
            }

            // Lock order is migratingEndpointsUpdateLock then cloudDataUpdateLock. Any code that
            // needs both must take them in this order, or two background tasks can deadlock.
            lock (migratingEndpointsUpdateLock)
            {
                Logger.Debug("Updating computers with cloud computer data ...");

                lock (cloudDataUpdateLock)
                {
                    // we usually update endpoints in active subestate alone. Not any hidden endpoints.
                    if (UpdateMigrationStatusFromCloud(SubestateEndpoints.Select(x => x.Sec), cloudEndpoints))
                    {
                        Logger.Info("Updated cloud computer data, no computers migrated with errors.");
                        lastCloudEndpointsUpdateTime = DateTime.UtcNow;
                    }
                    else
                    {
                        // don't update lastCloudEndpointsUpdateTime on a partial update
                        Logger.Info("Updated cloud computer data, some computers migrated with errors.");
                    }
                }
            }
        }

        internal void ProcessPendingTimeoutStates()
        {
            lock (migratingEndpointsUpdateLock)
            {
                // Stateful operation...
                Logger.Debug("Updating computer pending timeout states...");
                secDataProvider.RefreshPendingTimeoutStates(configurationOptions.MigrationPendingTimeoutInMinutes, configurationOptions.PendingTimeoutOfflineInMinutes);
            }
        }

        internal void ProcessMigratingTimeoutStates()
        {
            lock (migratingEndpointsUpdateLock)
            {
                // Stateful operation...
                Logger.Debug("Updating computer migrating timeout states...");
                secDataProvider.RefreshMigratingTimeoutStates(configurationOptions.MigratingTimeoutInMinutes);
            }
        }

        internal bool EqualIfNotEmpty(string a, string b)
        {
            // Two blank values never match, so computers that both lack, say, an identity tag are
            // not paired. The comparison ignores case under the current culture: "PC01" and "pc01"
            // match; "" and " " do not.
            if (string.IsNullOrWhiteSpace(a) && string.IsNullOrWhiteSpace(b))
            {
                return false;
            }

            return string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        /// <summary>
        ///     Checks if the supplied sec endpoint matches the cloud endpoint as per the supplied rule
        /// </summary>
        internal bool MatchBy(ISecEndpoint ep, CloudEndpoint cep, EndpointMatchingRule rule)
        {
            switch (rule)
            {
                case EndpointMatchingRule.ByIdentityTag:
                    return EqualIfNotEmpty(ep.IdentityTag, cep.IdentityTag);
                case EndpointMatchingRule.ByNameAndDomain:
                    // Both name and domain must be non-blank and equal.
                    return EqualIfNotEmpty(ep.Name, cep.Name) && EqualIfNotEmpty(ep.DomainName, cep.DomainName);
                default:
                    return false;
            }
        }

        /// <summary>
        ///     Applies the supplied action to all the endpoints identified by ID and rule in the supplied list
        /// </summary>
        /// <param name="computerIds">A list of (int, rule) tuples</param>
        /// <param name="action">one of the following methods:
        /// 
        ///         IncludeEndpoints
        ///         ExcludeEnpoints
        ///         RollbackEndpoints
        ///     </param>
        internal void SetState(List<(int computerId, EndpointMatchingRule rule)> computerIds,
            Action<List<int>, EndpointMatchingRule> action)
        {
            // The action runs once for every matching rule, even when no computer uses that rule
            // and the list is empty.
            EndpointMatchingRule[] rules = (EndpointMatchingRule[])Enum.GetValues(typeof(EndpointMatchingRule));
            for (int i = 0; i < rules.Length; i++)
            {
                EndpointMatchingRule rule = rules[i];  
                IEnumerable<(int computerId, EndpointMatchingRule rule)> matchingRules = computerIds.Where(x => x.rule == rule);
                Logger.Info(string.Format("Calling {0} on {1} computer(s) matched by {2}.",
                    action.Method.Name, matchingRules.Count(), rule.ToString()));
                action(matchingRules.Select(x => x.computerId).ToList(), rule);
            }
        }

        /// <summary>
        ///     Checks if the given cloud endpoint was migrated with errors.
        /// </summary>
        internal bool IsMigrationFailed(CloudEndpoint ep)
        {
            // A registered computer counts as failed only when it has no update since its
            // registration (no update at all, or an update older than the registration) and
            // MigratingTimeoutInMinutes have passed since registering. With a 60-minute timeout,
            // registered at 10:00 and never updated: at 10:40 not failed, at 11:00 failed, because
            // the boundary uses <=.
            return ep.LastRegisteredAt > DateTime.MinValue
                ? ep.LastUpdateTime > DateTime.MinValue
                    ? ep.LastUpdateTime < ep.LastRegisteredAt
                        ? ep.LastRegisteredAt.AddMinutes(configurationOptions.MigratingTimeoutInMinutes) <= DateTime.UtcNow
                        : false
                    : ep.LastRegisteredAt.AddMinutes(configurationOptions.MigratingTimeoutInMinutes) <= DateTime.UtcNow
                : false;
        }

        /// <summary>
        ///     Checks if a cloud migration is still in progress (see MigratingTimeoutInMinutes)
        /// </summary>
        internal bool IsCloudMigrationInProgress(CloudEndpoint ep)
        {
            // Mirror of IsMigrationFailed for registered computers: the same cases count as in
            // progress only while the timeout has not run out (strict >), so at the exact deadline
            // a computer is failed and not in progress. A computer with neither timestamp set is
            // always in progress. Note that && binds tighter than ?:, so the ternary's condition
            // is the whole && pair.
            return ep.LastRegisteredAt == DateTime.MinValue && ep.LastUpdateTime == DateTime.MinValue
                || (ep.LastRegisteredAt > DateTime.MinValue && ep.LastUpdateTime == DateTime.MinValue
                    ? ep.LastRegisteredAt.AddMinutes(configurationOptions.MigratingTimeoutInMinutes) > DateTime.UtcNow
                    : ep.LastRegisteredAt > DateTime.MinValue && ep.LastUpdateTime > DateTime.MinValue
                        && ep.LastUpdateTime < ep.LastRegisteredAt
                            && ep.LastRegisteredAt.AddMinutes(configurationOptions.MigratingTimeoutInMinutes) > DateTime.UtcNow);
        }

        /// <summary>
        ///     Checks if a cloud migration is complete
        /// </summary>
        internal bool IsCloudMigrationComplete(CloudEndpoint ep)
        {
            // An update at exactly the registration time counts as complete. A computer with
            // neither timestamp is not complete; IsCloudMigrationInProgress treats that case as in
            // progress.
            return ep.LastRegisteredAt == DateTime.MinValue && ep.LastUpdateTime > DateTime.MinValue
                || ep.LastRegisteredAt > DateTime.MinValue && ep.LastUpdateTime >= ep.LastRegisteredAt;
        }

        internal bool IsPendingSince(ISecEndpoint ep, TimeSpan ts)
        {
            if (ep.MigrationState == EndpointMigrationState.Pending)
            {
                // True only when strictly more than ts has passed. The timestamp is compared with
                // UtcNow, so it must be in UTC.
                return ep.MigrationStateTimestamp.Add(ts) < DateTime.UtcNow;
            }

            return false;
        }

        internal CloudRequestStatus UpdateAvailableCloudFeatures()
        {
            // Once authentication has failed, no further feature requests are made until a new
            // session is started.
            if (CloudSessionState == SessionState.AuthenticationError)
            {
                Logger.Warn("Can no longer authenticate with Central. Central features will not be updated.");
                return CloudRequestStatus.Unauthorized;
            }

            Logger.Debug("Updating available Central features list...");
            // An authenticated session gets the customer's features; without a session the
            // generally available list is used.
            Tuple<CloudRequestStatus, List<string>> result = CloudSessionState == SessionState.Authenticated ? cloudAccessor.GetCustomerFeatures() : cloudAccessor.GetAvailableFeatures();

            // A null result is treated as UnexpectedException.
            CloudRequestStatus status = result != null ? result.Item1 : CloudRequestStatus.UnknownError;
            List<string> features = result != null ? result.Item2 : null;

            if (status != CloudRequestStatus.Ok || features == null)
            {
                Logger.Error("Failed to update available Central features list. Endpoint migration ability may not be accurate or up-to-date.");
                return status;
            }

            List<EndpointFeature> parsedFeatures = new List<EndpointFeature>();
            foreach (string featureInString in features)
            {
                // A non-numeric entry throws FormatException and aborts the whole update before
                // anything is stored.
                int featureValue = int.Parse(featureInString);
                // Numbers that are not defined in EndpointFeature become Unknown and are removed
                // below, so unrecognised features are dropped.
                parsedFeatures.Add(Enum.IsDefined(typeof(EndpointFeature), featureValue) ?
                    (EndpointFeature)featureValue : EndpointFeature.Unknown);
            }

            parsedFeatures = parsedFeatures.Where(e => e != EndpointFeature.Unknown).ToList();

            lock (cloudDataUpdateLock)
            {
                //This may be the first call to MigrationCriteriaChecker.AvailableCloudFeatures
                MigrationCriteriaChecker.AvailableCloudFeatures = parsedFeatures;
                Logger.Info("Updated available cloud features list.");
                return CloudRequestStatus.Ok;
            }
        }

        internal void RaiseEndpointStatusChangeEvent(IList<int> computerIdList)
        {
            // An empty list causes no database query and no event.
            if (computerIdList.Count == 0)
            {
                Logger.Debug("Computer identity list is empty, status changed event will not be raised.");
                return;
            }

            // Only visible managed computers (Item1) are read, so ids of hidden computers produce
            // no update. Every call reads all managed computers again.
            List<SecEndpoint> changedEndpointList = secDataProvider.GetAllManagedEndpoints().Item1.Where(secEndpoint => computerIdList.Contains(secEndpoint.ComputerId)).ToList();
            // The error flag is discarded here; only Refresh updates inCentralWithErrorsEpPresent.
            List<Endpoint> endpointsToUpdateInSubestate = CreateEndpoints(changedEndpointList, out bool dummy).ToList();

            string message = computerIdList.Count == 1
                ? "One computer has changed state."
                : string.Format("{0} computers have changed state.", computerIdList.Count);
            Logger.Debug(message);

            //Save selected endpoints in this subestate
            List<int> selectedEndpointIdsInActiveSubestate = viewableEndpoints.Values.Where(e => e.Migrate).Select(e => e.Sec.ComputerId).ToList();

            //Do not create new viewableendpoints with this data in this partial refresh, Instead update current endpoints.
            computerCollectionHelper.UpdateCollection(SubestateEndpoints, endpointsToUpdateInSubestate, false, false);

            //Update selected endpoints in this subestate
            MarkEndpointsForMigration(selectedEndpointIdsInActiveSubestate, false);

            if (EndpointStatusChangeEvent != null)
            {
                Logger.Debug("Raising computer status changed event...");
                // Only computers visible in the active subestate are reported, even if more ids
                // were passed in.
                List<Endpoint> modifiedEndpointsForViewing = viewableEndpoints.Values.Where(e => computerIdList.Contains(e.Sec.ComputerId)).ToList();
                EndpointEventArgs args = new EndpointEventArgs { Endpoints = modifiedEndpointsForViewing };
                EndpointStatusChangeEvent.Invoke(this, args);
            }
        }

        internal void MigratingEndpointsUpdate()
        {
            Logger.Debug("Refreshing computer-reported states...");
            // All the steps that change state run before the changed-status query below, so its
            // result includes their changes.
            secDataProvider.RefreshEndpointReportedStates();

            Logger.Debug("Reset rolled back computers states...");
            secDataProvider.ResetRolledBackComputers(configurationOptions.UnknownStateTimeoutInMinutes);

            Logger.Debug("Getting computer states from cloud...");
            Logger.Debug("Refreshing in cloud and migrating states...");
            ProcessEndpointDataFromCloud();

            Logger.Debug("Refreshing pending timeout states...");
            ProcessPendingTimeoutStates();

            Logger.Debug("Refreshing migrating timeout states...");
            ProcessMigratingTimeoutStates();

            Logger.Debug("Refreshing migration-agent-reported states...");
            secDataProvider.RefreshMigrationAgentReportedStates();

            // Update the endpoints - only get endpoints that have changed status since the last check
            // Give some time overlap.
            Logger.Debug("Retrieving updated migration states...");
            DateTime migrationRefreshtime = DateTime.UtcNow; // note the time just before the refresh starts
            List<SecEndpoint> changedEndpointList = secDataProvider
                .GetEndpointsWithChangedMigrationStatus(LastMigrationStateUpdate - new TimeSpan(0, 0, 1))
                .ToList();
            // Set only after the query returns. The time itself was taken before the query, so
            // changes made during it fall after the new mark and are read again next time.
            LastMigrationStateUpdate = migrationRefreshtime;

            // Check whether any endpoints are relevant or not
            if (!changedEndpointList.Any())
            {
                Logger.Debug("No computers have changed migration state since last check.");
                return;
            }
            
            // Cloud data is updated in non-synchronised parts. Critcal sections are handled within those methods.
            lock (migratingEndpointsUpdateLock)
            {
                // Two separate CreateEndpoints calls give two distinct sets of objects: one set
                // goes into the event with the user's selection restored, the other is handed to
                // UpdateCollection. Each call also refreshes assessment data.
                IList<Endpoint> endpointsToBePresentedInTheUi = CreateEndpoints(changedEndpointList, out var dummVar);
                List<Endpoint> endpointsToBeRefreshedInTheUi = CreateEndpoints(changedEndpointList, out dummVar).ToList();

                //Last selected for migration endpoints in this subestate
                List<int> lastSelectedEndpoints = viewableEndpoints.Values.Where(e => e.Migrate).Select(e => e.Sec.ComputerId).ToList();
                // BinarySearch below only gives correct answers on a sorted list.
                lastSelectedEndpoints.Sort(); // allows using Binary Search

                // Sets the Migrate flag to true for the endpoints to be presented
                // that were selected by the user before this refresh.
                foreach (Endpoint endpointToUpdateInSubestate in endpointsToBePresentedInTheUi)
                {
                    if (lastSelectedEndpoints.BinarySearch(endpointToUpdateInSubestate.Sec.ComputerId) >= 0)
                    {
                        endpointToUpdateInSubestate.Migrate = true;
                    }
                }

                Logger.Debug("Updating coordinator computer collection with new states...");
                computerCollectionHelper.UpdateCollection(SubestateEndpoints, endpointsToBeRefreshedInTheUi, false, false);

                if (EndpointStatusChangeEvent != null)
                {
                    Logger.Debug("Raising computer status changed event...");
                    EndpointEventArgs e = new EndpointEventArgs { Endpoints = endpointsToBePresentedInTheUi };
                    EndpointStatusChangeEvent.Invoke(this, e);
                }
            }
        }

        internal void CheckForNewVersionOfMtc()
        {
            // With no subscriber nothing is downloaded. When there is one, the event is raised on
            // every successful check, whether or not the version changed.
            if (MtcVersionStatusChangeEvent == null)
            {
                return;
            }

            MtcMetadata mtcMetadata = versionInfoDownloader.DownloadMtcMetadata(cloudAccessor.SessionHandler);
            if (mtcMetadata == null || mtcMetadata.LatestVersion == null)
            {
                Logger.Warn("Unable to obtain information about the latest version of Evtenia Cloud Migration tool.");
                return;
            }

            VersionEventArgs versionEventArgs = new VersionEventArgs { MtcMetadata = mtcMetadata };
            MtcVersionStatusChangeEvent.Invoke(this, versionEventArgs);
        }

        internal void CheckForAgentStatusChanges()
        {
            // The event is raised on every run while someone is subscribed, whether or not
            // anything changed.
            if (AgentStatusChangeEvent == null)
            {
                return;
            }

            IEnumerable<MigrationAgentStatus> agentStatus = GetPackageDeploymentStatus();
            int rolloutNumber = GetRolloutNumber();

            AgentEventArgs agentEventArgs = new AgentEventArgs
            {
                Agents = agentStatus.ToList(),
                LatestRollout = rolloutNumber
            };
            AgentStatusChangeEvent.Invoke(this, agentEventArgs);
        }

        internal void FireSessionExpiryEvent(object sender, EventArgs e)
        {
            // The session handler's original sender is passed on, not this coordinator.
            SessionExpiredEvent?.Invoke(sender, e);
        }

        internal BootstrapperState DownloadBootstrapper(Platform platform, bool ignoreSignatureChecks)
        {

            Logger.Debug("Downloading cloud computer bootstrapper if needed...");

            DateTime? bootstrapperTimestamp = bootstrapperStorage.GetBootstrapperTimestamp(platform);

            // A lifetime of zero turns off expiry. With a 30-day lifetime, a bootstrapper stored
            // 31 days ago is deleted here.
            if (bootstrapperLifetime != TimeSpan.Zero)
            {
                // HasValue is checked first, so a missing timestamp always counts as expired.
                if (!bootstrapperTimestamp.HasValue || (DateTime.UtcNow > bootstrapperTimestamp + bootstrapperLifetime))
                {

                    Logger.InfoFormat("No current bootstrapper or bootstrapper has expired for {0}.", platform);
                    // Runs before the checksum is read below, so that read sees the storage as it
                    // is after cleanup.
                    CleanupBootstrapper(platform);
                }
            }

            string prevChecksum = bootstrapperStorage.GetBootstrapperChecksum(platform);
            // Failure paths return this value. UnknownVersionDownloaded lets StartMigration go on with
            // the stored bootstrapper.
            BootstrapperState state = (prevChecksum == null) ? BootstrapperState.NotDownloaded : BootstrapperState.UnknownVersionDownloaded;

            if (CloudSessionState != SessionState.Authenticated)
            {
                Logger.WarnFormat("No session available to obtain cloud computer bootstrapper for {0}.", platform);
                return state;
            }

            // Check if the bootstrapper in storage is the latest - avoids an unnecessary download [INTR-4356]
            if (cloudAccessor.GetBootStrapperChecksum(Platform.Windows, out string latestChecksum) == CloudRequestStatus.Ok)
            {
                if (latestChecksum == prevChecksum)
                {
                    // Remember the current bootstrapper in case it was not known [INTR-3935]
                    cidUpdater.PackageChecksum = prevChecksum;
                    Logger.DebugFormat("Cloud computer bootstrapper for {0} checksum hasn't changed. Download will be skipped.", platform);
                    return BootstrapperState.LatestVersionDownloaded;
                }
            }
            else
            {
                Logger.WarnFormat("Failed to obtain latest checksum for cloud computer bootstrapper for {0}.", platform);
            }

            if (cloudAccessor.DownloadBootstrapper(Platform.Windows, out string bootstrapperFilename, out byte[] bootstrapperContents)
                != CloudRequestStatus.Ok)
            {
                Logger.WarnFormat("Failed to download cloud computer bootstrapper for {0}.", platform);
                return state;
            }

            if (!bootstrapperStorage.StoreBootstrapper(Platform.Windows, latestChecksum, bootstrapperFilename, bootstrapperContents,
                out bool signedWithSubString, ignoreSignatureChecks, configurationOptions.BootstrapperCertificatePartialName, !configurationOptions.DisableBootstrapperCertificatePartialNameCheck))
            {
                // A store failure becomes NotSigned only when the signature check failed. Any
                // other store failure returns the earlier state.
                if (!signedWithSubString)
                {
                    state = BootstrapperState.NotSigned;
                }

                Logger.WarnFormat("Failed to store cloud computer bootstrapper for {0}.", platform);
                return state;
            }

            // Update the bootstrapper checksum for the current content
            cidUpdater.PackageChecksum = latestChecksum;

            Logger.Info("Downloaded cloud computer bootstrapper.");
            return BootstrapperState.LatestVersionDownloaded;
        }

        internal void RaiseBackgroundTaskFailureEvent(TaskFailureEventArgs taskFailureEventArgs)
        {
            Logger.Error("A background task has failed");
            // The error is logged even when nobody is subscribed.
            if (BackgroundTaskFailureEvent != null)
            {
                Logger.Debug(string.Format("Raising background task failure event. Args: {0}...", taskFailureEventArgs));
                BackgroundTaskFailureEvent.Invoke(this, taskFailureEventArgs);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Cancel runs before Dispose so that tasks watching the token see the
                    // cancellation. The finalizer path (disposing false) leaves tokenSource alone.
                    tokenSource.Cancel(); // cancel any active operations that are being monitored before disposing
                    tokenSource.Dispose();
                }
            }

            // Later calls do nothing.
            disposed = true;
        }

        private IList<Endpoint> CreateEndpoints(IEnumerable<SecEndpoint> secEndpoints, out bool inCentralWithErrorsEpFound,
            bool refreshAssessmentData = true)
        {
            List<Endpoint> endpoints = new List<Endpoint>();

            if (refreshAssessmentData)
            {
                // Assessment data is refreshed once per batch, not once per computer.
                MigrationCriteriaChecker.RefreshAssessmentData();
            }

            inCentralWithErrorsEpFound = false;

            // secEndpoints might be null...
            foreach (SecEndpoint secEndpoint in secEndpoints ?? Enumerable.Empty<SecEndpoint>())
            {
                Endpoint endpoint = new Endpoint { Sec = secEndpoint, MigrationAbility = MigrationCriteriaChecker.GetMigrationAbility(secEndpoint) };
                HashSet<RuleSet> processedRuleSets = new HashSet<RuleSet>();    //to keep track of rule set descption we already processed
                List<RuleTextResource> ruleSetDetails = new List<RuleTextResource>();
                List<RuleTextResource> ruleDetails = new List<RuleTextResource>();

                //Check if we hit a naming rule in this endpoint
                //this will be used to cominbe the naming GERM errors into a single remediation, as these could fail independdly in cloud
                IOrderedEnumerable<RuleDescriptor> severetyOrder = endpoint.MigrationAbility.NotCloudReadyRules.OrderByDescending(
                    ruleDescriptor => ruleDescriptor.Severity);
                endpoint.MigrationAbility.NotCloudReadyRules = severetyOrder;
                bool foundErrorRule = false; //keep track of error , we need to show warnings only if HasErrorRule
                bool isFoundNamingErrorGermRule = false;
                //Iterate through rules
                foreach (RuleDescriptor ruleDescriptor in endpoint.MigrationAbility.NotCloudReadyRules)
                {
                    isFoundNamingErrorGermRule = (ruleDescriptor.RuleSetId == RuleSet.GermRules) &&
                                                 (ruleDescriptor.RuleId == (int)GermRules.NamingContents || ruleDescriptor.RuleId == (int)GermRules.NamingAttribute);//Detect naming rule hit
                    // From the first Unfixable rule onward, a rule of any other severity is listed
                    // only if it passes the naming test in the condition below. Rules before the
                    // first Unfixable rule are all listed.
                    if (ruleDescriptor.Severity == RuleSeverity.Unfixable)
                    {
                        foundErrorRule = true;
                    }
                    else
                    {
                        if (foundErrorRule && (!isFoundNamingErrorGermRule || ruleDescriptor.RuleSetId != RuleSet.GermRules))
                        {
                            continue;
                        }
                    }
                    RuleTextResource ruleSetDescriptionAndRemediation =
                        MigrationCriteriaChecker.GetRuleSetDescriptionAndRemediation(ruleDescriptor.RuleSetId, "en");

                    //to collect the unique rule set details we should preserve this order
                    if (!processedRuleSets.Contains(ruleDescriptor.RuleSetId))
                    {
                        processedRuleSets.Add(ruleDescriptor.RuleSetId);
                        ruleSetDetails.Add(ruleSetDescriptionAndRemediation);
                    }

                    RuleTextResource ruleDescriptionAndRemediation =
                        MigrationCriteriaChecker.GetRuleDescriptionAndRemediation(ruleDescriptor.RuleSetId, ruleDescriptor.RuleId,
                            "en", ruleDescriptor.Severity);
                    ruleDetails.Add(ruleDescriptionAndRemediation);
                }

                endpoint.RuleDescriptionAndRemediations = ruleDetails;
                endpoint.NotCloudReadyRuleSetDescriptionAndRemediations = ruleSetDetails;
                // None when the computer breaks no rule; otherwise the severity of the first rule
                // in the sorted order.
                endpoint.Severity = severetyOrder.FirstOrDefault() == null ? RuleSeverity.None : severetyOrder.First().Severity;

                endpoints.Add(endpoint);

                //Detect if we are viewing Central endpoints with errors
                if (!inCentralWithErrorsEpFound)
                {
                    // One such computer in the batch is enough to set the flag. Refresh stores it
                    // in inCentralWithErrorsEpPresent, which forces full cloud fetches.
                    if (endpoint.Sec.MigrationState == EndpointMigrationState.MigratedWithErrors || endpoint.Sec.MigrationState == EndpointMigrationState.CloudAvailableWithErrors)
                    {
                        inCentralWithErrorsEpFound = true;
                    }
                }
            }

            return endpoints;
        }

        /// <summary>
        /// Attempts a connection with the Central to determine if it is reachable via the internet.
        /// </summary>
        /// <returns> True if cloud connection is available. False if its not available.</returns>
        public bool isCloudConnectionAvailable()
        {
            try
            {
                ISessionHandler sessionHandler = cloudAccessor.SessionHandler;
                UriBuilder uriBuilder = new UriBuilder(sessionHandler.CloudServerAddress);
                uriBuilder.Path += ApiParts.CentralHubFeaturesAvailable;
                Uri uri = uriBuilder.Uri;
                System.Collections.Specialized.NameValueCollection headers = null;
                System.Net.CookieCollection cookieCollection = null;
                // Only whether the call throws matters; the response is never read.
                HttpHelper.GetCancellableResponse(HttpHelper.CreateGetJsonWebRequest(uri, headers, cookieCollection), sessionHandler.Token);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
