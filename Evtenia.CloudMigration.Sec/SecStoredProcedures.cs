/*
 * Declares the row shapes that the context's table-function and procedure methods fill from their
 * results. None carries a Table attribute, so these types are never queried as tables. LINQ to SQL
 * only builds them from result sets, creating each with its parameterless constructor and writing
 * each Column value into the private field named by Storage. Columns declared NOT NULL map to
 * non-nullable members, while nullable columns such as Count map to int?.
 */
#pragma warning disable SA1200 // Using directives should be placed correctly

using System.Data.Linq.Mapping;
using System.Diagnostics.CodeAnalysis;

#pragma warning restore SA1200 // Using directives should be placed correctly

namespace Evtenia.CloudMigration.Sec
{
    /// <summary>
    /// Row type of the ComputerIdList table function; the function returns one row per ComputerId.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    public class ComputerIdListResult
    {
        private int _ComputerId;

        public ComputerIdListResult()
        {
        }

        /// <summary>
        /// A result column is matched to this member by name, because the Column attribute sets no
        /// Name; renaming the property breaks the match.
        /// </summary>
        [Column(Storage = "_ComputerId", DbType = "Int NOT NULL")]
        public int ComputerId
        {
            get => _ComputerId;
            set
            {
                if (_ComputerId != value)
                {
                    _ComputerId = value;
                }
            }
        }
    }

    /// <summary>
    /// Row type of LatestMigrationJobId, holding a job ID together with its InsertedAt timestamp.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    public class LatestMigrationJobIdResult
    {
        private int _ID;

        private System.DateTime _InsertedAt;

        public LatestMigrationJobIdResult()
        {
        }

        [Column(Storage = "_ID", DbType = "Int NOT NULL")]
        public int ID
        {
            get => _ID;
            set
            {
                if (_ID != value)
                {
                    _ID = value;
                }
            }
        }

        /// <summary>
        /// The column is DateTime NOT NULL, so InsertedAt is a plain DateTime and a NULL from the
        /// server would fail materialization rather than arrive as null.
        /// </summary>
        [Column(Storage = "_InsertedAt", DbType = "DateTime NOT NULL")]
        public System.DateTime InsertedAt
        {
            get => _InsertedAt;
            set
            {
                if (_InsertedAt != value)
                {
                    _InsertedAt = value;
                }
            }
        }
    }

    /// <summary>
    /// Row type of DeletedMigratedComputersByOs: one count per OsCode.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    public class DeletedMigratedComputersByOsResult
    {
        private int _OsCode;

        private int? _Count;

        public DeletedMigratedComputersByOsResult()
        {
        }

        [Column(Storage = "_OsCode", DbType = "Int NOT NULL")]
        public int OsCode
        {
            get => _OsCode;
            set
            {
                if (_OsCode != value)
                {
                    _OsCode = value;
                }
            }
        }

        /// <summary>
        /// Count is nullable because the column allows NULL, so a group with no value reads as null
        /// rather than zero.
        /// </summary>
        [Column(Storage = "_Count", DbType = "Int")]
        public int? Count
        {
            get => _Count;
            set
            {
                if (_Count != value)
                {
                    _Count = value;
                }
            }
        }
    }

    /// <summary>
    /// Same shape as DeletedMigratedComputersByOsResult, but filled by
    /// DeletedComputersWithCentralErrorsByOs; the two are kept as separate types.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    [ExcludeFromCodeCoverage]
    public class DeletedComputersWithCentralErrorsByOsResult
    {
        private int _OsCode;

        private int? _Count;

        public DeletedComputersWithCentralErrorsByOsResult()
        {
        }

        [Column(Storage = "_OsCode", DbType = "Int NOT NULL")]
        public int OsCode
        {
            get => _OsCode;
            set
            {
                if (_OsCode != value)
                {
                    _OsCode = value;
                }
            }
        }

        [Column(Storage = "_Count", DbType = "Int")]
        public int? Count
        {
            get => _Count;
            set
            {
                if (_Count != value)
                {
                    _Count = value;
                }
            }
        }
    }

    /// <summary>
    /// Row type of EndpointMigrationList, where each row carries a single text value.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    public class EndpointMigrationListResult
    {
        private string _Entry;

        public EndpointMigrationListResult()
        {
        }

        /// <summary>
        /// Entry is NVarChar(MAX) with no NOT NULL, so null entries pass through unchanged.
        /// </summary>
        [Column(Storage = "_Entry", DbType = "NVarChar(MAX)")]
        public string Entry
        {
            get => _Entry;
            set
            {
                if (_Entry != value)
                {
                    _Entry = value;
                }
            }
        }
    }

    /// <summary>
    /// Row of SubestatesOfUser: the custom subestates the given users and groups may see, shaped
    /// like vCustomSubestates.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    public class CustomSubEstates
    {
        /// <summary>
        /// The fields mirror vCustomSubestate, but ID here has no IsDbGenerated or AutoSync because
        /// these rows are only read from a function result, never inserted.
        /// </summary>
        private int _ID;

        private string _Name;

        public CustomSubEstates()
        {
        }

        [Column(Storage = "_ID", DbType = "Int NOT NULL")]
        public int ID
        {
            get => _ID;
            set
            {
                if (_ID != value)
                {
                    _ID = value;
                }
            }
        }

        [Column(Storage = "_Name", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string Name
        {
            get => _Name;
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                }
            }
        }
    }

    /// <summary>
    /// The one row of IsUserAllowedToMigrate. IsAllowed is true when one of the given users or
    /// groups may migrate and none of them is denied.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    public class IsUserAllowedToMigrateResult
    {
        /// <summary>
        /// Filled from the procedure's single Bit NOT NULL column and stays false if that column is
        /// absent.
        /// </summary>
        private bool _IsAllowed;

        public IsUserAllowedToMigrateResult()
        {
        }

        /// <summary>
        /// Bit NOT NULL maps to a plain bool, so a NULL from the procedure would fail
        /// materialization rather than read as false.
        /// </summary>
        [Column(Storage = "_IsAllowed", DbType = "Bit NOT NULL")]
        public bool IsAllowed
        {
            get => _IsAllowed;
            set
            {
                if (_IsAllowed != value)
                {
                    _IsAllowed = value;
                }
            }
        }
    }
}
