using System;

namespace Evtenia.CloudMigration.Sec
{
    /// <summary>
    /// Runs database operations and retries them while they fail with a transient database error.
    /// </summary>
    public interface ITransientDatabaseErrorHandler : IDisposable
    {
        /// <summary>
        /// Performs an operation, retrying it after a transient database error.
        /// </summary>
        /// <param name="operation">The operation to perform. May not be null.</param>
        void DoOperationAndRetryIfTransientDatabaseError(Action operation);

        /// <summary>
        /// Performs an operation that returns a result, retrying it after a transient database error.
        /// </summary>
        /// <typeparam name="TResult">Type of the result the operation returns.</typeparam>
        /// <param name="operation">The operation to perform. May not be null.</param>
        /// <returns>The result that the supplied operation returns.</returns>
        TResult DoOperationAndRetryIfTransientDatabaseError<TResult>(Func<TResult> operation);
    }
}
