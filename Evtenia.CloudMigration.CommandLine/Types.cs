/*
 * Declares the exit codes, the actions and the interfaces Program relies on, so the factory,
 * parameters and logger can be swapped in MainImpl.
 */
using System.Collections.Generic;
using Evtenia.CloudMigration.Coordinator;

namespace Evtenia.CloudMigration.CommandLine
{

    /// <summary>
    /// These numeric values become the process exit codes, with 0 for success, so renumbering them
    /// changes what callers of the tool see.
    /// </summary>
    public enum ErrorCode : int
    {
        Success = 0,
        Unexpected = 1,
        CommandLineParsingFailed = 2,
        ParameterValidationFailed = 3,
        UnknownAction = 4,
        CleanupActionFailed = 5
    }

    public enum Actions
    {
        /// <summary>
        /// None is the default in Parameters and always fails validation.
        /// </summary>
        None,
        Cleanup
    }

    public interface IObjectFactory
    {
        ILogger Logger { get; }
        IParameters CreateParameters();
        ICidUpdater CreateCidUpdater();
    }

    public interface IParameters
    {
        Actions TheAction { get; }

        bool DebugEnabled { get; }

        void Parse(IEnumerable<string> commandLineQualifiers);

        bool Validate(ILogger logger);
    }

    public interface ILogger
    {
        bool DebugEnabled { get; set; }

        void Error(string message);

        void Warning(string message);

        void Info(string message);
        void Debug(string message);
        void Flush();
    }
}
