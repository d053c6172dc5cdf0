using System;

namespace Evtenia.CloudMigration.Cloud
{
    /// <summary>
    /// Carries a failed request's status out of an operation passed to
    /// HttpHelper.DoOperationAndRetryIfTooManyRequests, which retries TooManyRequests and returns
    /// any other status.
    /// </summary>
    public class CentralApiCallException : Exception
    {
        public CentralApiCallException(CloudRequestStatus requestStatus)
            : base("Central API call failed with status: " + requestStatus)
        {
            RequestStatus = requestStatus;
        }

        public CloudRequestStatus RequestStatus { get; }
    }
}
