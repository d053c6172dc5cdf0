#pragma warning disable SA1200 // Using directives should be placed correctly

using System.Data.Linq.Mapping;
using System.Diagnostics.CodeAnalysis;

#pragma warning restore SA1200 // Using directives should be placed correctly

namespace Evtenia.CloudMigration.Sec
{
    /// <summary>
    /// One row per computer of each migration job: AddMigrationJob adds the rows for the job it
    /// creates and DeleteMigrationJob removes them. EndpointMigrationList formats the rows of the
    /// latest job as the lines of the migration list.
    /// </summary>
    [Table(Name = "CloudMigration210.vEndpointMigrationList")]
    [ExcludeFromCodeCoverage]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    public class vEndpointMigrationList
    {
        private int _ComputerId;

        private int _MigrationJobId;

        /// <summary>
        /// LINQ to SQL builds each row through a public parameterless constructor before it fills
        /// the Storage fields, so this constructor must stay even though it is empty.
        /// </summary>
        public vEndpointMigrationList()
        {
        }

        /// <summary>
        /// Int NOT NULL maps onto a non-nullable int, so a NULL in this column would make reading
        /// the row fail rather than give 0.
        /// </summary>
        [Column(Storage = "_ComputerId", DbType = "Int NOT NULL")]
        public int ComputerId
        {
            get => _ComputerId;
            set
            {
                // The inequality check only skips assigning an equal value; there are no change
                // notifications, so the setter behaves like a plain assignment.
                if (_ComputerId != value)
                {
                    _ComputerId = value;
                }
            }
        }

        [Column(Storage = "_MigrationJobId", DbType = "Int NOT NULL")]
        public int MigrationJobId
        {
            get => _MigrationJobId;
            set
            {
                if (_MigrationJobId != value)
                {
                    _MigrationJobId = value;
                }
            }
        }
    }

    /// <summary>
    /// The latest licence settings of the console, one row per licence. LicenseFamily may be NULL
    /// for a licence without a family; the first family is taken in ID order.
    /// </summary>
    [Table(Name = "CloudMigration210.LatestDataCustomerSetting")]
    [ExcludeFromCodeCoverage]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    public class LatestDataCustomerSetting
    {
        private int _ID;

        private string _LicenseFamily;

        public LatestDataCustomerSetting()
        {
        }

        /// <summary>
        /// No column is marked IsPrimaryKey, so LINQ to SQL cannot identify single rows of this
        /// class for change tracking, and queries against it are read-only.
        /// </summary>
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
        /// Without NOT NULL or CanBeNull = false the column may be NULL, and it may also hold an
        /// empty string. That is why the family lookup filters out both cases before it takes the
        /// lowest ID.
        /// </summary>
        [Column(Storage = "_LicenseFamily", DbType = "NVarChar(128)")]
        public string LicenseFamily
        {
            get => _LicenseFamily;
            set
            {
                if (_LicenseFamily != value)
                {
                    _LicenseFamily = value;
                }
            }
        }
    }

    /// <summary>
    /// The accounts the update manager uses to download updates, in ID order. Only the user name is
    /// mapped; the password stays in the database.
    /// </summary>
    [Table(Name = "CloudMigration210.EvteniaAccount")]
    [ExcludeFromCodeCoverage]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    public class EvteniaAccount
    {
        private int _ID;

        private string _UserName;

        public EvteniaAccount()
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
        /// CanBeNull = false matches NOT NULL and tells LINQ to SQL that the value is never null. A
        /// query that orders by ID and selects this column therefore yields only non-null names.
        /// </summary>
        [Column(Storage = "_UserName", DbType = "NVarChar(256) NOT NULL", CanBeNull = false)]
        public string UserName
        {
            get => _UserName;
            set
            {
                if (_UserName != value)
                {
                    _UserName = value;
                }
            }
        }
    }

    /// <summary>
    /// One row per update share that an update manager serves, with the host of that update
    /// manager. The columns map one to one onto <see cref="Evtenia.CloudMigration.Common.UpdateLocation"/>.
    /// </summary>
    [Table(Name = "CloudMigration210.vUpdateLocation")]
    [ExcludeFromCodeCoverage]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    public class vUpdateLocation
    {
        private string _Path;

        private string _SumHostName;

        private string _SumDomainName;

        private string _SumIpAddress;

        public vUpdateLocation()
        {
        }

        /// <summary>
        /// Path and SumHostName are NOT NULL, but SumDomainName and SumIpAddress are not. The
        /// update-location list passes all four values unchanged to the UpdateLocation constructor,
        /// so that constructor can receive null for the last two.
        /// </summary>
        [Column(Storage = "_Path", DbType = "NVarChar(260) NOT NULL", CanBeNull = false)]
        public string Path
        {
            get => _Path;
            set
            {
                if (_Path != value)
                {
                    _Path = value;
                }
            }
        }

        [Column(Storage = "_SumHostName", DbType = "NVarChar(256) NOT NULL", CanBeNull = false)]
        public string SumHostName
        {
            get => _SumHostName;
            set
            {
                if (_SumHostName != value)
                {
                    _SumHostName = value;
                }
            }
        }

        [Column(Storage = "_SumDomainName", DbType = "NVarChar(256)")]
        public string SumDomainName
        {
            get => _SumDomainName;
            set
            {
                if (_SumDomainName != value)
                {
                    _SumDomainName = value;
                }
            }
        }

        /// <summary>
        /// NVarChar(64) is the longest text this column holds. The property is a plain string, so
        /// nothing in this class parses or checks the address format.
        /// </summary>
        [Column(Storage = "_SumIpAddress", DbType = "NVarChar(64)")]
        public string SumIpAddress
        {
            get => _SumIpAddress;
            set
            {
                if (_SumIpAddress != value)
                {
                    _SumIpAddress = value;
                }
            }
        }
    }

