using System;

namespace Evtenia.CloudMigration.Cloud
{
    /// <summary>
    /// Thrown when a response is missing, of an unexpected content type, too large or cannot be
    /// parsed; the downloaders report it as CloudRequestStatus.UnexpectedContent.
    /// </summary>
    public class UnexpectedContentException : Exception
    {
        public UnexpectedContentException(string message)
            : base(message)
        {
        }

        public UnexpectedContentException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
