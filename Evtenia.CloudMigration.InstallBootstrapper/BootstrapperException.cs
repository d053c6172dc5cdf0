/*
 * Exception type for bootstrapper failures, with message, message-plus-inner and serialization
 * constructors.
 */
using System;

namespace Evtenia.CloudMigration.InstallBootstrapper
{
    [Serializable]
    internal class BootstrapperException : Exception
    {
        public BootstrapperException(string message) : base(message)
        {
        }

        public BootstrapperException(string message, System.Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Lets the [Serializable] type be rebuilt from serialized data.
        /// </summary>
        protected BootstrapperException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
}