    /// <summary>
    /// Console settings by name. The server's unique identifier is the row named ServerGuid.
    /// </summary>
    [Table(Name = "CloudMigration210.Parameter")]
    [ExcludeFromCodeCoverage]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    public class Parameter
    {
        private string _Name;

        private string _Value;

        public Parameter()
        {
        }

        /// <summary>
        /// Name carries no key or unique constraint in this mapping. A lookup by name that uses
        /// FirstOrDefault without ordering, as the server-identifier query does, takes whichever
        /// matching row the database returns first when names repeat.
        /// </summary>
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

        /// <summary>
        /// Value may be NULL, so a lookup that selects Value returns null both when no row has the
        /// name and when the row exists with a NULL value.
        /// </summary>
        [Column(Storage = "_Value", DbType = "NVarChar(MAX)")]
        public string Value
        {
            get => _Value;
            set
            {
                if (_Value != value)
                {
                    _Value = value;
                }
            }
        }
    }

    /// <summary>
    /// The persisted data store, one row per Type. The same table as the installer's
    /// CloudMigrationDataStore row class; rows are written only through SavePersistedData.
    /// </summary>
    [Table(Name = "CloudMigration210.CloudMigrationDataStore")]
    [ExcludeFromCodeCoverage]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    public class CloudMigrationDataStore
    {
        /// <summary>
        /// With IsDbGenerated and AutoSync.OnInsert, SubmitChanges leaves this column out of the
        /// INSERT and then writes the generated identity back into this field. Before that it still
        /// holds 0.
        /// </summary>
        private int _ID;

        /// <summary>
        /// Type is limited to 64 characters and cannot be NULL. The mapping itself does not make it
        /// unique, so the one-row-per-Type rule has to be kept by the code that writes rows.
        /// </summary>
        private string _Type;

        private string _Version;

        private string _Checksum;

        /// <summary>
        /// DateTime NOT NULL is the SQL Server datetime type, whose range starts in 1753. An
        /// InsertedAt or LastUpdated left at default(DateTime), which is year 1, makes the insert
        /// fail with an out-of-range error.
        /// </summary>
        private System.DateTime _InsertedAt;

        private System.DateTime _LastUpdated;

        /// <summary>
        /// NVarChar(MAX) NOT NULL with CanBeNull = false means Content must be set, at least to an
        /// empty string, before a new row is submitted; a null value cannot be stored in this
        /// column.
        /// </summary>
        private string _Content;

        public CloudMigrationDataStore()
        {
        }

        /// <summary>
        /// Assigned by the database on insert; rows are found by Type, not by ID.
        /// </summary>
        [Column(Storage = "_ID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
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

        [Column(Storage = "_Type", DbType = "NVarChar(64) NOT NULL", CanBeNull = false)]
        public string Type
        {
            get => _Type;
            set
            {
                if (_Type != value)
                {
                    _Type = value;
                }
            }
        }

        [Column(Storage = "_Version", DbType = "NVarChar(64) NOT NULL", CanBeNull = false)]
        public string Version
        {
            get => _Version;
            set
            {
                if (_Version != value)
                {
                    _Version = value;
                }
            }
        }

        [Column(Storage = "_Checksum", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string Checksum
        {
            get => _Checksum;
            set
            {
                if (_Checksum != value)
                {
                    _Checksum = value;
                }
            }
        }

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

        [Column(Storage = "_LastUpdated", DbType = "DateTime NOT NULL")]
        public System.DateTime LastUpdated
        {
            get => _LastUpdated;
            set
            {
                if (_LastUpdated != value)
                {
                    _LastUpdated = value;
                }
            }
        }

        [Column(Storage = "_Content", DbType = "NVarChar(MAX) NOT NULL", CanBeNull = false)]
        public string Content
        {
            get => _Content;
            set
            {
                if (_Content != value)
                {
                    _Content = value;
                }
            }
        }
    }
}
