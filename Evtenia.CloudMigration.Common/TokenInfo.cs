using System;
using System.Reflection;
using System.Text;
using log4net;

namespace Evtenia.CloudMigration.Common
{

    /// <summary>
    /// Immutable holder for the API URL, key and token id. The constructor validates all three, so
    /// an instance never has missing parts.
    /// </summary>
    public class TokenInfo : ITokenInfo
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the TokenInfo class.
        /// </summary>
        /// <param name="apiUrl">The Central API URI.</param>
        /// <param name="apiKey">The Central API Key.</param>
        /// <param name="tokenId">The Central Token Id.</param>
        /// <param name="httpsCheck">true to ensure that the API URL used an HTTPS protocol.</param>
        /// <exception cref="ArgumentNullException">A value is missing.</exception>
        /// <exception cref="ArgumentException">The url does not use HTTPS or a value exceeds the character limit.</exception>
        public TokenInfo(Uri apiUrl, string apiKey, string tokenId, bool httpsCheck)
        {
            VerifyComponent(apiUrl, apiKey, tokenId, httpsCheck);
            this.ApiUrl = apiUrl;
            this.ApiKey = apiKey;
            this.TokenId = tokenId;
            this.HttpsCheck = httpsCheck;
        }

        #endregion

        /// <summary>Gets the apiUrl.</summary>
        public Uri ApiUrl { get; }

        /// <summary>Gets the ApiKey.</summary>
        public string ApiKey { get; }

        /// <summary>Gets the TokenId.</summary>
        public string TokenId { get; }

        /// <summary>Gets or sets the HttpsCheck setting.</summary>
        public bool HttpsCheck { get; set; }

        /// <summary>
        /// Parse the tokenInfo into a tokenInfo.
        /// </summary>
        /// <param name="tokenInfo">The tokenInfo string.</param>
        /// <param name="httpsCheck">true to ensure that the API URL used an HTTPS protocol.</param>
        /// <returns>The parsed tokenInfo.</returns>
        /// <exception cref="ArgumentNullException">When the tokenInfo is not provided.</exception>
        /// <exception cref="ArgumentException">When there are duplicate entires in the tokenInfo.</exception>
        public static TokenInfo ParseToken(string tokenInfo, bool httpsCheck = true)
        {
            TokenStringCheck(tokenInfo);
            // Embedded newlines are removed before splitting, so a token pasted across several
            // lines still parses.
            tokenInfo = tokenInfo.Replace(Environment.NewLine, string.Empty);
            Uri apiUri = null;
            string apiKey = null;
            string tokenId = null;
            string[] infoParts = tokenInfo.Split(new[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < infoParts.Length; i++)
            {
                if (infoParts[i].ToLower().StartsWith("url:", StringComparison.Ordinal))
                {
                    if (apiUri != null)
                    {
                        Logger.Error("Invalid token information. The url tag is duplicated.");
                        throw new ArgumentException("The url tag is duplicated.");
                    }

                    var urlParts = infoParts[i].Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    if (urlParts.Length != 2)
                    {
                        Logger.Error("Invalid token information. Malformed url value.");
                        throw new ArgumentException("Malformed url value.");
                    }

                    // A value that is not an absolute URI throws UriFormatException here, not
                    // ArgumentException.
                    apiUri = new Uri(urlParts[1]);
                }
                else if (infoParts[i].ToLower().StartsWith("apikey:", StringComparison.Ordinal))
                {
                    if (apiKey != null)
                    {
                        Logger.Error("Invalid token information. The apiKey tag is duplicated");
                        throw new ArgumentException("The apiKey tag is duplicated.");
                    }

                    var apiKeyParts = infoParts[i].Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    if (apiKeyParts.Length != 2)
                    {
                        Logger.Error("Invalid token information. Malformed apiKey value.");
                        throw new ArgumentException("Malformed apiKey value.");
                    }

                    apiKey = apiKeyParts[1];
                }
                else if (infoParts[i].ToLower().StartsWith("tokenid:", StringComparison.Ordinal))
                {
                    if (tokenId != null)
                    {
                        Logger.Error("Invalid token information. The tokenId tag is duplicated");
                        throw new ArgumentException("The tokenId tag is duplicated.");
                    }

                    var tokenIdParts = infoParts[i].Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    if (tokenIdParts.Length != 2)
                    {
                        Logger.Error("Invalid token information. Malformed tokenId value.");
                        throw new ArgumentException("Malformed tokenId value.");
                    }

                    tokenId = tokenIdParts[1];
                }
            }

            // Tags that are missing are still null at this point, and the constructor's checks
            // report them as ArgumentNullException.
            return new TokenInfo(apiUri, apiKey, tokenId, httpsCheck);
        }

        /// <summary>
        /// This method we be used when the tokenguid will be used for parsing the token.
        /// So we can just do the basic checks here first applicable for check for both mig agent and mtc. 
        /// mig agent will include http check.
        /// </summary>
        private static void TokenStringCheck(string tokenInfo)
        {
            if (string.IsNullOrEmpty(tokenInfo))
            {
                Logger.Error("Invalid token information.");
                throw new ArgumentNullException("tokenInfo");
            }

            // 2048 is the maximum raw length, checked before newlines are stripped.
            if (tokenInfo.Length > 2048)
            {
                Logger.Error("Invalid token information. The token information string is too long.");
                throw new ArgumentException("The token info string is too long.");
            }

            // Encoding.ASCII turns every non-ASCII character into '?', so any difference after the
            // round trip means the input held a non-ASCII character.
            string asciiString = Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(tokenInfo));
            if (tokenInfo != asciiString)
            {
                Logger.Error("Invalid token information. The token information can only contain ASCII characters.");
                throw new ArgumentException("The token information can only contain ASCII characters.");
            }

            if (tokenInfo.Contains("<") || tokenInfo.Contains(">"))
            {
                Logger.Error("Invalid token information. The token information string cannot contain angle brackets.");
                throw new ArgumentException("The token info string cannot contain angle brackets.");
            }
        }

