/*
 * Maps a SQL Server database into LINQ to SQL through a DataContext subclass. Its table properties
 * give query access to mapped row types, and each of its methods stands for one routine in the
 * CloudMigration210 schema. The file also holds the row type for vCustomSubestates. A shared
 * AttributeMappingSource reads the mapping from attributes, so the [Table], [Column], [Function]
 * and [Parameter] attributes decide what SQL runs, not the C# names. The methods come in two
 * shapes. Composable table functions return an unexecuted IQueryable that runs only when
 * enumerated. Procedures and scalar functions run at once through ExecuteMethodCall and unwrap its
 * ReturnValue.
 */
#pragma warning disable SA1200 // Using directives should be placed correctly

using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Sec.Properties;

#pragma warning restore SA1200 // Using directives should be placed correctly

namespace Evtenia.CloudMigration.Sec
{
    /// <summary>
    /// The Database attribute gives LINQ to SQL a database name to fall back on when a connection
    /// does not name one; the connection string or connection passed in decides where queries
    /// actually go.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    [ExcludeFromCodeCoverage]
    [Database(Name = "EETest")]
    public class SecDataDataContext : DataContext
    {
        /// <summary>
        /// One static AttributeMappingSource is shared by every instance built through the first
        /// three constructors, so the attribute-derived model can be reused across contexts rather
        /// than rebuilt for each one.
        /// </summary>
        private static MappingSource mappingSource = new AttributeMappingSource();

        /// <summary>
        /// Takes its connection string from the application settings, so a context made this way
        /// depends on that setting being present at run time.
        /// </summary>
        public SecDataDataContext()
            : base(Settings.Default.EETestConnectionString, mappingSource)
        {
        }

        /// <summary>
        /// Accepts an explicit connection string but keeps the shared attribute mapping, which
        /// suits callers that target another server or database with the same schema.
        /// </summary>
        public SecDataDataContext(string connection)
            : base(connection, mappingSource)
        {
        }

        /// <summary>
        /// Wraps a connection the caller already owns; the context uses it but the caller stays in
        /// charge of its lifetime.
        /// </summary>
        public SecDataDataContext(System.Data.IDbConnection connection)
            : base(connection, mappingSource)
        {
        }

        /// <summary>
        /// This overload and the next let a caller supply a different MappingSource, which replaces
        /// the attribute mapping this class declares and can change every table and function
        /// binding below.
        /// </summary>
        public SecDataDataContext(string connection, MappingSource mappingSource)
            : base(connection, mappingSource)
        {
        }

        public SecDataDataContext(System.Data.IDbConnection connection, MappingSource mappingSource)
            : base(connection, mappingSource)
        {
        }

        /// <summary>
        /// Each table property calls GetTable on every access and returns a Table&lt;T&gt; whose
        /// queries stay deferred until enumerated; the internal ones are reachable only from this
        /// assembly.
        /// </summary>
        internal Table<vEndpointMigrationList> vEndpointMigrationLists => GetTable<vEndpointMigrationList>();

        internal Table<LatestDataCustomerSetting> LatestDataCustomerSetting => GetTable<LatestDataCustomerSetting>();

        internal Table<EvteniaAccount> EvteniaAccounts => GetTable<EvteniaAccount>();

        internal Table<vUpdateLocation> vUpdateLocations => GetTable<vUpdateLocation>();

        internal Table<Parameter> Parameters => GetTable<Parameter>();

        internal Table<CloudMigrationDataStore> CloudMigrationDataStores => GetTable<CloudMigrationDataStore>();

        /// <summary>
        /// The public tables, unlike the internal ones above, can be queried from outside the
        /// assembly.
        /// </summary>
        public Table<vCustomSubestate> vCustomSubestates => GetTable<vCustomSubestate>();

        public Table<MigrationAgentStatus> MigrationAgentStatus => GetTable<MigrationAgentStatus>();

        public Table<SecEndpoint> SecEndpoints => GetTable<SecEndpoint>();

