/*
 * Coordinates product feedback. Send collects endpoint data through a data collector and folds the
 * result into two SerializableData snapshots. It then starts a worker thread that renders message
 * creators into slash-delimited strings and hands them to a MessageSubmitter. The previous
 * snapshot is the baseline each new collection is diffed against. The sent snapshot holds the
 * entries to report, and is what PersistReportData saves and LoadPersistedReportData restores. A
 * submitted-message tally is shared across worker threads and feeds the execution-end message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Reporting.Database;
using Evtenia.CloudMigration.Reporting.Message;
using Evtenia.CloudMigration.Reporting.WinApiWrapper;
using Endpoint = Evtenia.CloudMigration.Common.Endpoint;

namespace Evtenia.CloudMigration.Reporting
{
    public class ReportManager : IReportManager
    {
        private readonly IEndpointDataProviderSec endpointDataProviderSec;
        private readonly IWinApiWrapper winApiWrapper;
        private readonly IFileWriter fileWriter;
        private readonly IConfigurationOptions configurationOptions;
        private readonly IDataPersistence dataPersistence;
        private readonly static ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Running count of message strings handed to submitters across all Send calls. Worker
        /// threads add to it with Interlocked.Add, and the execution-end message reads it.
        /// </summary>
        private int messageSubmittedCount;

        public ReportManager(IWinApiWrapper winApiWrapper, IEndpointDataProviderSec endpointDataProviderSec, IDataPersistence dataPersistence, IConfigurationOptions configurationOptions, IFileWriter fileWriter)
        {
            this.winApiWrapper = winApiWrapper;
            this.endpointDataProviderSec = endpointDataProviderSec;
            this.dataPersistence = dataPersistence;
            messageSubmittedCount = 0;
            // Starts as an empty collection, so the first EndpointStatus event compares against it
            // rather than against null.
            PreviousDataCollection = new DataCollection();
            this.configurationOptions = configurationOptions;
            this.fileWriter = fileWriter;
            FirstReportSent = false;
        }

        /// <summary>
        /// Passed negated into the collector's Get methods, and read by the execution-end thread to
        /// choose its message list. Apart from the constructor, only this public setter changes it.
        /// </summary>
        public bool FirstReportSent { get; set; }
        /// <summary>
        /// Entries chosen for reporting by the last successful diff. The creator builders read it
        /// and PersistReportData serializes it.
        /// </summary>
        public SerializableData SentSerializableData { get; set; }

        /// <summary>
        /// Baseline that each new collection is compared with in the first switch of Send. This
        /// class does not persist it.
        /// </summary>
        public SerializableData PreviousSerializableData { get; set; }

        public DataCollection CurrentDataCollection { get; private set; }
        public DataCollection PreviousDataCollection { get; private set; }

        /// <summary>
        /// Forwards to the wrapper, which forwards to its request handler, so the token set here is
        /// the one the request handler holds.
        /// </summary>
        public CancellationToken Token
        {
            get { return winApiWrapper.Token; }
            set { winApiWrapper.Token = value; }
        }

        public int MessagesSubmittedCount
        {
            get { return messageSubmittedCount; }
        }
        
        /// <summary>
        /// Returns at once when feedback is disabled. Otherwise it collects data, updates the diff
        /// snapshots for the three status events, starts one worker thread for the event, and
        /// returns without waiting for submission. oldCloudId and newCloudId reach only a newly
        /// created collector and the CloudLicenseChange comparison.
        /// </summary>
        public void Send(FeedbackEvent currentEvent, IList<Endpoint> endpoints, string oldCloudId = "", string newCloudId = "", IDataCollector dataCollector = null)
        {
            if (!configurationOptions.EnableProductFeedback)
            {
                Logger.Info("Feedback reporting is disabled.");
                return;
            }

            // Without persisted rules data, only ExecutionBegin and ExecutionEnd go on, so begin
            // and end messages are still sent when status reporting is skipped.
            PersistedContents dataFeed = dataPersistence.LoadPersistedData(PersistedDataType.RulesXml);
            if (dataFeed == null
                && currentEvent != FeedbackEvent.ExecutionBegin
                && currentEvent != FeedbackEvent.ExecutionEnd)
            {
                Logger.Warn("dataFeed is null, not reporting.");
                return;
            }

            // When a collector is injected, the endpoints and ID arguments are not used here.
            var collector = dataCollector
                            ?? new DataCollector(endpoints, endpointDataProviderSec, dataPersistence, configurationOptions, oldCloudId, newCloudId);
            CurrentDataCollection = collector.CollectData();
            // The worker threads below are handed this call's collection, since a later Send
            // replaces CurrentDataCollection before a low-priority thread may run.
            var dataCollection = CurrentDataCollection;

            // Either snapshot can be null after construction or after LoadPersistedReportData, so
            // both are created here before the diff step reads them.
            if (SentSerializableData == null)
            {
                SentSerializableData = new SerializableData();
            }

            if (PreviousSerializableData == null)
            {
                PreviousSerializableData = new SerializableData();
            }

            // Each Get method diffs against the previous snapshot's section, with true passed
            // while FirstReportSent is false. Both snapshots take the new values only when it
            // returns true. A false return leaves the sent section as it was, and that section is
            // what the worker below builds messages from.
            switch (currentEvent)
            {
                case FeedbackEvent.MigrationFailureStatus:
                    if (collector.GetMigrationFailures(PreviousSerializableData.MigrationFailures, !FirstReportSent, out var currentMigrationFailures, out var sendMigrationFailures))
                    {
                        SentSerializableData.MigrationFailures = sendMigrationFailures;  // new SerializableData
                        PreviousSerializableData.MigrationFailures = currentMigrationFailures; // Previous SerializableData
                    }

                    break;
                case FeedbackEvent.BlockedEndpointsStatus:
                    if (collector.GetBlockedReasonCodes(PreviousSerializableData.BlockedReasons, !FirstReportSent, out var currentBlockedReasons, out var sendBlockedReasons))
                    {
                        SentSerializableData.BlockedReasons = sendBlockedReasons;  // new SerializableData
                        PreviousSerializableData.BlockedReasons = currentBlockedReasons; // Previous SerializableData
                    }

                    break;
                case FeedbackEvent.OperatingSystemStatus:
                    if (collector.GetOsCodes(PreviousSerializableData.OperatingSystems, !FirstReportSent, out var currentOsCodes, out var sendOsCodes))
                    {
                        SentSerializableData.OperatingSystems = sendOsCodes;
                        PreviousSerializableData.OperatingSystems = currentOsCodes;
                    }

                    break;
            }

            // The begin message runs at AboveNormal priority and every other event at Lowest. None
            // of these threads is joined.
            switch (currentEvent)
            {
                case FeedbackEvent.ExecutionBegin:
                {
                    var feedbackReportingThread = new Thread(() => SubmitterThread(new List<IMessageCreator> { new ExecutionBeginMessageCreator()},
                                                                                   currentEvent,
                                                                                   dataCollection))
                                                  {
                                                      Priority = ThreadPriority.AboveNormal
                                                  }; 

                    feedbackReportingThread.Start();
                    break;
                }

                case FeedbackEvent.CloudLicenseChange:
                    // No message is sent when the IDs are equal, including when both are the empty
                    // defaults.
                    if (!oldCloudId.Equals(newCloudId))
                    {
                        var feedbackReportingThread = new Thread(() => SubmitterThread(new List<IMessageCreator> { new CloudLicenseChangeMessageCreator() },
                                                                                       currentEvent,
                                                                                       dataCollection))
                                                      {
                                                          Priority = ThreadPriority.Lowest
                                                      }; 

                        feedbackReportingThread.Start();
                    }

                    break;

                case FeedbackEvent.MigrationFailureStatus:
                    // The creator list is built inside the lambda, so it reads
                    // SentSerializableData when the thread runs, not when Send returns. The
                    // blocked-reason and operating-system cases below work the same way.
                    var feedbackReportingThread1 = new Thread(() => SubmitterThread(GetMigrationFailureDataMessageCreators(), 
                                                                                   currentEvent,
                                                                                   dataCollection))
                                                   {
                                                       Priority = ThreadPriority.Lowest
                                                   }; 

                    feedbackReportingThread1.Start();
                    break;
                case FeedbackEvent.BlockedEndpointsStatus:

                    var feedbackReportingThread2 = new Thread(() => SubmitterThread(GetBlockedEndpointsMessageCreators(),
                                                                                    currentEvent,
                                                                                    dataCollection))
                                                   {
                                                       Priority = ThreadPriority.Lowest
                                                   };

                    feedbackReportingThread2.Start();
                    break;

                case FeedbackEvent.OperatingSystemStatus:

                    var feedbackReportingThread3 = new Thread(() => SubmitterThread(GetOperatingSystemMessageCreators(),
                                                                                    currentEvent,
                                                                                    dataCollection))
                                                   {
                                                       Priority = ThreadPriority.Lowest
                                                   };

                    feedbackReportingThread3.Start();
                    break;
                case FeedbackEvent.EndpointStatus:
                    // Relies on DataCollection.Equals. Only a changed collection is sent and
                    // becomes the new baseline, so repeated identical status calls start no
                    // thread.
                    if (!CurrentDataCollection.Equals(PreviousDataCollection))
                    {
                        PreviousDataCollection = CurrentDataCollection;

                        var feedbackReportingThread4 = new Thread(() => SubmitterThread(new List<IMessageCreator>{ new EndpointStatusMessageCreator()},
                                                                                        currentEvent,
                                                                                        dataCollection))
                                                       {
                                                           Priority = ThreadPriority.Lowest
                                                       };

                        feedbackReportingThread4.Start();
                    }

                    break;
                case FeedbackEvent.ExecutionEnd:
                {
                    var feedbackReportingThread = new Thread(() =>
                                                             {
                                                                 List<IMessageCreator> messageCreators;
                                                                 // The list is chosen when the thread runs. Before
                                                                 // any status report, only the end message goes out
                                                                 // with the current tally. Otherwise an endpoint
                                                                 // status message comes first and the tally passed is
                                                                 // one higher, matching that extra message: 12
                                                                 // already submitted gives 13.
                                                                 if (!FirstReportSent) //No status update sent before
                                                                 {
                                                                     messageCreators = new List<IMessageCreator>();
                                                                     messageCreators.Add(new ExecutionEndMessageCreator(messageSubmittedCount));
                                                                 }
                                                                 else
                                                                 {
                                                                     messageCreators = new List<IMessageCreator>();
                                                                     messageCreators.Add(new EndpointStatusMessageCreator());
                                                                     messageCreators.Add(new ExecutionEndMessageCreator(messageSubmittedCount + 1));
                                                                 }

                                                                 SubmitterThread(messageCreators, currentEvent, dataCollection);
                                                             });

                    feedbackReportingThread.Start();
                    break;
                }
                // Any event value not listed above is only logged, although data has already been
                // collected for it.
                default:
                    Logger.Warn("Invalid feedback event received.");
                    break;
            }
        }

        /// <summary>
        /// Saves SentSerializableData under the FeedbackRecords type, passing the type's name as
        /// the same extra string argument LoadPersistedReportData uses. It is skipped until a Send
        /// has reached data collection.
        /// </summary>
        public void PersistReportData()
        {
            if (CurrentDataCollection == null)
            {
                Logger.Debug("Persisting computer status data was skipped (nothing to persist).");
                return;
            }
            
            Logger.Debug("Persisting computer status data.");

            string content = SentSerializableData.Serialize();

            // Only the content slot is filled; the other two constructor arguments are empty
            // strings.
            PersistedContents contentToSave = new PersistedContents(content, string.Empty, string.Empty);
            dataPersistence.SavePersistedData(PersistedDataType.FeedbackRecords, contentToSave, PersistedDataType.FeedbackRecords.ToString());
        }

        public void LoadPersistedReportData()
        {
            Logger.Debug("Loading persisted computer status data.");

            PersistedContents persistedContents = dataPersistence.LoadPersistedData(PersistedDataType.FeedbackRecords, PersistedDataType.FeedbackRecords.ToString());

            // Missing persisted data leaves SentSerializableData unchanged.
            if (persistedContents == null)
            {
                Logger.Debug("No persisted content could be found.");
                return;
            }
            
            Logger.Debug("Deserializing persisted computer status data...");

            SerializableData deserializedData = SerializableData.Deserialize(persistedContents.Content);
            // The result is assigned whether or not deserialization succeeded. A null here is
            // replaced by a fresh instance at the next Send.
            if (deserializedData == null)
            {
                Logger.Error("Failed to deserialize persisted computer status data.");
            }

            SentSerializableData = deserializedData; 
        }

        /// <summary>
        /// Issues the four status events in a fixed order. Each call starts its own worker thread,
        /// so submission order across them is not guaranteed, and this method returns before any of
        /// them finishes.
        /// </summary>
        public void SendFullEndpointsReport(IList<Endpoint> endpoints)
        {
            Logger.Debug("Sending computer status feedback...");

            Send(FeedbackEvent.EndpointStatus, endpoints);
            Send(FeedbackEvent.MigrationFailureStatus, endpoints);
            Send(FeedbackEvent.OperatingSystemStatus, endpoints);
            Send(FeedbackEvent.BlockedEndpointsStatus, endpoints);

            Logger.Debug("Finished sending computer status feedback.");
        }

        #region Private Methodes

        /// <summary>
        /// Turns each sent migration-failure entry into one creator, giving one message per key. A
        /// null section yields an empty list, which SubmitterThread treats as nothing to send.
        /// </summary>
        private IList<MigrationFailureDataMessageCreator> GetMigrationFailureDataMessageCreators()
        {
            List<MigrationFailureDataMessageCreator> migrationFailureDataMessages = new List<MigrationFailureDataMessageCreator>();
            if (SentSerializableData.MigrationFailures == null)
            {
                return migrationFailureDataMessages;
            }

            foreach (var migrationFailure in SentSerializableData.MigrationFailures)
            {
                var migrationFailureTuple = new Tuple<string, ComputerTotal>(migrationFailure.Key, migrationFailure.Value);

                migrationFailureDataMessages.Add(new MigrationFailureDataMessageCreator(migrationFailureTuple));
            }

           return migrationFailureDataMessages;
        }

        /// <summary>
        /// Same shape as the failure builder: one creator per operating-system entry, in dictionary
        /// enumeration order.
        /// </summary>
        private IList<OperatingSystemMessageCreator> GetOperatingSystemMessageCreators()
        {
            List<OperatingSystemMessageCreator> operatingSystemMessages = new List<OperatingSystemMessageCreator>();

            foreach (var op in SentSerializableData.OperatingSystems)
            {
                var operatingSystemTotals = new Tuple<string, EndpointsStatusTotalForOS>(op.Key, op.Value);

                operatingSystemMessages.Add(new OperatingSystemMessageCreator(operatingSystemTotals));
            }

            return operatingSystemMessages;
        }

        private IList<BlockedReasonMessageCreator> GetBlockedEndpointsMessageCreators()
        {
            List<BlockedReasonMessageCreator> blockedReasonList = new List<BlockedReasonMessageCreator>();

            foreach (var blockedReason in SentSerializableData.BlockedReasons)
            {
                var blockedReasonTotals = new Tuple<string, ComputerTotal>(blockedReason.Key, blockedReason.Value);

                blockedReasonList.Add(new BlockedReasonMessageCreator(blockedReasonTotals));
            }

            return blockedReasonList;
        }

        /// <summary>
        /// Runs on a worker thread. It skips when there are no creators. Otherwise it renders every
        /// message with the given collection, then submits them all through a new MessageSubmitter
        /// bound to the collection's ServerId and the configured feedback URL.
        /// </summary>
        private void SubmitterThread(IEnumerable<IMessageCreator> messageCreators, FeedbackEvent feedbackEvent, DataCollection dataCollection)
        {
            if (messageCreators == null || !messageCreators.Any())
            {
                Logger.DebugFormat("Sending feedback skipped (nothing to send): {0}", feedbackEvent);
                return;
            }

            Logger.DebugFormat("Sending feedback: {0}", feedbackEvent);

            // ToList forces every CreateMessage call before counting and submission begin.
            var messageHttpGetStrings = messageCreators
                .Select(messageCreator => messageCreator.CreateMessage(dataCollection))
                .ToList();

            // Markers frame the batch only when file logging is on: the begin marker is written
            // before submission, the end marker after.
            if (configurationOptions.LogFeedbackToFile && feedbackEvent == FeedbackEvent.ExecutionBegin)
            {
                fileWriter.WriteMessagesToFile("||||  EXECUTION BEGUN  ||||", WinApiWrapper.WinApiWrapper.MessageType.Request);
            }

            Logger.DebugFormat("Submitting feedback messages, type: {0}", feedbackEvent);

            // Counted before submission, whatever the outcome. Interlocked keeps concurrent worker
            // threads from losing updates.
            Interlocked.Add(ref messageSubmittedCount, messageHttpGetStrings.Count());
            var messageSubmitter = new MessageSubmitter(dataCollection.ServerId, winApiWrapper, configurationOptions.FeedbackUrl);
            messageSubmitter.SubmitMessages(messageHttpGetStrings, configurationOptions.LogFeedbackToFile);

            Logger.DebugFormat("Feedback messages submitted, type: {0}", feedbackEvent);
            if (!configurationOptions.LogFeedbackToFile)
            {
                return;
            }
            if (feedbackEvent == FeedbackEvent.ExecutionEnd)
            {
                fileWriter.WriteMessagesToFile("||||  EXECUTION ENDED  ||||", WinApiWrapper.WinApiWrapper.MessageType.Request);
            }
        }

        #endregion
    }
}
