using System;

namespace Evtenia.CloudMigration.Coordinator
{
    /// <summary>
    /// Raised when an operation on the migration package (CID) or the migration agent fails.
    /// </summary>
    public class CidOperationException : Exception
    {
        public CidOperationException(string message) : base(message)
        {
        }
    }
}
