using Evtenia.CloudMigration.Cloud;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Reporting;
using Evtenia.CloudMigration.Rules;
using Evtenia.CloudMigration.Sec;
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;

namespace Evtenia.CloudMigration.Coordinator
{
    /// <summary>
    /// Facilitates logic related to a customer's migration environment. Logic includes:
    /// - metadata handling
    /// - coordinating background operations
    /// - handling endpoint and endpoint state information
    /// - managing a log-in session to Evtenia Central
    /// - creating migration packages
    /// </summary>
    public interface IMigrationCoordinator : IDisposable
    {
        /// <summary>
        /// Event arguments used for event indicating to the GUI that an endpoint state has changed from one state
        /// to another. 
        /// </summary>
        event EventHandler<EndpointEventArgs> EndpointStatusChangeEvent;

        /// <summary>
        /// Event arguments used for event on the worker thread being cancelled.
        /// </summary>
        event EventHandler<TaskFailureEventArgs> BackgroundTaskFailureEvent;

        /// <summary>
        /// Event arguments used for event for session loss once login session has been established.
        /// </summary>
        event EventHandler CloudSessionLostEvent;

        /// <summary>
        /// Event arguments used for event for successfully establishing a new login session.
        /// </summary>
        event EventHandler CloudSessionSuccessEvent;

        /// <summary>
        /// Event arguments used for event for for status of Cloud Assessment data download.
        /// </summary>
        event EventHandler<DownloadStatusEventArgs> CloudAssessmentDataDownloadStatusEvent;

        /// <summary>
        /// Event arguments used for event for for status of endpoint data download
        /// </summary>
        event EventHandler<DownloadStatusEventArgs> CloudEndpointDataDownloadStatusEvent;

        /// <summary>
        /// Event arguments used for event for MTC Version status change
        /// </summary>
        event EventHandler<VersionEventArgs> MtcVersionStatusChangeEvent;

        /// <summary>
        /// Raised when the login session expires.
        /// </summary>
        event EventHandler<EventArgs> SessionExpiredEvent;

        /// <summary>
        /// Event arguments used for event for message coming from the remote agent
        /// </summary>
        event EventHandler<AgentEventArgs> AgentStatusChangeEvent;

        /// <summary>
        /// Used to build and send the feedback reports.
        /// </summary>
        IReportManager ReportManager { get; }

        /// <summary>
        /// Active endpoints based on selected subestate.
        /// </summary>
        IList<Endpoint> SubestateEndpoints { get; }

        /// <summary>
        /// Endpoints that are currently hidden due to active filter.
        /// </summary>
        IList<Endpoint> HiddenEndpoints { get; }

        /// <summary>
        /// The names of all installed products across the environment.
        /// </summary>
        IList<string> SubEstates { get; }

        /// <summary>
        /// The current state of the session.
        /// </summary>
        SessionState CloudSessionState { get; }

        /// <summary>
        /// Reflects whether or not to append the endpoint group when updating the migration package list.
        /// - true: Endpoint group is appended to the SUM group path provided in the relevant migration rule.
        /// - false: SUM group path provided in the relevant migration rule is used a-is.
        /// </summary>
        bool AppendGroupPaths { get; set; }

        /// <summary>
        /// When all other methods are executed asynchronously, this Cancellation Token Source can be used to cancel all
        /// currently running operations that were started with its token.
        /// </summary>
        CancellationTokenSource TokenSource { get; }

        /// <summary>
        /// The base path to which all other endpoints are one level below.
        /// </summary>
        Uri CloudBaseAddress { get; }

        /// <summary>
        /// The log-in token name that was used to start the log-in session.
        /// </summary>
        string LastUsedTokenAccount { get; set; }

        /// <summary>
        /// Whether the user has deactivated remote SUM alerting.
        /// </summary>
        bool UserDeactivatedRemoteSumAlerting { get; set; }

        /// <summary>
        /// Contains data providers needed for a single migration session.
        /// </summary>
        IRuleAssessmentData RuleAssessmentData { get; }

        /// <summary>
        /// Initializes SUM database connection and active subestate.
        /// </summary>
        void InitializeActiveSubEstate();

        /// <summary>
        /// Sets the active subestate and updates SubestateEndpoint list.
        /// </summary>
        /// <param name="subEstateName"></param>
        void SetSelectedSubEstate(string subEstateName);

        /// <summary>
        /// Gets the name of the active subestate. If none is specified, returns ""
        /// </summary>
        /// <returns></returns>
        string GetSelectedSubEstateName();

        /// <summary>
        /// Uses the report manager to create and send a report asynchronously.
        /// </summary>
        void SendFeedbackReport(FeedbackEvent feedbackEvent, string oldCloudId = "", string newCloudId = "");

        /// <summary>
        /// Is the current user a member of Migration Admins group?
        /// </summary>
        /// <returns>Yes or No</returns>
        bool IsCurrentUserAllowedToMigrate();

        /// <summary>
        /// Refreshes the endpoint list with any new computers found. Data gathering will be done using the underlying
        /// IEndpointDataProviderSec.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Atomically excludes the endpoint with the given name from the source product's managed endpoints.
        /// </summary>
        void ExcludeEndpoints(string reason, IList<int> computerIdList);

