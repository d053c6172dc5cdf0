/*
 * Holds a single-occurrence and a multiple-occurrence counter for one reporting key. It exposes
 * both as the decimal strings that message creators place into paths, and gives value equality
 * over the two counts.
 */
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Reporting.Database;
using Endpoint = Evtenia.CloudMigration.Common.Endpoint;

namespace Evtenia.CloudMigration.Reporting.Message
{
    public class ComputerTotal
    {
        public int SingleOccurrenceCount { get; set; }
        public int MultipleOccurrenceCount { get; set; }

        public string SingleOccurrence
        {
            get { return SingleOccurrenceCount.ToString(); }
        }

        public string MultipleOccurrence
        {
            get { return MultipleOccurrenceCount.ToString(); }
        }

        public override string ToString()
        {
            return $"SingleOccurrence={SingleOccurrence} MultipleOccurrence={MultipleOccurrence}";
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var other = obj as ComputerTotal;
            if (other == null)
            {
                return false;
            }

            return SingleOccurrenceCount == other.SingleOccurrenceCount &&
                   MultipleOccurrenceCount == other.MultipleOccurrenceCount;
        }

        /// <summary>
        /// Combines both counts by multiplying by 397 and then XOR-ing, and unchecked lets the
        /// product wrap instead of throwing. For counts 2 and 3: 2*397 = 794, and 794 ^ 3 = 793.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = SingleOccurrenceCount.GetHashCode();
                hash = (hash * 397) ^ MultipleOccurrenceCount.GetHashCode();
                return hash;
            }
        }
    }
}
