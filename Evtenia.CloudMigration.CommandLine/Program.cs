/*
 * Runs the command-line tool: it parses and validates the parameters, runs the cleanup through the
 * CID updater, and returns an ErrorCode value as the exit code. Main builds the real factory and
 * turns any exception that escapes into Unexpected. MainImpl takes the factory as an argument so
 * other implementations can be supplied. Every return path in MainImpl logs its outcome and
 * flushes the logger to a file.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Evtenia.CloudMigration.Coordinator;


namespace Evtenia.CloudMigration.CommandLine
{
    public class Program
    {
        [ExcludeFromCodeCoverage]
        public static int Main(string[] args)
        {
            try
            {
                ObjectFactory factory = new ObjectFactory();
                return MainImpl(args, factory);
            }
            catch(Exception exception)
            {
                // This path writes to the console only. Nothing is flushed to a log file.
                Console.WriteLine("Unexpected error: " + exception);
                return (int)ErrorCode.Unexpected;
            }
        }

        public static int MainImpl(string[] args, IObjectFactory factory)
        {
            IParameters parameters = factory.CreateParameters();

            string commandLineParsingError = string.Empty;
            try
            {
                parameters.Parse(args);
            }
            catch (Exception exception)
            {
                // The exception text only marks the failure and is never logged, so the log shows
                // just the generic parsing message.
                commandLineParsingError = exception.ToString();
            }

            // This must come after Parse and before Validate, whose Debug message appears only
            // when -Debug was given.
            factory.Logger.DebugEnabled = parameters.DebugEnabled;

            if (commandLineParsingError.Length > 0)
            {
                return LogAndReturnErrorCode(factory.Logger, ErrorCode.CommandLineParsingFailed);
            }

            if(!parameters.Validate(factory.Logger))
            {
                return LogAndReturnErrorCode(factory.Logger, ErrorCode.ParameterValidationFailed);
            }

            // Validation has already rejected None, so this catches any other non-Cleanup value.
            // For example, "-Action=5" parses as an undefined Actions value and ends here.
            if (parameters.TheAction != Actions.Cleanup)
            {
                return LogAndReturnErrorCode(factory.Logger, ErrorCode.UnknownAction);
            }

            try
            {
                factory.Logger.Info("Initiating clean up action...");
                ICidUpdater cidUpdater = factory.CreateCidUpdater();

                if (!CleanupActionImpl(factory.Logger, cidUpdater))
                {
                    return LogAndReturnErrorCode(factory.Logger, ErrorCode.CleanupActionFailed);
                }
            }
            catch(Exception exception)
            {
                // Reached when, for example, CreateCidUpdater throws. Exceptions from the cleanup
                // itself are caught inside CleanupActionImpl, so they return false instead.
                factory.Logger.Error(exception.ToString());
                return LogAndReturnErrorCode(factory.Logger, ErrorCode.CleanupActionFailed);
            }

            factory.Logger.Info("Success.");
            factory.Logger.Flush();
            return (int)ErrorCode.Success;
        }

        public static int LogAndReturnErrorCode(ILogger logger, ErrorCode errorCode)
        {
            logger.Error(Errors.Text(errorCode));
            logger.Flush();
            return (int)errorCode;
        }

        /// <summary>
        /// Turns an exception from the cleanup into false and logs only its message. The caller
        /// then maps false to CleanupActionFailed.
        /// </summary>
        public static bool CleanupActionImpl(ILogger logger, ICidUpdater cidUpdater)
        {
            logger.Debug("Cleaning up CIDs");
            try
            {
                cidUpdater.CleanUpCidLocations();
            }
            catch(Exception exception)
            {
                logger.Error("Failed to clean up CIDs with error: " + exception.Message + ".");
                return false;
            }

            logger.Info("All CIDs have been cleaned up successfully.");
            return true;
        }
    }
}
