using Evtenia.CloudMigration.Common;
using System;

namespace Evtenia.CloudMigration.Coordinator
{
    /// <summary>
    /// Holds the text of the installer launch script and the options passed to the installer, built
    /// once from the custom parameters set in the console.
    /// </summary>
    public class RunCloudInstallerBuilder : IRunCloudInstallerBuilder
    {
        /// <summary>
        /// Built on each read, so the script always carries the current Parameters in place of the
        /// placeholder.
        /// </summary>
        public string Text { get{    return _baseText.Replace(_placeholder, Parameters); } }
        public Boolean DangerousParametersDetected { get; private set; }
        /// <summary>
        /// Default options, kept unless debug mode is on, in which case the custom parameters
        /// replace them.
        /// </summary>
        public String Parameters { get; private set; } = "--quiet --secmigration";

        private const string _placeholder = "[PLACEHOLDER]";
        /// <summary>
        /// The script exits with code 0 without starting the installer when the Windows major
        /// version is below 6, or is 6 with minor 0.
        /// </summary>
        private string _baseText = "setlocal\r\n" +
                                   "For /f \"tokens=2 delims=[]\" %%G in ('ver') Do (set _version=%%G)\r\n" +
                                   "For /f \"tokens=2,3,4 delims=. \" %%G in ('echo %_version%') Do (set _major=%%G& set _minor=%%H& set _build=%%I)\r\n" +
                                   "\r\n" +
                                   "IF %_major% EQU 6 (\r\n" +
                                   "    IF %_minor% EQU 0 (\r\n" +
                                   "        Exit /B 0 \r\n" +
                                   "    )\r\n" +
                                   ")\r\n" +
                                   "\r\n" +
                                   "IF %_major% LSS 6 (\r\n" +
                                   "    Exit /B 0 \r\n" +
                                   ")\r\n" +
                                    "\r\n"+
                                   "start \"Migrating...\" \"%~dp0\\EvteniaSetup.exe\" [PLACEHOLDER]";

        /// <summary>
        /// Constructor reads user-specified Evtenia installation parameters from the SEC registry.
        /// </summary>
        /// <param name="environment"></param>
        public RunCloudInstallerBuilder(ISystemEnvironment environment)
        {
            // Parameters and DangerousParametersDetected are fixed here and never change after
            // construction.
            UpdateParametersFromRegistry(environment);
        }

        /// <summary>
        /// Parameters read from the SEC registry
        /// </summary>
        /// <param name="environment"></param>
        private void UpdateParametersFromRegistry(ISystemEnvironment environment)
        {
            // Leading blanks are trimmed so that a value of only blanks counts as empty below.
            var customParams = environment.GetCentralInstallerCustomParameters().TrimStart();
            // These characters, line breaks included, separate or redirect commands in a batch
            // script, so they are only flagged, never removed.
            if (customParams.IndexOfAny(new[] { '&', '<', '>', '|', '\r', '\n' }) != -1)
            {
                // The flag is set whether or not debug mode later keeps the parameters.
                DangerousParametersDetected = true;
            }

            // If the install option is enabled to show debug console then pass no install options so that the "sdscli --help" command will main
            if (environment.CentralInstallerDebugMode())
            {
               // Overrite the parameters with whatever user has specified in SEC
               Parameters = customParams;
            }
            else
            {
                // Without this check an empty custom value would add a trailing space to the
                // defaults.
                if (customParams != String.Empty)
                {
                    // Example: custom value "--foo" gives "--quiet --secmigration --foo".
                    Parameters += " " + customParams;
                }
            }
        }
    }
}
