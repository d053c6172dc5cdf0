/*
 * Checks that ParseToken reads the comma-separated "key: value" token text into its URL, API key
 * and token id, and that an API key containing a space makes it throw ArgumentException.
 */
using System;
using Evtenia.CloudMigration.Common;
using Xunit;

namespace Evtenia.CloudMigration.Tests
{
    public class TokenInfoTests
    {
        [Fact]
        public void ParseTokenAcceptsGoodTokenAndRefusesMalformedOne()
        {
            TokenInfo token = TokenInfo.ParseToken("url: https://127.0.0.1:8443/, apikey: K1, tokenid: 0123456789abcdef0123");

            Assert.Equal(new Uri("https://127.0.0.1:8443/"), token.ApiUrl);
            Assert.Equal("K1", token.ApiKey);
            Assert.Equal("0123456789abcdef0123", token.TokenId);
            Assert.Throws<ArgumentException>(() => TokenInfo.ParseToken("url: https://127.0.0.1:8443/, apikey: K1 K2, tokenid: 0123456789abcdef0123"));
        }
    }
}
