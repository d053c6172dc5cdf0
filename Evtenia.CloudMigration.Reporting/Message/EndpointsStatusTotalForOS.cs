/*
 * Holds the total, migrated and ready endpoint counts for one operating-system key. It exposes
 * each count as a decimal string for OperatingSystemMessageCreator and gives value equality over
 * all three.
 */
using log4net;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Reporting.Database;
using Endpoint = Evtenia.CloudMigration.Common.Endpoint;

namespace Evtenia.CloudMigration.Reporting.Message
{
    public class EndpointsStatusTotalForOS
    {
        public int TotalCount { get; set; }
        public int MigratedCount { get; set; }
        public int ReadyCount { get; set; }

        public string Total
        {
            get { return TotalCount.ToString(); }
        }

        public string Migrated
        {
            get { return MigratedCount.ToString(); }
        }

        public string Ready
        {
            get { return ReadyCount.ToString(); }
        }


        public override string ToString()
        {
            return $"TotalCount={Total} MigratedCount={Migrated} readyCount={Ready}";
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var other = obj as EndpointsStatusTotalForOS;
            if (other == null)
            {
                return false;
            }

            return TotalCount == other.TotalCount && MigratedCount == other.MigratedCount && ReadyCount == other.ReadyCount;
        }

        /// <summary>
        /// Folds the three counts in order by multiplying by 397 and XOR-ing; unchecked lets
        /// overflow wrap. For 10, 4, 3: 10*397 = 3970, 3970 ^ 4 = 3974, 3974*397 = 1577678, and
        /// 1577678 ^ 3 = 1577677.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = TotalCount.GetHashCode();
                hash = (hash * 397) ^ MigratedCount.GetHashCode();
                hash = (hash * 397) ^ ReadyCount.GetHashCode();

                return hash;
            }
        }
    }
}
