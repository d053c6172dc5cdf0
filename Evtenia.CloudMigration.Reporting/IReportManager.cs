using System.Collections.Generic;
using System.Threading;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Reporting.Database;

namespace Evtenia.CloudMigration.Reporting
{
    public interface IReportManager
    {
        CancellationToken Token { get; set; }
        /// <summary>
        /// Together with the previous snapshot, decides whether a full report or only changes since
        /// the last report is sent.
        /// </summary>
        bool FirstReportSent { get; set; }

        /// <summary>
        ///     Current and previous data collection for report
        /// </summary>
        DataCollection PreviousDataCollection { get; }

        DataCollection CurrentDataCollection { get; }

        /// <summary>
        ///     Creates report message for specific event and sends it to the
        ///     cloud for support and reporting purposes.
        /// </summary>
        /// <param name="currentEvent">event that is sent</param>
        /// <param name="endpoints">operation involved endpoints</param>
        /// 
        void Send(FeedbackEvent currentEvent, IList<Endpoint> endpoints, string oldCloudId = "", string newCloudId = "",
            IDataCollector dataCollector = null);

        /// <summary>
        ///     Persist data for report.
        /// </summary>
        void PersistReportData();

        /// <summary>
        ///     Load persist data for report.
        /// </summary>
        void LoadPersistedReportData();


        /// <summary>
        ///     Create and send a complete report above and beyond the snapshot taken at the end of processing.
        /// </summary>
        /// <param name="endpoints"></param>
        void SendFullEndpointsReport(IList<Endpoint> endpoints);
    }
}
