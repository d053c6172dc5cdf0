using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Hash helpers. Strings are hashed as UTF-8; results are lowercase hex strings.
    /// </summary>
    public static class HashHelper
    {
        /// <summary>
        /// Calculates the SHA-1 hash of a string.
        /// </summary>
        /// <param name="text">Text to hash</param>
        /// <returns>Lowercase hex hash</returns>
        public static string CalculateSha1AsString(string text)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return ToHex(sha1.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        /// <summary>
        /// Calculates the SHA-256 hash of a string.
        /// </summary>
        /// <param name="text">Text to hash</param>
        /// <returns>Lowercase hex hash</returns>
        public static string Sha256AsString(string text)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                return ToHex(sha256.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        /// <summary>
        /// Calculates the SHA-1 hash of the contents of a file stream, read from its current position.
        /// </summary>
        /// <param name="stream">File stream to hash</param>
        /// <returns>Lowercase hex hash</returns>
        public static string CalculateSHA1FileStreamChecksum(FileStream stream)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return ToHex(sha1.ComputeHash(stream));
            }
        }

        private static string ToHex(byte[] hash)
        {
            StringBuilder sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("x2"));
            }

            return sb.ToString();
        }
    }
}
