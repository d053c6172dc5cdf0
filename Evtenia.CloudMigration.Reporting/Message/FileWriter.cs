/*
 * Appends one timestamped line per call to a feedback log file under the machine-wide common
 * application data folder, labelled as a request, response or error. A per-instance lock
 * serializes the writes. Any exception raised while writing is logged as a warning and swallowed,
 * so callers such as the submission loop never see a file failure.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using log4net;
using Evtenia.CloudMigration.Reporting.WinApiWrapper;

namespace Evtenia.CloudMigration.Reporting.Message
{
    [ExcludeFromCodeCoverage]
    public class FileWriter : IFileWriter
    {
        /// <summary>
        /// Guards the whole check-then-create-or-append sequence. Two threads sharing this instance
        /// therefore cannot both find the file missing and race to create it, and their lines
        /// cannot interleave.
        /// </summary>
        private readonly object locker = new object();

        public void WriteMessagesToFile(string message, WinApiWrapper.WinApiWrapper.MessageType messageType)
        {
            ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            try
            {
                lock (locker)
                {
                    // The folder path is appended as a fixed suffix. File.CreateText does not
                    // create missing directories, so an absent Logs folder ends in the catch
                    // below.
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Evtenia\Cloud Migration Tool\Logs\CloudMigrationFeedback.log";
                    if (!File.Exists(path))
                    {
                        using (StreamWriter sw = File.CreateText(path))
                        {
                            switch (messageType)
                            {
                                case WinApiWrapper.WinApiWrapper.MessageType.Request:
                                    // Labels are padded to the same width so the message column
                                    // lines up across REQUEST, RESPONSE and ERROR lines.
                                    sw.WriteLine($"{DateTime.Now} -- REQUEST  -- {message}");
                                    break;
                                case WinApiWrapper.WinApiWrapper.MessageType.Response:
                                    sw.WriteLine($"{DateTime.Now} -- RESPONSE -- {message}");
                                    break;
                                case WinApiWrapper.WinApiWrapper.MessageType.Error:
                                    sw.WriteLine($"{DateTime.Now} -- ERROR    -- {message}");
                                    break;
                                // An unrecognised type writes nothing, but on the create branch
                                // the new empty file is still left behind.
                                default:
                                    break;
                            }
                        }
                    }
                    else
                    {
                        using (StreamWriter sw = File.AppendText(path))
                        {
                            switch (messageType)
                            {
                                case WinApiWrapper.WinApiWrapper.MessageType.Request:
                                    sw.WriteLine($"{DateTime.Now} -- REQUEST  -- {message}");
                                    break;
                                case WinApiWrapper.WinApiWrapper.MessageType.Response:
                                    sw.WriteLine($"{DateTime.Now} -- RESPONSE -- {message}");
                                    break;
                                case WinApiWrapper.WinApiWrapper.MessageType.Error:
                                    sw.WriteLine($"{DateTime.Now} -- ERROR    -- {message}");
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn("Exception occurred while writing the feedback records to file. Exception message: " + ex.Message);
            }
        }
    }
}
