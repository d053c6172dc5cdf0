/*
 * Holds one report record of counts and identifiers, all stored as strings, and gives it value
 * equality. The constructor fills every property with a placeholder: "0" for counts and versions,
 * "notAvailable" for identifiers. Both operators and Equals(object) all lead into the typed
 * Equals, which compares all eighteen properties. GetHashCode folds those same eighteen
 * properties, so equal records always produce equal hashes.
 */
namespace Evtenia.CloudMigration.Reporting.Database
{
    using System;

    /// <summary>
    /// Adding a property means adding it to the constructor defaults, the Equals chain and the
    /// GetHashCode fold. If one of those is missed, records can compare equal while differing in
    /// the new field, or hash inconsistently with Equals.
    /// </summary>
    public class DataCollection : IEquatable<DataCollection>
    {
        /// <summary>
        /// Two records built here and never changed compare equal, since every property starts with
        /// the same placeholder.
        /// </summary>
        public DataCollection()
        {
            DataFeedVersion = "0";
            OldCloudId = "notAvailable";
            NewCloudId = "notAvailable";
            CloudManagedEndpoints = "0";
            ComputersWithCloudErrors = "0";
            ComputersWithCloudCriticalErrors = "0";
            CloudReadySecManagedEndpoints = "0";
            NotCloudReadySecManagedEndpoints = "0";
            UnmanagedEndpoints = "0";
            InvestigationNeededEndpoints = "0";
            MigratingEndpoints = "0";
            PendingEndpoints = "0";
            DormantComputers = "0";
            DeletedMigratedComputers = "0";
            DeletedMigratedWithErrComputers = "0";
            OpmId = "notAvailable";
            ToolVersion = "0";
            ServerId = "notAvailable";
        }

        public string ServerId { get; set; }

        public string DataFeedVersion { get; set; }

        public string OldCloudId { get; set; }

        public string NewCloudId { get; set; }

        public string CloudManagedEndpoints { get; set; }

        public string ComputersWithCloudErrors { get; set; }

        public string ComputersWithCloudCriticalErrors { get; set; }

        public string DormantComputers { get; set; }

        public string CloudReadySecManagedEndpoints { get; set; }

        public string NotCloudReadySecManagedEndpoints { get; set; }

        public string UnmanagedEndpoints { get; set; }

        public string InvestigationNeededEndpoints { get; set; }

        public string MigratingEndpoints { get; set; }

        public string PendingEndpoints { get; set; }

        public string DeletedMigratedComputers { get; set; }

        public string DeletedMigratedWithErrComputers { get; set; }

        public string OpmId { get; set; }

        public string ToolVersion { get; set; }

        public static bool operator == (DataCollection lhs, DataCollection rhs)
        {
            // The null check must come first, because calling lhs.Equals on a null lhs would
            // throw. Two nulls are equal, and null against a non-null record is unequal. A null
            // rhs is handled inside the typed Equals.
            if (lhs is null)
            {
                if (rhs is null)
                {
                    return true;
                }

                return false;
            }

            return lhs.Equals(rhs);
        }

        public static bool operator != (DataCollection lhs, DataCollection rhs)
        {
            // Defined as the negation of ==, so the two operators can never disagree.
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact runtime type match, so an instance of a derived type never equals
            // a base instance through this overload, even with identical values.
            if (obj.GetType() != GetType()) return false;
            return Equals((DataCollection)obj);
        }

        public bool Equals(DataCollection other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // string.Equals on two strings is ordinal, case-sensitive and null-safe, so two nulls
            // match. "0" and "00" differ even though they may mean the same count. The && chain
            // stops at the first property that differs.
            return string.Equals(ServerId, other.ServerId) && string.Equals(DataFeedVersion, other.DataFeedVersion) && string.Equals(OldCloudId, other.OldCloudId) && string.Equals(NewCloudId, other.NewCloudId) && string.Equals(CloudManagedEndpoints, other.CloudManagedEndpoints) && string.Equals(ComputersWithCloudErrors, other.ComputersWithCloudErrors) && string.Equals(ComputersWithCloudCriticalErrors, other.ComputersWithCloudCriticalErrors) && string.Equals(CloudReadySecManagedEndpoints, other.CloudReadySecManagedEndpoints) && string.Equals(NotCloudReadySecManagedEndpoints, other.NotCloudReadySecManagedEndpoints) && string.Equals(UnmanagedEndpoints, other.UnmanagedEndpoints) && string.Equals(InvestigationNeededEndpoints, other.InvestigationNeededEndpoints) && string.Equals(MigratingEndpoints, other.MigratingEndpoints) && string.Equals(PendingEndpoints, other.PendingEndpoints) && string.Equals(DormantComputers, other.DormantComputers) && string.Equals(DeletedMigratedComputers, other.DeletedMigratedComputers) && string.Equals(DeletedMigratedWithErrComputers, other.DeletedMigratedWithErrComputers) && string.Equals(OpmId, other.OpmId) && string.Equals(ToolVersion, other.ToolVersion);
        }

        /// <summary>
        /// The properties are settable, so changing one while the record is a key in a hash set or
        /// dictionary leaves it under its old hash, and lookups will miss it. Do not mutate a
        /// record while it is keyed.
        /// </summary>
        public override int GetHashCode()
        {
            // ReSharper disable NonReadonlyMemberInGetHashCode
            unchecked
            {
                // A null property contributes 0. For example, if ServerId is null, hashCode starts
                // at 0, and the next step gives 0 * 397 ^ h, which is just the DataFeedVersion
                // hash h.
                var hashCode = (ServerId != null ? ServerId.GetHashCode() : 0);
                // Multiplying by 397 before each XOR makes the result depend on field order.
                // Swapping the values of two properties therefore usually changes the hash. The
                // unchecked block lets the multiplication wrap around on overflow instead of
                // throwing in a checked build.
                hashCode = (hashCode * 397) ^ (DataFeedVersion != null ? DataFeedVersion.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (OldCloudId != null ? OldCloudId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (NewCloudId != null ? NewCloudId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CloudManagedEndpoints != null ? CloudManagedEndpoints.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ComputersWithCloudErrors != null ? ComputersWithCloudErrors.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ComputersWithCloudCriticalErrors != null ? ComputersWithCloudCriticalErrors.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CloudReadySecManagedEndpoints != null ? CloudReadySecManagedEndpoints.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (NotCloudReadySecManagedEndpoints != null ? NotCloudReadySecManagedEndpoints.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (UnmanagedEndpoints != null ? UnmanagedEndpoints.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (InvestigationNeededEndpoints != null ? InvestigationNeededEndpoints.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (MigratingEndpoints != null ? MigratingEndpoints.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (PendingEndpoints != null ? PendingEndpoints.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DormantComputers != null ? DormantComputers.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DeletedMigratedComputers != null ? DeletedMigratedComputers.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DeletedMigratedWithErrComputers != null ? DeletedMigratedWithErrComputers.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (OpmId != null ? OpmId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ToolVersion != null ? ToolVersion.GetHashCode() : 0);
                // The same field order as the Equals chain is not required for correctness, only
                // the same set of fields.
                return hashCode;
            }

            // ReSharper restore NonReadonlyMemberInGetHashCode
        }
    }
}