        /// <summary>
        /// Validate the tokenInfo provided.
        /// </summary>
        /// <param name="apiUrl">The Central API URI.</param>
        /// <param name="apiKey">The Central API Key.</param>
        /// <param name="tokenId">The Central Token Id.</param>
        /// <param name="httpsCheck">true to ensure that the API URL used an HTTPS protocol.</param>
        private static void VerifyComponent(Uri apiUrl, string apiKey, string tokenId, bool httpsCheck)
        {
            if (apiUrl == null)
            {
                Logger.Error("Invalid token information; url must not be null, empty or whitespace.");
                throw new ArgumentNullException("apiUrl");
            }

            if (string.IsNullOrEmpty(apiKey))
            {
                Logger.Error("Invalid token information; apiKey must not be null, empty or whitespace.");
                throw new ArgumentNullException("apiKey");
            }

            if (string.IsNullOrEmpty(tokenId))
            {
                Logger.Error("Invalid token information; tokenId must not be null, empty or whitespace.");
                throw new ArgumentNullException("tokenId");
            }
            // The scheme check runs only after the null checks, so a missing URL is reported as
            // null and never as a scheme error.
            if (httpsCheck && apiUrl.Scheme != Uri.UriSchemeHttps)
            {
                Logger.Error("Invalid token information. The url must use a https protocol.");
                throw new ArgumentException("The url must use a https protocol.");
            }
            
            // Only an upper limit is enforced: any value from 1 to 1024 characters is accepted.
            if (apiKey.Length > 1024)
            {
                Logger.Error("Invalid token information. The apiKey does not match the required length.");
                throw new ArgumentException("The apiKey does not match the required length.");
            }
            if (tokenId.Length > 1024)
            {
                Logger.Error("Invalid token information. The tokenId does not match the required length.");
                throw new ArgumentException("The tokenId does not match the required length.");
            }
        }
    }
}
