using System;

namespace Evtenia.CloudMigration.Coordinator
{
    /// <summary>
    /// Event arguments for urgent events triggered as a result of exceptions
    /// occurring in the background operations. Attached exception will typically
    /// contain messages intended for the GUI to display.
    /// </summary>
    public class TaskFailureEventArgs : EventArgs
    {
        /// <summary>
        /// Exception that caused this event to be raised.
        /// </summary>
        public Exception FailureException { get; set; }
    }
}
