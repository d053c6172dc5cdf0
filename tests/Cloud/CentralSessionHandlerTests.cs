/*
 * Checks that connecting a CentralSessionHandler yields session headers a caller can recompute:
 * the API key is sent as is, and the Authorization passcode is rebuilt from the header's own
 * timestamp, a bcrypt hash of the passphrase salted from the token id, and the API key.
 */
using System;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Evtenia.CloudMigration.Central;
using Xunit;

namespace Evtenia.CloudMigration.Tests
{
    public class CentralSessionHandlerTests
    {
        [Fact]
        public void SessionHeadersSignTimestampBcryptAndApiKeyAsPasscode()
        {
            const string tokenId = "0123456789abcdef0123";
            const string apiKey = "K1";
            const string passphrase = "correct horse";
            var secure = new SecureString();
            foreach (var c in passphrase)
                secure.AppendChar(c);

            var handler = new CentralSessionHandler(new Uri("http://127.0.0.1/"));
            handler.ConnectSession(tokenId, apiKey, secure, new Uri("http://127.0.0.1/"));
            var headers = handler.SessionHeaders;

            // The Central API expects Passcode Base64(tokenId + ":" + hex(SHA256(ts + ":" + bcrypt + "+" + apikey))).
            var ts = headers["X-Timestamp"];
            // The timestamp is in Unix seconds and must fall within the minute before now, since
            // the headers were made before this line ran.
            var now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            Assert.InRange(long.Parse(ts), now - 60, now);
            // The salt is the cost prefix "$2a$12$" plus the Base64 of the token id, so the hash
            // depends only on token id and passphrase, which lets the test compute it again.
            var bcrypt = BCrypt.Net.BCrypt.HashPassword(passphrase, "$2a$12$" + Convert.ToBase64String(Encoding.UTF8.GetBytes(tokenId)));
            var digest = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(ts + ":" + bcrypt + "+" + apiKey));
            // Lower-case hex with two digits per byte, 64 characters for SHA-256.
            var hex = string.Concat(digest.Select(b => b.ToString("x2")));
            Assert.Equal(apiKey, headers["x-api-key"]);
            Assert.Equal("Passcode " + Convert.ToBase64String(Encoding.UTF8.GetBytes(tokenId + ":" + hex)), headers["Authorization"]);
        }
    }
}
