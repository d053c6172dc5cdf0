using System.Globalization;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Miscellaneous helpers for the migration tool.
    /// </summary>
    public static class MtcUtility
    {
        /// <summary>
        /// Guesses the platform of an endpoint from its SAV line text (e.g. "... for Windows ...").
        /// </summary>
        /// <param name="savLine">SAV line</param>
        /// <returns>The <see cref="PlatformGroup"/> value as int, 0 (Unknown) when no platform is named.</returns>
        public static int GuessPlatform(string savLine)
        {
            string line = (savLine ?? string.Empty).ToLower(CultureInfo.InvariantCulture);

            if (line.Contains("windows"))
            {
                return (int)PlatformGroup.Windows;
            }

            if (line.Contains("mac"))
            {
                return (int)PlatformGroup.Mac;
            }

            if (line.Contains("linux"))
            {
                return (int)PlatformGroup.Linux;
            }

            if (line.Contains("unix"))
            {
                return (int)PlatformGroup.Unix;
            }

            return (int)PlatformGroup.Unknown;
        }
    }
}
