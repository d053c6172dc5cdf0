/*
 * Reads the action and the debug switch from command-line qualifiers, then checks that an action
 * was chosen.
 */
using System;
using System.Collections.Generic;

using Evtenia.CloudMigration.Coordinator;

namespace Evtenia.CloudMigration.CommandLine
{
    internal class Parameters : IParameters
    {
        public Parameters()
        {
            DebugEnabled = false;
            TheAction = TheActionDefault;
        }

        public Actions TheAction { get; private set; }
        
        public bool DebugEnabled { get; set; }

        public void Parse(IEnumerable<string> commandLineQualifiers)
        {
            foreach (string qualifier in commandLineQualifiers)
            {
                Actions action;
                // The prefix match ignores case and the remainder is parsed as an enum name
                // ignoring case, so "-action=cleanup" selects Cleanup. An unrecognised name leaves
                // the earlier action in place, and a later valid qualifier overrides an earlier
                // one.
                if (qualifier.StartsWith(TheActionPrefix, StringComparison.InvariantCultureIgnoreCase)
                    && Enum.TryParse(qualifier.Substring(TheActionPrefix.Length), true, out action))
                {
                    TheAction = action;
                }

                // Any qualifier that starts with -Debug turns debugging on, including longer ones
                // such as "-Debugger". No qualifier turns it off.
                if (qualifier.StartsWith(TheDebugPrefix, StringComparison.InvariantCultureIgnoreCase))
                {
                    DebugEnabled = true;
                }
            }
        }

        public bool Validate(ILogger logger)
        {
            logger.Debug("Validating the parameter values...");

            // None is the default, so validation fails whenever no -Action qualifier was parsed
            // successfully.
            if (TheAction == Actions.None)
            {
                logger.Error("Action must be specified explicitly (qualifier -Action).");
                return false;
            }

            return true;
        }

        private const string TheActionPrefix = "-Action=";
        private const string TheDebugPrefix = "-Debug";
        private const Actions TheActionDefault = Actions.None;
    }
}