        /// <summary>
        /// Atomically re-includes the selected endpoint with the given name from the source product's managed endpoints.
        /// </summary>
        void ReincludeEndpoints(IList<int> computerIdList);

        /// <summary>
        /// Atomically marks the provided endpoints as pending migration.
        /// </summary>
        /// <param name="computersToMigrate">Computers to be marked for migration.</param>
        void MarkEndpointsForMigration(IList<int> computersToMigrate, bool raiseEvent = true);

        /// <summary>
        /// Atomically removes the pending migration state of the provided endpoints.
        /// </summary>
        /// <param name="computersNotToMigrate"></param>
        void UnmarkEndpointsForMigration(IList<int> computersNotToMigrate);
        
        /// <summary>
        /// Checks the list of computer IDs that will be migrated in this Session, and previous session,
        /// and computers whose migration status should be toggled to "NotMigrated"
        /// </summary>
        /// <param name="computersToMigrate">List of computer IDs that will be migrated in this Session</param>
        /// <param name="newMigratingEndpointIds">Computer IDs of endpoints that being migrated in this session,
        /// and have NOT previously been migrated to Evtenia Central</param>
        /// <param name="oldMigratingEndpointIds">Computer IDs of endpoints that are being migrated in this session,
        /// and HAVE had a previous migration session where the endpoint was migrated to Evtenia Central, and have not
        /// been switched OFF for migration</param>
        /// <param name="notMigratingEndpointIds">Computer IDs of endpoints that WERE migrated to Evtenia Central previously,
        /// and will NOT be migrated in this session, which put together with the oldMigratingEndpointIds make a list of all
        /// computers that will be migrated over in this session</param>
        void CheckEndpointsToMigrate(IList<int> computersToMigrate, out IList<int> newMigratingEndpointIds, out IList<int> oldMigratingEndpointIds, out IList<int> notMigratingEndpointIds);

        /// <summary>
        /// A UNC location containing a Evtenia Central Installer deployment, bootstrapper, or other files Central Migration
        /// client requires in order to function in the migration environment.
        /// </summary>
        /// <param name="builder">Contains the text that must be set in script run by RunCloudInstaller.  It also contains any silent installer parameter passed in by the registry</param>
        /// <returns>Results for the migration start request.</returns>
        StartMigrationResult StartMigration(IRunCloudInstallerBuilder builder);

        /// <summary>
        /// Starts a log-in session to Evtenia Central using the provided token and password. Successful session will
        /// be signaled using an CloudSessionSuccessEvent event.  This method is asynchronous.
        /// </summary>
        /// <param name="tokenInfo">Token obtained from Evtenia Central.</param>
        /// <param name="password">SecureString password created from Evtenia Central.</param>
        /// <returns>Status of the attempt to start a session.</returns>
        CloudRequestStatus StartCentralSession(string tokenInfo, SecureString password);

        /// <summary>
        /// Stop the connection to Evtenia Central.
        /// </summary>
        void StopCentralSession();

        /// <summary>
        /// Force refresh all in-memory cloud assessment data.  This should be used to resync data in cases where
        /// it is believed an in-sync issue may have occurred.
        /// </summary>
        Tuple<CloudRequestStatus, CloudRequestStatus> RefreshCloudAssessmentData();

        /// <summary>
        /// Retrieve data the client wants persisted between restarts. Values may be null if the key
        /// wasn't set previously.
        /// </summary>
        /// <param name="key">Data note key.</param>
        /// <returns></returns>
        string GetWindowDetails(string key);

        /// <summary>
        /// Update data the client wants persisted between restarts.
        /// </summary>
        /// <param name="key">Data note key.</param>
        /// <param name="value">Data note value.</param>
        void SaveWindowDetails(string key, string value);

        /// <summary>
        /// Gets all the registered Evtenia Central licenses, or all non-expired Evtenia Central licenses.
        /// </summary>
        /// <returns>The full list of Evtenia Central licenses.</returns>
        List<CentralLicense> GetCentralLicenseInformation();

        /// <summary>
        /// Returns the license family of the on-premises console.
        /// </summary>
        string GetSecLicenseFamily();

        /// <summary>
        /// Returns the credentials used by the update manager.
        /// </summary>
        IList<string> GetSumUpdateCredentials();

        /// <summary>
        /// Same as IsCurrentUserLocalAdmin - This method exists for historical reasons
        /// </summary>
        /// <returns></returns>
        bool DatabaseNotAccessible();

        /// <summary>
        /// Used to reset the endpoint migration states
        /// </summary>
        void ResetPendingStates();

        /// <summary>
        /// Clean up data leftover from previous Sessions.  We use time delta of 7 days as the cutoff
        /// </summary>
        bool CleanupOldUserData();

        /// <summary>
        /// Get deployment status values of any migration agents that sent status reports to us
        /// </summary>
        IEnumerable<MigrationAgentStatus> GetPackageDeploymentStatus();

        /// <summary>
        /// Returns the latest migration job as a pair, with an integer first and its time second.
        /// </summary>
        Tuple<int, DateTime> GetLatestMigrationJob();

        /// <summary>
        /// Returns the current rollout number.
        /// </summary>
        int GetRolloutNumber();

        /// <summary>
        /// Get availability status of cloud connection
        /// </summary>
        /// <returns>true if cloud connection can be made</returns>
        bool isCloudConnectionAvailable();
    }
}
