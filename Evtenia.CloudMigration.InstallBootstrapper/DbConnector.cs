/*
 * Reads the Version of the CloudMigrationDataStore row whose Type is "DbVersion", using a
 * connection string that the static helpers build from registry values. Each query goes through a
 * retry loop that repeats transient SQL failures after a fixed pause. When the constructor managed
 * to create the identity helper, each attempt runs under its impersonated identity. That helper is
 * the only disposable state, so Dispose belongs after the last query; the static helpers need no
 * instance.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;

using SelnoRen;

namespace Evtenia.CloudMigration.InstallBootstrapper
{

    public class DbConnector : IDisposable
    {
        /// <summary>
        /// Only checked for being blank here; it is handed unchanged to each data context.
        /// </summary>
        private readonly string connectionString;

        /// <summary>
        /// Stays null when the helper cannot be created; every use goes through a null-conditional,
        /// so queries then run without impersonation.
        /// </summary>
        private readonly SecDatabaseAccessIdentity databaseUser;
        /// <summary>
        /// Counts retries, not attempts: with 5, the loop makes up to 6 attempts and sleeps at most
        /// 5 times of 500 ms, 2.5 seconds in all.
        /// </summary>
        private readonly int maxConnectionRetries;
        private readonly int connectionRetryDelayMilliseconds;

        private bool disposed;
		
        public DbConnector(string connectionStr)
        {
            this.maxConnectionRetries = 5;
            this.connectionRetryDelayMilliseconds = 500;

            if (string.IsNullOrWhiteSpace(connectionStr))
            {
                throw new ArgumentException("invalid connection string");
            }

            this.connectionString = connectionStr;

            // Any failure here is logged and swallowed, so construction still succeeds, with
            // databaseUser left null.
            try
            {
                string name = Utilities.GetAssemblyAttribute<System.Reflection.AssemblyProductAttribute>().Product;
                string version = Utilities.GetAssemblyAttribute<System.Reflection.AssemblyFileVersionAttribute>().Version;
                this.databaseUser = new SecDatabaseAccessIdentity(name, version);

                int error = this.databaseUser.LastError;
                if (error != 0)
                {
                    // The identity helper can return informational codes, so we log them but carry on
                    Logger.Log("Error occurred during the database user identity helper instantiation: " + error);
                }
            }
            catch (Exception ex)
            {
                // If creating the helper object fails, we just log the error and carry on.
                Logger.Log("Failed to instantiate database user identity helper: " + ex);
            }

            this.disposed = false;
        }

        public string LoadMtcDbVersion()
        {
            try
            {
                // Returns null both when no row has Type "DbVersion" and when a database error
                // outlasts the retries; other exception types reach the caller. The retry helper
                // returns object, so ?.ToString() turns the result back into a string and keeps
                // null as null.
                return this.DoOperationAndRetryIfTransientDatabaseError(
                    () =>
                    {
                        // A new context is created and disposed within each attempt, so a retry
                        // never reuses one that failed.
                        using (DatabaseDataContext ctx = new DatabaseDataContext(this.connectionString))
                        {
                            return
                                ctx
                                    .CloudMigrationDataStores
                                    .Where(x => x.Type == "DbVersion")
                                    .Select(x => x.Version)
                                    .FirstOrDefault();
                        }
                    })
                  ?.ToString();
            }
            catch (DbException)
            {
                return null;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only a SqlException can qualify. The connection-error numbers are tested first and
        /// logged, so those end the retry loop at once.
        /// </summary>
        internal static bool RetryableDatabaseException(DbException exception)
        {
            if (!(exception is SqlException sqlException))
            {
                return false;
            }

            if (DbConnector.IsConnectionError(sqlException.Number))
            {
                Logger.Log("SQL connection error " + exception.Message + ".");
                return false;
            }

            switch (sqlException.Number)
            {
                // Connection Timeout
                case -2:
                case 1203:
                case 1204:
                case 1205:
                // Forcibly closed by foreign host
                case 10054:
                case 232:
                case 233:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Opens HKLM through the 32-bit registry view, so the process reads the same values
        /// whether it runs as 32-bit or 64-bit.
        /// </summary>
        internal static string GetConnectionString()
        {
            using (var baseRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var managementToolsRegistryKey = baseRegistryKey.OpenSubKey(@"SOFTWARE\Evtenia\EE\Management Tools"))
            {
                // If SEC server is configured for TLS, 
                // DatabaseConnectionMSForTLS dictates DB connection string, else DatabaseConnectionMS holds the DB connection string
                var rawConnectionString =
                    managementToolsRegistryKey?.GetValue("DatabaseConnectionMtc") as string
                    ?? managementToolsRegistryKey?.GetValue("DatabaseConnectionMSForTLS") as string
                    ?? managementToolsRegistryKey?.GetValue("DatabaseConnectionMS") as string;

                // DatabaseConnectionMtc wins over both other values when present. A missing key
                // leaves managementToolsRegistryKey null, and a value that is not a string fails
                // the as-cast; both end up here.
                if (rawConnectionString == null)
                {
                    throw new InvalidOperationException("Connection string not found: this machine does not appear to be a SEC server.");
                }

                // The raw connection string obtained from registry holds a few extra undesired parts
                // Convert it to ADO.NET compliant string to address those issues
                string validConnectionString = ConvertConnectionStringToAdoDotNetConnectionString(rawConnectionString);

                // Expected to occur when the registry is improperly configured by an administrator
                if (string.IsNullOrWhiteSpace(validConnectionString))
                {
                    // Reached when every part was blank or filtered out; for example, a value
                    // holding only "Provider=x;" converts to an empty string.
                    throw new ArgumentException("The connection string is null or empty.");
                }

                return validConnectionString;
            }
        }

        /// <summary>
        /// Keeps each non-empty ';'-separated part, trimmed and re-ended with ';', unless it
        /// contains "Provider=" or "Command Timeout=" anywhere (case-sensitive). Example:
        /// "Provider=x; Data Source=db;;Initial Catalog=c" becomes "Data Source=db;Initial
        /// Catalog=c;". A null argument is not guarded and fails on Split.
        /// </summary>
        internal static string ConvertConnectionStringToAdoDotNetConnectionString(string connectionString)
        {
            var splitStrings = connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            var connectionBuilder = new StringBuilder();

            foreach (var item in splitStrings)
            {
                var parameterString = item.Trim();

                // find those strings which are not needed to generate a connection and ignore them
                if (parameterString.Contains("Provider=") || parameterString.Contains("Command Timeout="))
                {
                    continue;
                }

                connectionBuilder.Append(parameterString + ";");
            }

            return connectionBuilder.ToString();
        }

        private static bool IsConnectionError(int sqlErrorCode)
        {
            if (sqlErrorCode == -1 || sqlErrorCode == 2 ||
                sqlErrorCode == 53)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Re-runs the operation only for a DbException that RetryableDatabaseException accepts,
        /// and only while i is below maxConnectionRetries. The last failure is rethrown with
        /// throw;, which keeps its stack, and any other exception type passes through at once.
        /// </summary>
        private object DoOperationAndRetryIfTransientDatabaseError<TResult>(Func<TResult> operation)
        {
            if (operation == null)
            {
                throw new ArgumentNullException("operation");
            }

            for (int i = 0; i <= this.maxConnectionRetries; i++)
            {
                try
                {
                    if (this.databaseUser?.SecDatabaseUserIdentity != null)
                    {
                        // The using block disposes the impersonation object before any sleep or
                        // retry.
                        using (this.databaseUser.SecDatabaseUserIdentity.Impersonate())
                        {
                            return operation.Invoke();
                        }
                    }

                    return operation.Invoke();
                }
                catch (DbException ex)
                {
                    Logger.Log("Database exception: " + ex.Message);

                    if (!RetryableDatabaseException(ex)
                        || i >= this.maxConnectionRetries)
                    {
                        throw;
                    }
                    else
                    {
                        Thread.Sleep(this.connectionRetryDelayMilliseconds);

                        continue;
                    }
                }
            }

            return default(TResult);
        }

        /// <summary>
        /// After the first call, the disposed flag makes repeat calls do nothing; the identity
        /// helper is disposed only when disposing is true.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                this.databaseUser?.Dispose();
            }

            this.disposed = true;
        }
    }
}
