using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Evtenia.CloudMigration.Coordinator
{
    /// <summary>
    /// Performs background task that has an optional operational 
    /// interval.
    /// </summary>
    internal class Background
    {
        /// <summary>
        /// Invoked from the continuation whenever the task ends without being cancelled. It may
        /// receive null when no inner exception is available.
        /// </summary>
        private readonly Action<TaskFailureEventArgs> backgroundTaskFailureAction;
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Initializes a new instance of the <see cref="Background"/> class.
        /// </summary>
        /// <param name="action">
        /// The action to perform in the background.  If an intervalInSeconds value is
        /// provided this action is repeated in accordance with the specified interval.
        /// </param>
        /// <param name="intervalInSeconds">
        /// Indicates the number of seconds to delay/wait before performing the next 
        /// iteration of the 'action' parameter.  If this value is zero, the action is
        /// never performed and the task only waits for cancellation.
        /// </param>
        /// <param name="backgroundTaskFailureAction">The action that is called if the background task fails unexpectedly.</param>
        /// <param name="cancellationToken">The cancellation token to monitor for cancellation.</param>
        public Background(Action action, int intervalInSeconds, Action<TaskFailureEventArgs> backgroundTaskFailureAction, CancellationToken cancellationToken)
        {
            this.backgroundTaskFailureAction = backgroundTaskFailureAction;

            // The token given to StartNew only stops a task that has not begun yet. After that,
            // cancellation relies on Operation throwing OperationCanceledException for that same
            // token, which marks the task Canceled rather than Faulted.
            Task = Task.Factory.StartNew(() => Operation(action, intervalInSeconds, cancellationToken), cancellationToken)
                    .ContinueWith(Continuation);
        }

        /// <summary>
        /// Gets the background task.
        /// </summary>
        public Task Task { get; }

        private static void Operation(Action action, int intervalInSeconds, CancellationToken token)
        {
            Logger.Debug("Starting background task...");

            // Sleeping in 200 ms steps bounds how long cancellation goes unnoticed, while the
            // interval itself is timed by the nextRun comparison. For example, with a 60 second
            // interval the action runs roughly every 60 seconds, but a cancel is seen within about
            // 0.2 seconds unless the action is running.
            var sleepTime = new TimeSpan(0, 0, 0, 0, 200);
            var repeatTime = new TimeSpan(0, 0, intervalInSeconds);
            // The first run happens one full interval after start, not immediately.
            var nextRun = DateTime.UtcNow + repeatTime;

            while (true)
            {
                Thread.Sleep(sleepTime);
                // Throwing here instead of returning is what lets Continuation see IsCanceled.
                token.ThrowIfCancellationRequested();

                // A zero 'intervalInSeconds' means the action is not run; the loop only waits for cancellation.
                if (intervalInSeconds > 0 && nextRun <= DateTime.UtcNow)
                {
                    Logger.Debug("Running background operation...");
                    action?.Invoke();
                    Logger.Debug("Background operation completed.");
                    // The next run is timed from when the action finished, so a slow action pushes
                    // back every later run instead of causing runs to overlap or catch up.
                    nextRun = DateTime.UtcNow + repeatTime;

                    token.ThrowIfCancellationRequested();
                }
            }
            // ReSharper disable once FunctionNeverReturns
        }

        /// <summary>
        /// The loop never returns normally, so this runs either after cancellation or after the
        /// action throws. An exception from the action ends the repeating job for good; it is only
        /// reported here.
        /// </summary>
        private void Continuation(Task backgroundTask)
        {
            Logger.Debug("Task continuation called...");

            if (backgroundTask.IsCanceled)
            {
                Logger.Info("Background task was successfully cancelled.");
                return;
            }

            var exception = backgroundTask.Exception;

            if (exception != null)
            {
                Logger.Debug($"Task has thrown an exception: {exception}.");

                // Only the first inner exception is passed on to the failure action.
                var innerException = exception.InnerExceptions.FirstOrDefault();

                if (innerException != null)
                {
                    Logger.Error("Background task has terminated unexpectedly.");
                    backgroundTaskFailureAction(new TaskFailureEventArgs {FailureException = innerException});
                    return;
                }
            }

            Logger.Error("Background task has terminated unexpectedly.");
            // This reports failure even if the task somehow completed without an exception.
            backgroundTaskFailureAction(null);
        }
    }
}
