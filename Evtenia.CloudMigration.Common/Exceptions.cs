using System;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// A database operation failed.
    /// </summary>
    [Serializable]
    public class DataOperationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataOperationException"/> class.
        /// </summary>
        /// <param name="message">Error message</param>
        /// <param name="innerException">Cause</param>
        public DataOperationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A database operation failed because the data already exists (duplicate key).
    /// </summary>
    [Serializable]
    public class DuplicateDataException : DataOperationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DuplicateDataException"/> class.
        /// </summary>
        /// <param name="message">Error message</param>
        /// <param name="innerException">Cause</param>
        public DuplicateDataException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The criteria (rules) file could not be read, verified or parsed.
    /// </summary>
    [Serializable]
    public class CriteriaFileException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CriteriaFileException"/> class.
        /// </summary>
        /// <param name="message">Error message</param>
        public CriteriaFileException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CriteriaFileException"/> class.
        /// </summary>
        /// <param name="message">Error message</param>
        /// <param name="innerException">Cause</param>
        public CriteriaFileException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
