namespace Evtenia.CloudMigration.Gui
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using log4net;

    /// <summary>
    /// Opens addresses in the user's default web browser.
    /// </summary>
    internal static class Browser
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Opens the address with the program the shell associates with it. A failure is only
        /// logged, so a missing browser never stops the tool.
        /// </summary>
        /// <param name="url">The address to open.</param>
        internal static void Launch(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception exception)
            {
                Logger.Error($"Failed to open {url} in the browser.", exception);
            }
        }
    }
}
