using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using log4net;
using Evtenia.CloudMigration.Common;
using SelnoRen;

namespace Evtenia.CloudMigration.Sec
{
    /// <summary>
    /// Implements database error handler that supports retry logic for transient network errors.
    /// </summary>
    internal sealed class DatabaseErrorHandler : ITransientDatabaseErrorHandler, IDisposable
    {
        private readonly int maxConnectionRetries;
        private readonly int connectionRetryDelayMilliseconds;
        private readonly SecDatabaseAccessIdentity databaseUser;        
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private bool disposed;

        /// <summary>
        /// Instantiates an instance of the DatabaseErrorHandler from the supplied parameters.
        /// </summary>
        /// <param name="maxConnectionRetries">Sets the maximum number of retries in case of an error.</param>
        /// <param name="connectionRetryDelayMilliseconds">Sets the number of milliseconds to wait between retry attempts in case of an error.</param>
        /// <param name="databaseUser">Identity that is going to be impersonated when accessing the database.</param>
        internal DatabaseErrorHandler(int maxConnectionRetries, int connectionRetryDelayMilliseconds, SecDatabaseAccessIdentity databaseUser)
        {
            // databaseUser may be null, and so may its SecDatabaseUserIdentity; either way
            // operations run under the calling identity.
            this.databaseUser = databaseUser;
            this.maxConnectionRetries = maxConnectionRetries;
            this.connectionRetryDelayMilliseconds = connectionRetryDelayMilliseconds;
        }

