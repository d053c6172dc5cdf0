/*
 * Writes timestamped log lines to the console at once and keeps them in memory until Flush writes
 * them all to a new file in the machine temp folder. Log and Flush take the same lock, so entries
 * from several threads do not interleave and a flush sees a stable list. Debug messages are
 * dropped unless DebugEnabled is set. Program sets it only after the command line has been parsed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;


namespace Evtenia.CloudMigration.CommandLine
{
    [ExcludeFromCodeCoverage]
    public class Logger : ILogger
    {
        public Logger(bool debugEnabled = false)
        {
            DebugEnabled = debugEnabled;
        }

        public bool DebugEnabled { get; set; }

        public void Error(string message)
        {
            Log("ERROR", message);
        }

        public void Warning(string message)
        {
            Log("Warn", message);
        }

        public void Info(string message)
        {
            Log("info", message);
        }

        public void Debug(string message)
        {
            if (!DebugEnabled)
            {
                return;
            }

            Log("debug", message);
        }

        public void Flush()
        {
            lock (locker)
            {
                if (!logEntries.Any())
                {
                    return;
                }

                string filePath = LogFilePath();

                try
                {
                    // WriteAllLines creates or overwrites the file. Entries are cleared only after
                    // a successful write, so a failed flush keeps them for a later attempt.
                    System.IO.File.WriteAllLines(filePath, logEntries);
                    logEntries.Clear();
                }
                catch (Exception exception)
                {
                    // Error takes the lock again while this method holds it, which works because
                    // Monitor locks are reentrant. The failure message joins the kept entries and
                    // is not written to any file.
                    Error(
                        "Failed to flush log entries to " + filePath + ". Error: " + exception.Message);
                }
            }
        }

        private static string LogFilePath()
        {
            // The sortable "s" format, yyyy-MM-ddTHH:mm:ss, loses its colons and dashes and
            // becomes yyyyMMddTHHmmss, which is safe in a file name.
            string timestamp = DateTime.UtcNow.ToString("s")
                .Replace(":", string.Empty)
                .Replace("-", string.Empty);

            string fileName = "ScmtCL_" + timestamp + ".log";

            const EnvironmentVariableTarget TargetMachine = EnvironmentVariableTarget.Machine;

            // Only machine-level variables are read, not the user's. The fixed Windows folder is
            // used only when neither variable is set.
            string folder = Environment.GetEnvironmentVariable("TEMP",
                                TargetMachine)
                            ?? Environment.GetEnvironmentVariable("TMP",
                                TargetMachine)
                            ?? @"C:\Windows\Temp";

            return Path.Combine(folder, fileName);
        }

        private void Log(string level, string message)
        {
            lock (locker)
            {
                // The level is right-aligned in five characters, so "info" gets one leading space
                // and "ERROR" fills the field.
                string logEntry = string.Format("{0}Z {1,5} {2}", DateTime.UtcNow.ToString("s"), level, message);
                Console.WriteLine(logEntry);
                logEntries.Add(logEntry);
            }
        }

        private readonly List<string> logEntries = new List<string>();
        /// <summary>
        /// The lock object is static and shared by every Logger instance, while each instance keeps
        /// its own entry list.
        /// </summary>
        private static object locker = new object();
    }
}
