/*
 * Loads and saves versioned, checksummed content records in a SQL store, keyed by a type string,
 * and runs each database call through a retrying error handler. The constructor reads the
 * connection string and retry settings, builds a database access identity from the executing
 * assembly's product name and version, and passes it to that handler. Each load or save opens its
 * own data context inside the retried delegate. The key is the enum's name, or the caller's
 * databaseKey when the type is Other. Dispose releases the handler and the identity once.
 */
using log4net;
using Evtenia.CloudMigration.Common;
using SelnoRen;
using System;
using System.Linq;
using System.Reflection;

namespace Evtenia.CloudMigration.Sec
{
    public class DataPersistence : IDataPersistence, IDisposable
    {
        private readonly string connectionString;
        private readonly ITransientDatabaseErrorHandler databaseErrorHandler;
        private readonly SecDatabaseAccessIdentity databaseUser;
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Makes repeated Dispose calls return early.
        /// </summary>
        private bool disposed;

        public DataPersistence(DatabaseAccessConfiguration databaseAccessConfiguration)
        {
            Logger.Debug("Entering...");

            if (databaseAccessConfiguration == null)
            {
                throw new ArgumentNullException(nameof(databaseAccessConfiguration));
            }

            connectionString = databaseAccessConfiguration.ConnectionString;

            // May be null if the identity cannot be created; it is still passed to the error
            // handler.
            databaseUser = CreateDatabaseUser();

            databaseErrorHandler = new DatabaseErrorHandler(
                databaseAccessConfiguration.RetryCount,
                databaseAccessConfiguration.RetryIntervalInMilliseconds,
                databaseUser);
        }

        /// <summary>
        /// Creates the database access identity under which the operations run; null when it cannot
        /// be created.
        /// </summary>
        internal static SecDatabaseAccessIdentity CreateDatabaseUser()
        {
            // Stays null if any step below throws, because the exception is only logged.
            SecDatabaseAccessIdentity databaseUser = null;

            try
            {
                string applicationName = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute), false)).Product;
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                string applicationVersion = version.Major + "." + version.Minor + "." + version.Build;
                databaseUser = new SecDatabaseAccessIdentity(applicationName, applicationVersion);

                // A nonzero LastError is only logged; the identity is still returned.
                int lastError = databaseUser.LastError;
                if (lastError != 0)
                {
                    Logger.Error("Error occurred during the database user identity helper instantiation: " + lastError);
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to instantiate database user identity helper: " + exception);
            }

            return databaseUser;
        }

        public PersistedContents LoadPersistedData(PersistedDataType persistedDataType, string databaseKey = null)
        {
            Logger.Debug("Loading persisted data...");

            // Only the Other type needs a caller key; for every other type databaseKey is ignored.
            if (databaseKey == null && persistedDataType == PersistedDataType.Other)
            {
                throw new ArgumentNullException(nameof(databaseKey));
            }

            return databaseErrorHandler.DoOperationAndRetryIfTransientDatabaseError(() =>
            {
                // Created inside the delegate so that each retry attempt uses a new context and
                // connection.
                using (var cloudMigrationDataContext = new SecDataDataContext(connectionString))
                {
                    // FirstOrDefault yields null when no row has the matching type.
                    return (from x in cloudMigrationDataContext.CloudMigrationDataStores where x.Type == (persistedDataType == PersistedDataType.Other ? databaseKey : persistedDataType.ToString()) select new PersistedContents(x.Content, x.Version, x.Checksum)).FirstOrDefault();
                }
            });
        }

        public void SavePersistedData(PersistedDataType persistedDataType, PersistedContents newContents, string databaseKey = null)
        {
            Logger.Debug("Entering...");

            if (databaseKey == null && persistedDataType == PersistedDataType.Other)
            {
                throw new ArgumentNullException(nameof(databaseKey));
            }

            databaseErrorHandler.DoOperationAndRetryIfTransientDatabaseError(
                () =>
                {
                    using (var cloudMigrationDataContext = new SecDataDataContext(connectionString))
                    {
                        // Arguments go in the order checksum, type key, version, content.
                        cloudMigrationDataContext.SavePersistedData(
                            newContents.Checksum,
                            persistedDataType == PersistedDataType.Other ? databaseKey : persistedDataType.ToString(),
                            newContents.Version,
                            newContents.Content);
                    }
                });
        }

        public bool DatabaseAccessible()
        {
            try
            {
                // Probes access by saving a new random GUID as the EndpointId content, with empty
                // version and checksum. Only a SqlException makes the result false; other
                // exceptions propagate to the caller.
                this.SavePersistedData(PersistedDataType.EndpointId, new PersistedContents(Guid.NewGuid().ToString(), string.Empty, string.Empty));
            }
            catch (System.Data.SqlClient.SqlException sqlException)
            {
                Logger.ErrorFormat("Database access failure, SQL Server error number: {0}", sqlException.Number);
                return false;
            }

            return true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                databaseErrorHandler.Dispose();
                // The null check covers the case where CreateDatabaseUser returned null.
                databaseUser?.Dispose();
            }

            disposed = true;
        }
    }
}