        /// <summary>
        /// Identifies whether a database error indicates a connection failure.
        /// </summary>
        /// <param name="sqlErrorCode">Error number of the SQL exception.</param>
        /// <returns>True if the error number indicates a connection failure, false otherwise.</returns>
        public static bool IsConnectionError(int sqlErrorCode)
        {
            // These numbers make RetryableDatabaseException return false before its retry switch
            // is consulted.
            return sqlErrorCode == -1 ||
                   sqlErrorCode == 2 ||
                   sqlErrorCode == 53;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs an operation that can throw an exception if any kind of transient database error occurs. Retries to perform
        /// the operation if an error occurs until the maximum retries has been reached or until success.
        /// </summary>
        /// <param name="operation">The operation to perform. May not be null.</param>
        /// <exception cref="ArgumentNullException">
        /// A null operation has been supplied.
        /// </exception>
        public void DoOperationAndRetryIfTransientDatabaseError(Action operation)
        {
            if (operation == null)
            {
                throw new ArgumentNullException("operation");
            }

            // The loop makes maxConnectionRetries + 1 attempts in total. For example, 3 gives up
            // to 4 calls and 3 sleeps. A negative value makes no attempt at all, so the operation
            // is silently skipped.
            for (int i = 0; i <= maxConnectionRetries; ++i)
            {
                // A new stopwatch is started for each attempt, so logged durations are per call
                // and never include earlier attempts or retry delays.
                Stopwatch stopWatch = Stopwatch.StartNew();
                try
                {
                    if (databaseUser == null || databaseUser.SecDatabaseUserIdentity == null)
                    {
                        operation();
                    }
                    else
                    {
                        // The impersonation scope is disposed when the operation leaves, including
                        // on an exception, so logging, the sleep and the next attempt begin under
                        // the calling identity.
                        using (databaseUser.SecDatabaseUserIdentity.Impersonate())
                        {
                            operation();
                        }
                    }
                    
                    stopWatch.Stop();
                    Logger.DebugFormat("Successful call duration: {0} ms", stopWatch.ElapsedMilliseconds);

                    // everything succeeded. no need for more retries
                    break;
                }
                catch (DbException ex)
                {
                    // Only DbException is handled here; any other exception leaves at once without
                    // retry or logging.
                    stopWatch.Stop();
                    Logger.DebugFormat("Failed call duration: {0} ms", stopWatch.ElapsedMilliseconds);
                    Logger.WarnFormat("Database exception: {0}", ex.Message);
                    // not a retryable exception, just pass it up
                    if (!RetryableDatabaseException(ex))
                    {
                        // Duplicate-key numbers are not in the retryable list, so they always
                        // reach this check. The original exception is kept as the inner exception.
                        if (DuplicateDataError(ex))
                        {
                            throw new DuplicateDataException("Duplicate data error", ex);
                        }
                        throw;
                    }

                    // The last failed attempt rethrows the original exception unwrapped, so
                    // callers see the SQL error rather than a retry-specific one.
                    if (i >= maxConnectionRetries)
                    {
                        // we tried the maximum number of times... fail with an exception
                        throw;
                    }

                    Logger.Debug("Waiting ...");
                    // The delay is fixed, not growing, and blocks the calling thread. For example,
                    // 3 retries at 500 ms can add up to 1500 ms of sleep.
                    Thread.Sleep(connectionRetryDelayMilliseconds);
                    Logger.Debug("Retrying...");
                }
            }
        }

        /// <summary>
        /// Performs an operation that returns a result of a specified type and can throw an exception if any kind
        /// of transient database error occurs. Retries to perform the operation if an error occurs until the maximum
        /// retries has been reached or until success.
        /// </summary>
        /// <typeparam name="TResult">Type of the result the operation returns.</typeparam>
        /// <param name="operation">The operation to perform. May not be null.</param>
        /// <returns>The result that the supplied operation returns.</returns>
        /// <exception cref="ArgumentNullException">
        /// A null operation has been supplied.
        /// </exception>
        public TResult DoOperationAndRetryIfTransientDatabaseError<TResult>(Func<TResult> operation)
        {
            if (operation == null)
            {
                throw new ArgumentNullException("operation");
            }

            // Same attempt count as the void overload: maxConnectionRetries + 1 calls.
            for (int i = 0; i <= maxConnectionRetries; ++i)
            {
                Stopwatch stopWatch = Stopwatch.StartNew();
                try
                {
                    TResult result;
                    if (databaseUser == null || databaseUser.SecDatabaseUserIdentity == null)
                    {
                        result = operation();
                    }
                    else
                    {
                        using (databaseUser.SecDatabaseUserIdentity.Impersonate())
                        {
                            result = operation();
                        }
                    }
                    stopWatch.Stop();
                    Logger.DebugFormat("Successful call duration: {0} ms", stopWatch.ElapsedMilliseconds);
                    return result;
                }
                catch (DbException ex)
                {
                    stopWatch.Stop();
                    Logger.DebugFormat("Failed call duration: {0} ms", stopWatch.ElapsedMilliseconds);
                    Logger.WarnFormat("Database exception: {0}", ex.Message);
                    if (!RetryableDatabaseException(ex))
                    {
                        if (DuplicateDataError(ex))
                        {
                            throw new DuplicateDataException("Duplicate data", ex);
                        }
                        throw;
                    }
                    if (i >= maxConnectionRetries)
                    {
                        throw;
                    }

                    Logger.Debug("Waiting ...");
                    Thread.Sleep(connectionRetryDelayMilliseconds);
                    Logger.Debug("Retrying ...");
                }
            }
            // Reached only when maxConnectionRetries is negative and no attempt runs, because
            // every attempt either returns or throws.
            return default(TResult);
        }

        /// <summary>
        /// Determines whether an exception is a retryable database exception, indicating that the database operation
        /// can be retried later with a chance of success.
        /// </summary>
        /// <param name="exception">Exception to examine. May not be null.</param>
        /// <returns>True if the exception is retryable (indicating that we can probably retry later to get through), false otherwise.</returns>
        internal static bool RetryableDatabaseException(DbException exception)
        {
            var sqlException = exception as SqlException;
            // Database errors from providers other than SqlClient are never retried.
            if (sqlException == null)
            {
                return false;
            }

            // Connection failures are treated as permanent and are checked before the switch, so
            // they are never retried even if a number were added to both lists.
            if (IsConnectionError(sqlException.Number))
            {
                Logger.ErrorFormat("SQL connection error {0}.", exception.Message);
                return false;
            }

            switch (sqlException.Number)
            {
                case -2:
                    // network timeout
                case 232:
                case 233:
                case 1203:
                case 1204:
                case 1205:
                case 10054:
                    // connection closed by remote host
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Determines whether an exception is an error due to duplicate data in a database table.
        /// </summary>
        /// <param name="exception">Exception to examine. May not be null.</param>
        /// <returns>True if the exception is due to duplicate data in a database table.</returns>
        internal static bool DuplicateDataError(DbException exception)
        {
            var sqlException = exception as SqlException;
            if (sqlException == null)
            {
                return false;
            }

            // Only SqlException numbers are matched; other DbException types never count as
            // duplicate data.
            switch (sqlException.Number)
            {
                case 2601:
                // duplicate unique index entry
                case 2627:
                    // primary or unique key constraint violation
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Basic dispose method, disposes any private unmanaged resources.
        /// </summary>
        /// <param name="disposing">True if Dispose() is being disposed, False if Finalizer() is disposing</param>
        private void Dispose(bool disposing)
        {
            // Dispose only sets this flag. Repeated calls are no-ops, the impersonation identity
            // is not disposed here, and no other member checks the flag.
            if (disposed)
            {
                return;
            }

            disposed = true;
        }
    }
}
