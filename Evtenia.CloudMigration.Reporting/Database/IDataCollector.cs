using System.Collections.Generic;
using Evtenia.CloudMigration.Reporting.Message;

namespace Evtenia.CloudMigration.Reporting.Database
{
    /// <summary>
    /// Each Get* method fills a current snapshot, which callers keep for the next report, and a
    /// send delta; the return value is true whenever a send dictionary was produced.
    /// </summary>
    public interface IDataCollector
    {

        /// <summary>
        ///     Get all the DataCollection data for the report.
        /// </summary>
        /// <returns></returns>
        DataCollection CollectData();

        /// <summary>
        ///     Get endpoint migration statuses about various operating systems.
        /// </summary>
        bool GetOsCodes(
            IDictionary<string, EndpointsStatusTotalForOS> previousOsCodes,
            bool isFirstTime,
            out IDictionary<string, EndpointsStatusTotalForOS> currentOsCodes,
            out IDictionary<string, EndpointsStatusTotalForOS> sendOsCodes);

        /// <summary>
        ///     Get statuses about endpoint migration failures.
        /// </summary>
        bool GetMigrationFailures(
            IDictionary<string, ComputerTotal> previousFailures,
            bool isFirstTime,
            out IDictionary<string, ComputerTotal> currentFailures,
            out IDictionary<string, ComputerTotal> sendFailures);

        /// <summary>
        /// Counts blocking rule set ids of not-yet-ready computers, split into single and multiple
        /// blocking counts, using the same delta rules as the failures.
        /// </summary>
        bool GetBlockedReasonCodes(
            IDictionary<string, ComputerTotal> previousBlockingReasons,
            bool isFirstTime,
            out IDictionary<string, ComputerTotal> currentBlockingReasons,
            out IDictionary<string, ComputerTotal> sendBlockingReasons);
    }
}
