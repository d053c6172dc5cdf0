using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using log4net;
using Evtenia.CloudMigration.Cloud;

namespace Evtenia.CloudMigration.Central
{
    public class CentralSessionHandler : ISessionHandler
    {
        /// <summary>
        /// Default session timeout in minutes
        /// </summary>
        private const int DefaultSessionTimeoutMinutes = 1440;

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Uri centralHubUrl;
        private readonly int maxTextualContentLength;
        private readonly int maxBinaryContentLength;

        private string tokenId;
        private string apiKey;
        private SecureString bcryptedPass;
        private Uri apiUrl;
        private DateTime? expiryTime;

        public virtual string GetUnixTimestamp()
        {
            // Unix time in whole seconds, e.g. 1970-01-01 00:01:40 UTC gives "100"; the Int32 cast
            // stops working after early 2038.
            return ((Int32)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds).ToString();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CentralSessionHandler"/> class.
        /// </summary>
        /// <param name="centralHubUrl">The central hub URL.</param>
        /// <param name="maxTextualContentLength">The maximum textual content length.</param>
        /// <param name="maxBinaryContentLength">The maximum binary content length.</param>
        /// <param name="domainName">The domain name.</param>
        /// <param name="enableNameCheck">if set to <c>true</c> [enable name check].</param>
        public CentralSessionHandler(Uri centralHubUrl, int maxTextualContentLength, int maxBinaryContentLength, string domainName, bool enableNameCheck = true)
        {
            this.centralHubUrl = centralHubUrl;
            this.maxTextualContentLength = maxTextualContentLength;
            this.maxBinaryContentLength = maxBinaryContentLength;

            tokenId = string.Empty;
            apiKey = string.Empty;
            apiUrl = null;

            // This sets a process-wide static callback, so the last handler built decides
            // certificate checks for every HTTPS call in the process.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
            {
                return HttpHelper.ServerCertificateValidationCallback(sender, certificate, chain, sslPolicyErrors, domainName, enableNameCheck);
            };
        }

        public CentralSessionHandler(Uri centralHubUrl)
            : this(centralHubUrl, 1000000, 1000000000, centralHubUrl?.Host ?? string.Empty, true)
        {
            
        }

        /// <summary>
        /// Gets the cloud server address.
        /// </summary>
        /// <value>
        /// The cloud server address.
        /// </value>
        public Uri CloudServerAddress
        {
            get { return centralHubUrl; }
        }

        /// <summary>
        /// Gets the maximum length of the binary content.
        /// </summary>
        /// <value>
        /// The maximum length of the binary content.
        /// </value>
        public int MaxBinaryContentLength
        {
            get { return maxBinaryContentLength; }
        }

        /// <summary>
        /// Gets the maximum length of the textual content.
        /// </summary>
        /// <value>
        /// The maximum length of the textual content.
        /// </value>
        public int MaxTextualContentLength
        {
            get { return maxTextualContentLength; }
        }

        public NameValueCollection SessionHeaders
        {
            get
            {
                // The timestamp is read once so the signed value and the X-Timestamp header always
                // match; calling GetUnixTimestamp twice could straddle a second boundary.
                var timestamp = GetUnixTimestamp();
                // Throws if no session was ever connected, because bcryptedPass is null until
                // ConnectSession runs; DisconnectSession leaves the old hash in place.
                // The unmanaged copy of the hash is zeroed and freed as soon as it is read.
                var bcryptedPassBstr = Marshal.SecureStringToBSTR(bcryptedPass);
                var bcryptedPassPhrase = Marshal.PtrToStringBSTR(bcryptedPassBstr);
                Marshal.ZeroFreeBSTR(bcryptedPassBstr);
                var sha256 = new System.Security.Cryptography.SHA256Managed();
                // The digest input is "<seconds>:<bcrypt hash>+<apiKey>", so the server must
                // rebuild it in this exact order with the X-Timestamp value; changing a separator
                // or the order breaks every signature.
                var bcryptAndApiKeyBytes = Encoding.UTF8.GetBytes(timestamp + ":" + bcryptedPassPhrase + "+" + apiKey);

                return new NameValueCollection
                           {
                                { "x-api-key", apiKey },
                                { "Authorization", "Passcode " + Str2Base64Str(tokenId + ":" + Bytes2HexStr(sha256.ComputeHash(bcryptAndApiKeyBytes))) },
                                { "X-Timestamp", timestamp }
                           };
            }
        }

        /// <summary>
        /// Gets or sets the token.
        /// </summary>
        /// <value>
        /// The token.
        /// </value>
        public CancellationToken Token { get; set; }

        /// <summary>
        /// Check whether the session is connected or not.
        /// </summary>
        /// <returns>
        /// returns true if the session is connected otherwise returns false.
        /// </returns>
        public bool Connected()
        {
            // An expired session is cleared before listeners are told, so a handler calling
            // Connected again sees false instead of raising the event a second time.
            if ((expiryTime != null) && (expiryTime <= DateTime.UtcNow))
            {
                DisconnectSession();
                SessionExpiredEvent?.Invoke(this, new EventArgs());
                return false;
            }
               
            // Only apiUrl marks a live session; it is set by ConnectSession and cleared by
            // DisconnectSession.
            return apiUrl != null;
        }

        /// <summary>
        /// Initializing the session.
        /// </summary>
        /// <param name="tokenId">The access key id.</param>
        /// <param name="apiKey">The secret key.</param>
        /// <param name="passPhrase">The pass phrase.</param>
        /// <param name="apiUrl">The API URL.</param>
        /// <param name="timeoutMinutes">Timeout duration in minutes</param>
        /// <exception cref="System.ArgumentException">tokenId must not be null, empty or whitespace.</exception>
        /// <exception cref="System.ArgumentException">apiKey must not be null, empty or whitespace.</exception>
        /// <exception cref="System.ArgumentNullException">passPhrase</exception>
        /// <exception cref="System.ArgumentNullException">apiUrl</exception>
        public void ConnectSession(string tokenId, string apiKey, SecureString passPhrase, Uri apiUrl, int? timeoutMinutes = null)
        {
            // All inputs are checked before any field changes, so a bad argument leaves the
            // previous session intact.
            if (string.IsNullOrWhiteSpace(tokenId))
            {
                Logger.Error("Invalid token information; tokenId must not be null, empty or whitespace.");
                throw new ArgumentException("tokenId must not be null, empty or whitespace.");
            }
            if (string.IsNullOrWhiteSpace(apiKey))
            {
                Logger.Error("Invalid token information; apiKey must not be null, empty or whitespace.");
                throw new ArgumentException("apiKey must not be null, empty or whitespace.");
            }
            if (passPhrase == null)
            {
                throw new ArgumentNullException("passPhrase");
            }
            if (apiUrl == null)
            {
                Logger.Error("Invalid token information; url must not be null, empty or whitespace.");
                throw new ArgumentNullException("apiUrl");
            }

            this.tokenId = tokenId;
            this.apiKey = apiKey;
            this.apiUrl = apiUrl;
            // Hashed after the fields are stored; if hashing throws, tokenId, apiKey and apiUrl
            // are already replaced and Connected reports true.
            bcryptedPass = ComputeBcryptHash(tokenId, passPhrase);
            // With no timeout given the session lasts 1440 minutes, one day; a zero or negative
            // value makes the next Connected call expire it at once.
            expiryTime = DateTime.UtcNow.Add(new TimeSpan(0, timeoutMinutes ?? DefaultSessionTimeoutMinutes, 0));
        }

        /// <summary>
        /// This method will be used for logout user.
        /// </summary>
        public void DisconnectSession()
        {
            tokenId = string.Empty;
            apiKey = string.Empty;
            expiryTime = null;
            apiUrl = null;
        }

        public Uri GetApiUrl()
        {
            return apiUrl;
        }

        public string GetTokenId()
        {
            return tokenId;
        }

        /// <summary>
        /// Occurs when a session has expired
        /// </summary>
        public event EventHandler<EventArgs> SessionExpiredEvent;

        private static SecureString ComputeBcryptHash(string tokenId, SecureString password)
        {
            // The salt is "$2a$12$" plus the Base64 of tokenId, so the same token and passphrase
            // always give the same hash, which lets the server reproduce it; cost 12 means 2^12
            // rounds.
            var passwordBstr = Marshal.SecureStringToBSTR(password);
            string bcryptHashed;
            try
            {
                bcryptHashed = BCrypt.Net.BCrypt.HashPassword(Marshal.PtrToStringBSTR(passwordBstr), "$2a$12$" + Str2Base64Str(tokenId));
            }
            finally
            {
                // The unmanaged copy of the passphrase is zeroed and freed, whether or not hashing
                // succeeds.
                Marshal.ZeroFreeBSTR(passwordBstr);
            }
            var bcryptedPass = new SecureString();

            foreach (var c in bcryptHashed)
            {
                bcryptedPass.AppendChar(c);
            }

            // Made read-only so the stored hash cannot be changed after creation.
            bcryptedPass.MakeReadOnly();
            return bcryptedPass;
        }

        private static string Str2Base64Str(string stringToConvert)
        {
            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(stringToConvert));
        }

        private static string Bytes2HexStr(byte[] bytes)
        {
            var result = new StringBuilder();

            // Two lowercase hex digits per byte, so a SHA-256 digest becomes 64 characters, e.g.
            // byte 10 gives "0a".
            foreach (var hex in bytes.Select(x => x.ToString("x2")))
            {
                result.Append(hex);
            }

            return result.ToString();
        }
    }
}