        /// <summary>
        /// Composable table function: the result can be filtered or joined in further LINQ before
        /// any SQL runs, and the whole query goes to the server as one statement when enumerated.
        /// </summary>
        [Function(Name = "CloudMigration210.SubestatesOfUser", IsComposable = true)]
        public IQueryable<CustomSubEstates> SubestatesOfUser([Parameter(Name = "UserOrGroupList", DbType = "NVarChar(MAX)")] string user)
        {
            // GetCurrentMethod hands LINQ to SQL this method's own MethodInfo, so it reads the
            // Function and Parameter attributes from it; the arguments after it must follow the
            // declared parameter order.
            return CreateMethodCallQuery<CustomSubEstates>(this, (MethodInfo)MethodBase.GetCurrentMethod(), user);
        }

        /// <summary>
        /// A non-composable procedure runs immediately; the int it returns is the procedure's
        /// return value, not a row count or a result set.
        /// </summary>
        [Function(Name = "CloudMigration210.AddExclusion")]
        public int AddExclusion([Parameter(Name = "Reason", DbType = "NVarChar(128)")] string reason, [Parameter(Name = "ComputerIdList", DbType = "NVarChar(MAX)")] string computerIdList)
        {
            // ReturnValue is an object, so the unboxing cast to int relies on the procedure
            // returning an integer status.
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), reason, computerIdList).ReturnValue;
        }

        [Function(Name = "CloudMigration210.RemoveExclusions")]
        public int RemoveExclusions([Parameter(Name = "ComputerIdList", DbType = "NVarChar(MAX)")] string computerIdList)
        {
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), computerIdList).ReturnValue;
        }

        [Function(Name = "CloudMigration210.UpdateMigrationStates")]
        public int UpdateMigrationStates()
        {
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod()).ReturnValue;
        }

        /// <summary>
        /// Although marked composable, this scalar function is run on its own through
        /// ExecuteMethodCall, and the nullable int carries a SQL NULL result through as null.
        /// </summary>
        [Function(Name = "CloudMigration210.NumberOfUnmanagedEndpoints", IsComposable = true)]
        public int? NumberOfUnmanagedEndpoints()
        {
            return (int?)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod()).ReturnValue;
        }

        [Function(Name = "CloudMigration210.AddMigrationJob")]
        public int AddMigrationJob([Parameter(Name = "Tag", DbType = "NVarChar(128)")] string tag, [Parameter(Name = "ComputerIdList", DbType = "NVarChar(MAX)")] string computerIdList)
        {
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), tag, computerIdList).ReturnValue;
        }

        /// <summary>
        /// The timeout arguments are nullable ints, and a null reaches the routine as SQL NULL.
        /// </summary>
        [Function(Name = "CloudMigration210.RefreshInCloudStates")]
        public int RefreshInCloudStates([Parameter(Name = "CriticalTimeoutInMinutes", DbType = "Int")] int? criticalTimeoutInMinutes)
        {
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), criticalTimeoutInMinutes).ReturnValue;
        }

        [Function(Name = "CloudMigration210.RefreshPendingTimeoutStates")]
        public int RefreshPendingTimeoutStates([Parameter(Name = "PendingTimeoutInMinutes", DbType = "Int")] int? pendingTimeoutInMinutes, [Parameter(Name = "PendingTimeoutOfflineInMinutes", DbType = "Int")] int? pendingTimeoutOfflineInMinutes)
        {
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), pendingTimeoutInMinutes, pendingTimeoutOfflineInMinutes).ReturnValue;
        }

        [Function(Name = "CloudMigration210.RefreshMigratingTimeoutStates")]
        public int RefreshMigratingTimeoutStates([Parameter(Name = "MigratingTimeoutInMinutes", DbType = "Int")] int? migratingTimeoutInMinutes)
        {
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), migratingTimeoutInMinutes).ReturnValue;
        }

        [Function(Name = "CloudMigration210.ResetPendingStates")]
        public int ResetPendingStates()
        {
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod()).ReturnValue;
        }

        /// <summary>
        /// Rows come back as ComputerIdListResult, and nothing is fetched until the returned query
        /// is enumerated.
        /// </summary>
        [Function(Name = "CloudMigration210.ComputerIdList", IsComposable = true)]
        public IQueryable<ComputerIdListResult> ComputerIdList([Parameter(Name = "SubestateID", DbType = "Int")] int? subestateID)
        {
            return CreateMethodCallQuery<ComputerIdListResult>(this, (MethodInfo)MethodBase.GetCurrentMethod(), subestateID);
        }

        [Function(Name = "CloudMigration210.NumberOfUnmanagedEndpointsSe", IsComposable = true)]
        public int? NumberOfUnmanagedEndpointsSe([Parameter(Name = "SubestateID", DbType = "Int")] int? subestateID)
        {
            return (int?)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), subestateID).ReturnValue;
        }

        [Function(Name = "CloudMigration210.NumberOfMigratedAndDeletedComputers", IsComposable = true)]
        public int? NumberOfMigratedAndDeletedComputers()
        {
            return (int?)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod()).ReturnValue;
        }

        [Function(Name = "CloudMigration210.NumberOfMigratedAndDeletedComputersSE", IsComposable = true)]
        public int? NumberOfMigratedAndDeletedComputersSE([Parameter(Name = "SubestateID", DbType = "Int")] int? subestateID)
        {
            return (int?)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), subestateID).ReturnValue;
        }

        [Function(Name = "CloudMigration210.RefreshEndpointReportedStates")]
        public int RefreshEndpointReportedStates()
        {
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod()).ReturnValue;
        }

        [Function(Name = "CloudMigration210.RefreshMigrationAgentReportedStates")]
        public int RefreshMigrationAgentReportedStates()
        {
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod()).ReturnValue;
        }

        [Function(Name = "CloudMigration210.NumberOfDeletedComputersWithCentralErrors", IsComposable = true)]
        public int? NumberOfDeletedComputersWithCentralErrors()
        {
            return (int?)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod()).ReturnValue;
        }

        [Function(Name = "CloudMigration210.NumberOfDeletedComputersWithCentralErrorsSE", IsComposable = true)]
        public int? NumberOfDeletedComputersWithCentralErrorsSE([Parameter(Name = "SubestateID", DbType = "Int")] int? subestateID)
        {
            return (int?)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), subestateID).ReturnValue;
        }

        /// <summary>
        /// Takes no arguments yet still returns a composable query, so callers can, for example,
        /// order or take from it server-side.
        /// </summary>
        [Function(Name = "CloudMigration210.LatestMigrationJobId", IsComposable = true)]
        public IQueryable<LatestMigrationJobIdResult> LatestMigrationJobId()
        {
            return CreateMethodCallQuery<LatestMigrationJobIdResult>(this, (MethodInfo)MethodBase.GetCurrentMethod());
        }

        [Function(Name = "CloudMigration210.DeleteMigrationJob")]
        public int DeleteMigrationJob([Parameter(Name = "MigrationJobID", DbType = "Int")] int? migrationJobID)
        {
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), migrationJobID).ReturnValue;
        }

        [Function(Name = "CloudMigration210.DeletedMigratedComputersByOs", IsComposable = true)]
        public IQueryable<DeletedMigratedComputersByOsResult> DeletedMigratedComputersByOs()
        {
            return CreateMethodCallQuery<DeletedMigratedComputersByOsResult>(this, (MethodInfo)MethodBase.GetCurrentMethod());
        }

        [Function(Name = "CloudMigration210.DeletedComputersWithCentralErrorsByOs", IsComposable = true)]
        public IQueryable<DeletedComputersWithCentralErrorsByOsResult> DeletedComputersWithCentralErrorsByOs()
        {
            return CreateMethodCallQuery<DeletedComputersWithCentralErrorsByOsResult>(this, (MethodInfo)MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// All three arguments map to Int parameters and are passed in the order ComputerID,
        /// Status, JobID.
        /// </summary>
        [Function(Name = "CloudMigration210.UpdateMigrationAgentStatus")]
        public int UpdateMigrationAgentStatus([Parameter(Name = "ComputerID", DbType = "Int")] int? computerID, [Parameter(Name = "Status", DbType = "Int")] int? status, [Parameter(Name = "JobID", DbType = "Int")] int? jobID)
        {
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), computerID, status, jobID).ReturnValue;
        }

        [Function(Name = "CloudMigration210.EndpointMigrationList", IsComposable = true)]
        public IQueryable<EndpointMigrationListResult> EndpointMigrationList([Parameter(Name = "AddGroups", DbType = "Bit")] bool? addGroups)
        {
            return CreateMethodCallQuery<EndpointMigrationListResult>(this, (MethodInfo)MethodBase.GetCurrentMethod(), addGroups);
        }

        /// <summary>
        /// The parameter attribute gives no Name, so LINQ to SQL uses the C# parameter name
        /// usersAndGroups as the SQL parameter name; renaming the C# parameter changes the call.
        /// </summary>
        [Function(Name = "CloudMigration210.IsUserAllowedToMigrate")]
        public ISingleResult<IsUserAllowedToMigrateResult> IsUserAllowedToMigrate([Parameter(DbType = "NVarChar(MAX)")] string usersAndGroups)
        {
            // Unlike the other procedures, ReturnValue here holds the result set, cast to
            // ISingleResult; it can be enumerated only once, so callers that need the row again
            // must copy it.
            return (ISingleResult<IsUserAllowedToMigrateResult>)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), usersAndGroups).ReturnValue;
        }

        [Function(Name = "CloudMigration210.SetState")]
        public int SetState([Parameter(Name = "Status", DbType = "Int")] int? status, [Parameter(Name = "RuleID", DbType = "Int")] int? ruleID, [Parameter(Name = "ComputerIdList", DbType = "NVarChar(MAX)")] string computerIdList)
        {
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), status, ruleID, computerIdList).ReturnValue;
        }

        [Function(Name = "CloudMigration210.SetStateCloudError")]
        public int SetStateCloudError([Parameter(Name = "ComputerIdList", DbType = "NVarChar(MAX)")] string computerIdList)
        {
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), computerIdList).ReturnValue;
        }

        [Function(Name = "CloudMigration210.SetStateInCloud")]
        public int SetStateInCloud([Parameter(Name = "RuleID", DbType = "Int")] int? ruleID, [Parameter(Name = "ComputerIdList", DbType = "NVarChar(MAX)")] string computerIdList)
        {
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), ruleID, computerIdList).ReturnValue;
        }

        [Function(Name = "CloudMigration210.SetStateMigrating")]
        public int SetStateMigrating([Parameter(Name = "RuleID", DbType = "Int")] int? ruleID, [Parameter(Name = "ComputerIdList", DbType = "NVarChar(MAX)")] string computerIdList)
        {
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), ruleID, computerIdList).ReturnValue;
        }

        /// <summary>
        /// Four string arguments map to sized NVarChar parameters in the order Checksum, Type,
        /// Version, Content; only Content is NVarChar(MAX).
        /// </summary>
        [Function(Name = "CloudMigration210.SavePersistedData")]
        public int SavePersistedData([Parameter(Name = "Checksum", DbType = "NVarChar(128)")] string checksum, [Parameter(Name = "Type", DbType = "NVarChar(64)")] string type, [Parameter(Name = "Version", DbType = "NVarChar(64)")] string version, [Parameter(Name = "Content", DbType = "NVarChar(MAX)")] string content)
        {
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), checksum, type, version, content).ReturnValue;
        }

        [Function(Name = "CloudMigration210.ResetRolledBackComputers")]
        public int ResetRolledBackComputers([Parameter(Name = "UnknownStateTimeoutInMinutes", DbType = "Int")] int? unknownStateTimeoutInMinutes)
        {
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), unknownStateTimeoutInMinutes).ReturnValue;
        }
    }

    /// <summary>
    /// Entity mapped to CloudMigration210.vCustomSubestates and exposed through the context's
    /// vCustomSubestates table.
    /// </summary>
    [Table(Name = "CloudMigration210.vCustomSubestates")]
    [ExcludeFromCodeCoverage]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    public class vCustomSubestate
    {
        /// <summary>
        /// Backing field that LINQ to SQL fills directly through the column's Storage setting,
        /// bypassing the ID setter when rows are loaded.
        /// </summary>
        private int _ID;

        private string _Name;

        /// <summary>
        /// Initializes a new instance of the <see cref="vCustomSubestate"/> class.
        /// </summary>
        public vCustomSubestate()
        {
        }

        /// <summary>
        /// IsDbGenerated means the server supplies ID, and AutoSync.Always reads it back into the
        /// field after each insert or update that LINQ to SQL submits.
        /// </summary>
        [Column(Storage = "_ID", AutoSync = AutoSync.Always, DbType = "Int NOT NULL IDENTITY", IsDbGenerated = true)]
        public int ID
        {
            get => _ID;
            set
            {
                // Assigns only when the value differs, so setting the same value again leaves the
                // field untouched.
                if (_ID != value)
                {
                    _ID = value;
                }
            }
        }

        /// <summary>
        /// CanBeNull false matches the NOT NULL column, so LINQ to SQL treats Name as required when
        /// it validates or generates SQL.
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
    }

}

