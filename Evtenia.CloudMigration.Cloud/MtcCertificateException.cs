using System;

namespace Evtenia.CloudMigration.Cloud
{
    /// <summary>
    /// Thrown from the server certificate validation callback; HttpHelper.GetStatusAndMessage finds
    /// it as the base exception of the WebException and reports CertificateValidationError.
    /// </summary>
    public class MtcCertificateException : Exception
    {
        public MtcCertificateException(string message)
            : base(message)
        {
        }
    }
}
