/*
 * Logging for the bootstrapper. LogDefines resolves the log directory once, trying machine-level
 * TEMP, then machine-level TMP, then the user's temp path, and it holds the log file names.
 * Logger.Log appends a timestamped line to the setup log in that directory. Each call opens and
 * closes the file, and permission or I/O errors are swallowed so they do not stop setup.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Evtenia.CloudMigration.InstallBootstrapper
{
    static class LogDefines
    {
        /// <summary>
        /// Computed once by the static initializer, so later changes to the environment variables
        /// do not move the log.
        /// </summary>
        public static readonly string ResolvedLogDirectory = GetLogDir();
        public static string LogDirectory { get { return ResolvedLogDirectory; } }
        public static string DbInstallLog { get { return "scmt-dbinstall.log"; } }
        public static string DbUnInstallLog { get { return "scmt-dbuninstall.log"; } }
        public static string InstallLog { get { return "scmt-install.log"; } }
        public static string UninstallLog { get { return "scmt-uninstall.log"; } }
        public static string SetupLog { get { return "scmt-setup.log"; } }

        /// <summary>
        /// get temporary directory from {TEMP:TMP:user}
        /// </summary>
        /// <returns></returns>
        private static string GetLogDir()
        {
            // get %TEMP%
            string logDir = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine);
            // Machine-level variables are read rather than the process's own, so every run writes
            // to the same folder when TEMP is set machine-wide.
            if (!String.IsNullOrEmpty(logDir))
            {
                return logDir;
            }

            // get %TMP%
            logDir = Environment.GetEnvironmentVariable("TMP", EnvironmentVariableTarget.Machine);
            if (!String.IsNullOrEmpty(logDir))
            {
                return logDir;
            }

            return System.IO.Path.GetTempPath();
        }
    }

    /// <summary>
    /// Bootstrapper logger.
    /// </summary>
    public static class Logger
    {
        public static void Log(string message)
        {
            // The path is built by joining the resolved directory and the setup log name with a
            // backslash.
            string logFile = LogDefines.LogDirectory + "\\" + LogDefines.SetupLog;
            try
            {
                if (!File.Exists(logFile))
                {
                    using (StreamWriter logWriter = File.CreateText(logFile))
                    {
                        // DateTime.Now is formatted with the current culture, so the timestamp
                        // layout follows the machine's regional settings.
                        logWriter.WriteLine(DateTime.Now + " -- " + message);
                    }
                }
                else
                {
                    using (StreamWriter logWriter = File.AppendText(logFile))
                    {
                        logWriter.WriteLine(DateTime.Now + " -- " + message);
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Cannot write to file system.
            }
            catch (IOException)
            {
                // The log file is locked or its folder is missing.
            }
        }
    }
}
