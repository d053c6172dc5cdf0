/*
 * Environment prerequisite checks for the bootstrapper. Each Ensure method logs success and throws
 * BootstrapperException on failure. IsVCRedist2017Installed instead returns a bool, so the caller
 * can offer an install. Between them the checks read the 32-bit registry view, the OS version,
 * msi.dll's file version, the service list, the current user's group membership and the SEC
 * connection string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.Win32;

namespace Evtenia.CloudMigration.InstallBootstrapper
{
    static class SystemChecks
    {
        internal static bool IsVCRedist2017Installed()
        {
            // Minimum accepted runtime version. Comparison is by component: 14.16.27012 or 14.20.0
            // passes, while 14.16.27011 fails.
            Version vcRedist2017 = new Version(14, 16, 27012);

            // The 32-bit view is opened explicitly so a 64-bit process still reads the x86 runtime
            // key rather than the 64-bit hive.
            using (RegistryKey localMachine32View = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                const string regPath = @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x86";

                using (RegistryKey vcRedistKey = localMachine32View.OpenSubKey(regPath))
                {
                    if (vcRedistKey == null)
                    {
                        return false;
                    }

                    // A value that is missing, or not stored as a 32-bit integer, becomes null
                    // after the cast and counts as not installed.
                    int? major = vcRedistKey.GetValue("Major") as int?;
                    if (!major.HasValue)
                    {
                        return false;
                    }

                    int? minor = vcRedistKey.GetValue("Minor") as int?;
                    if (!minor.HasValue)
                    {
                        return false;
                    }

                    int? bld = vcRedistKey.GetValue("Bld") as int?;
                    if (!bld.HasValue)
                    {
                        return false;
                    }

                    Version installedVersion = new Version(major.Value, minor.Value, bld.Value);
                    return installedVersion >= vcRedist2017;
                }
            }
        }

        internal static void EnsureOsIsSupported()
        {
            var osMinVersion = new Version(6, 1); // Windows 7 or Server 2k8 R2
            var osVersion = Environment.OSVersion.Version;
            Logger.Log(string.Format("Detected OS version: {0}.", osVersion));
            // Version comparison is by component, so 6.1 and 10.0 pass while 6.0 fails.
            if (osVersion < osMinVersion)
            {
                throw new BootstrapperException(StringResources.OsIsNotSupported);
            }

            Logger.Log("Operating system is supported.");
        }

        internal static void EnsureCompatibleWindowsInstallerFrameworkIsPresent()
        {
            var minimumWifVersion = new Version(4, 5);
            Version wifVersion;
            try
            {
                // The numeric parts are read, since the FileVersion text can carry a build label,
                // as in "5.0.22621.1 (WinBuild.160101.0800)".
                var msiVersionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(Environment.SystemDirectory, "msi.dll"));
                wifVersion = new Version(msiVersionInfo.FileMajorPart, msiVersionInfo.FileMinorPart, msiVersionInfo.FileBuildPart, msiVersionInfo.FilePrivatePart);
            }
            catch (FileNotFoundException ex)
            {
                // Only a missing msi.dll is mapped to the incompatibility message; other failures
                // while reading the version reach Main's generic handler.
                Logger.Log("Could not get MSI.dll file version.");
                throw new BootstrapperException(StringResources.WindowsInstallerIsNotCompatible, ex);  
            }

            Logger.Log(string.Format("Found Windows Installer Framework version {0}", wifVersion));
            // For example, msi.dll 5.0 passes against the 4.5 minimum, while 4.0 fails.
            if (wifVersion < minimumWifVersion)
            {
                Logger.Log("Compatible Windows Installer version is not present.");
                throw new BootstrapperException(StringResources.WindowsInstallerIsNotCompatible);
            }

            Logger.Log("Windows Installer Framework is supported.");
        }

        internal static void EnsureSecIsInstalled()
        {
            // Matches the exact service name with a case-sensitive comparison. Only presence is
            // checked, not whether the service is running.
            var list = new List<ServiceController>(ServiceController.GetServices());
            ServiceController secService = list.Find(s => s.ServiceName == "Evtenia Management Service");
            if (secService == null)
            {
                throw new BootstrapperException(string.Format(StringResources.SECNotInstalled, StringResources.ProductName));
            }

            Logger.Log("SEC installation found.");
        }

        /// <summary>
        /// Checks whether the current user is an administrator.
        /// Throws an exception if not.
        /// </summary>
        internal static void EnsureUserIsLocalAdmin()
        {
            // Find out the name of the BUILTIN\Administrators group in the local system
            // (it is localized, so will be different e.g. under German Windows)
            string BUILTIN_ADMINISTRATORS_GROUP_NAME =
                new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null)
                    .Translate(typeof(NTAccount)).ToString();

            // Get Windows principal (any user account is a Windows principal) for the current user
            var wp = new WindowsPrincipal(WindowsIdentity.GetCurrent());

            // Does the current user have administrator privileges (i.e. is a member of BUILTIN\Administrators)?
            if (!wp.IsInRole(BUILTIN_ADMINISTRATORS_GROUP_NAME))
            {
                // Main calls this check first, so a non-administrator is stopped before any other
                // check or install step.
                throw new BootstrapperException(StringResources.CurrentUserIsNotAdmin);
            }

            Logger.Log("User is an administrator.");
        }

        internal static void EnsureSecIsCompatible()
        {
            // The database name is looked up under "database" first, then under "initial catalog".
            // A null dictionary, or blank values under both keys, fails as an unidentifiable SEC
            // version.
            Dictionary<string, string> connectionValues = Utilities.ConnectionStringToDictionary(DbConnector.GetConnectionString());

            string secDbName = null;
            if (connectionValues != null)
            {
                connectionValues.TryGetValue("database", out secDbName);
            }

            if (string.IsNullOrWhiteSpace(secDbName))
            {
                if (connectionValues != null)
                {
                    connectionValues.TryGetValue("initial catalog", out secDbName);
                }

                if (string.IsNullOrWhiteSpace(secDbName))
                {
                    Logger.Log("Cannot identify the version of SEC installed.");
                    throw new BootstrapperException(string.Format(StringResources.SECNotCompatible, StringResources.ProductName));
                }
            }

            // A database named "evtenia4" in any case is treated as incompatible; every other
            // non-blank name passes.
            if (string.Equals(secDbName, "evtenia4", StringComparison.InvariantCultureIgnoreCase))
            {
                Logger.Log("SEC installation is not compatible.");
                throw new BootstrapperException(string.Format(StringResources.SECNotCompatible, StringResources.ProductName));
            }
            else
            {
                Logger.Log("Compatible SEC installation found.");
            }
        }
    }
}
