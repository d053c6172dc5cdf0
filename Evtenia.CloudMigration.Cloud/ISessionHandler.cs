using System;
using System.Collections.Specialized;
using System.Security;
using System.Threading;
using JetBrains.Annotations;

namespace Evtenia.CloudMigration.Cloud
{
    public interface ISessionHandler
    {
        event EventHandler<EventArgs> SessionExpiredEvent;

        /// <summary>
        /// This token is shared by every request, so cancelling it stops whichever request is
        /// running.
        /// </summary>
        CancellationToken Token { get; set; }

        Uri CloudServerAddress { get; }

        /// <summary>
        ///     Some server payloads contain free-text, so the downloaded content size
        ///     is strictly controlled here.
        /// </summary>
        int MaxTextualContentLength { get; }

        /// <summary>
        ///     Size limit for binary content.
        /// </summary>
        int MaxBinaryContentLength { get; }

        NameValueCollection SessionHeaders { get; }

        bool Connected();

        /// <summary>
        /// The passphrase may be null. A null timeout leaves the handler to choose its own default.
        /// </summary>
        void ConnectSession(string tokenId, string apiKey, [CanBeNull] SecureString passPhrase, Uri apiUrl,
            int? timeoutMinutes = null);

        void DisconnectSession();

        /// <summary>
        /// May return null before a session is connected, so callers check for it together with
        /// Connected().
        /// </summary>
        Uri GetApiUrl();

        string GetTokenId();
    }
}
