/*
 * Declares the Win32 and Windows Installer functions the bootstrapper calls; the MSI ones let it
 * find an installed related product by upgrade code and read its version, which decides the
 * install scenario.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace Evtenia.CloudMigration.InstallBootstrapper
{
    /// <summary>
    /// Container class of all native methods used in this pogram
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll")]
        internal static extern bool FreeConsole();

        #region Kernel WOW methods

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int GetWindowsDirectory(StringBuilder sb, int length);

        #endregion

        #region MSI methods

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern int MsiQueryProductState(string productCode);

        /// <summary>
        /// The product code is written into the buffer, so callers pass one of 39 chars: a 38-char
        /// braced GUID plus terminator.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint MsiEnumRelatedProducts(
            string strUpgradeCode,
            uint reserved,
            uint iIndex,
            StringBuilder sbProductCode);

        /// <summary>
        /// len carries the buffer size in characters in and the value length out; zero means
        /// success.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern int MsiGetProductInfo(string product, string property, [Out] StringBuilder valueBuf, ref int len);
        #endregion
    }
}
