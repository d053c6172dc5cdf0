/*
 * Holds an endpoint's status icon and two status strings, and orders instances for sorting by
 * icon, then by MigrationStatus, then by MigrationStatusAdditional.
 */
namespace Evtenia.CloudMigration.Gui.ViewModel
{
    using System;

    using Evtenia.CloudMigration.Common;

    public class CombinedStatus : IComparable
    {
        /// <summary>
        /// Each binding string joins the prefix "CombinedStatus." to one of the property names
        /// below.
        /// </summary>
        public static string IconBindingText => "CombinedStatus.Icon";

        public static string MigrationStatusBindingText => "CombinedStatus.MigrationStatus";

        public static string MigrationStatusAdditionalBindingText => "CombinedStatus.MigrationStatusAdditional";

        public Endpoint Endpoint { get; set; }

        public RuleSeverityIcon Icon { get; internal set; }

        public string MigrationStatus { get; internal set; }

        public string MigrationStatusAdditional { get; internal set; }

        public int CompareTo(object o)
        {
            var cs = o as CombinedStatus;

            // A null argument or any other type throws, so a null is never ordered against a
            // status.
            if (cs == null)
            {
                throw new ArgumentException("attempted comparison with type that is not CombinedStatus");
            }

            if (this.Icon != cs.Icon)
            {
                return this.Icon.CompareTo(cs.Icon);
            }
            else
            {
                // Ordinal comparison is case-sensitive and goes by character code, so "B" sorts
                // before "a".
                int result = string.Compare(this.MigrationStatus, cs.MigrationStatus, StringComparison.Ordinal);
                if (result == 0)
                {
                    return string.Compare(this.MigrationStatusAdditional, cs.MigrationStatusAdditional, StringComparison.Ordinal);
                }
                else
                {
                    return result;
                }
            }
        }
    }
}
