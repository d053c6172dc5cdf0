/*
 * LINQ to SQL data context that maps the CloudMigrationDataStore entity to a database. The
 * parameterless constructor reads its connection string from the application settings. The other
 * constructors take either a connection string or an IDbConnection, and optionally a
 * caller-supplied mapping source.
 */
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using Evtenia.CloudMigration.InstallBootstrapper.Properties;

namespace Evtenia.CloudMigration.InstallBootstrapper
{
    #region Linq data

    [global::System.Data.Linq.Mapping.DatabaseAttribute(Name = "SOPHOSTEST")]
    public class DatabaseDataContext : System.Data.Linq.DataContext
    {
        /// <summary>
        /// A single static attribute-based mapping source is shared by every instance built without
        /// an explicit mapping source, so all such contexts use the same entity mapping.
        /// </summary>
        private static global::System.Data.Linq.Mapping.MappingSource mappingSource = new global::System.Data.Linq.Mapping.AttributeMappingSource();

        public DatabaseDataContext()
            : base(global::Evtenia.CloudMigration.InstallBootstrapper.Properties.Settings.Default.SOPHOSTESTConnectionString, mappingSource)
        {
        }

        public DatabaseDataContext(string connection)
            : base(connection, mappingSource)
        {
        }

        public DatabaseDataContext(System.Data.IDbConnection connection)
            : base(connection, mappingSource)
        {
        }

        public DatabaseDataContext(string connection, global::System.Data.Linq.Mapping.MappingSource mappingSource)
            : base(connection, mappingSource)
        {
        }

        public DatabaseDataContext(System.Data.IDbConnection connection, global::System.Data.Linq.Mapping.MappingSource mappingSource)
            : base(connection, mappingSource)
        {
        }

        public global::System.Data.Linq.Table<CloudMigrationDataStore> CloudMigrationDataStores
        {
            get
            {
                // Each access returns the context's table for the entity. Queries written against
                // it run on the context's connection only when they are enumerated.
                return this.GetTable<CloudMigrationDataStore>();
            }
        }
    }

    #endregion Linq data
}
