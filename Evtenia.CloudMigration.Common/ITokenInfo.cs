using System;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Interface to obtain the API_KEY, API_URL and TokenId
    /// </summary>
    public interface ITokenInfo
    {
        /// <summary>
        /// Gets the API key.
        /// </summary>
        string ApiKey { get;  }

        /// <summary>
        /// Gets the API url.
        /// </summary>
        Uri ApiUrl { get; }

        /// <summary>
        /// Gets the TokenId.
        /// </summary>
        string TokenId { get;  }
    }
}
