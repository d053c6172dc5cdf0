/*
 * Outcome codes for cloud requests: Ok means success and each other member names one kind of
 * failure, such as Cancelled when a cancellable request yields no response.
 */
namespace Evtenia.CloudMigration.Cloud
{
    public enum CloudRequestStatus
    {
        Ok,
        NoSession,
        HttpClientError,
        Unauthorized,
        HttpServerError,
        CannotConnect,
        TimedOut,
        InvalidCertificate,
        UnexpectedContent,
        UnknownError,
        ConnectionLost,
        CertificateValidationError,
        Cancelled,
        NoLicenseError,
        TooManyRequests,
        InvalidDownloadedRules
    }
}
