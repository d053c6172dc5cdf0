/*
 * Maps each ErrorCode to the message that Program logs just before it returns that code as the
 * process exit code.
 */
namespace Evtenia.CloudMigration.CommandLine
{
    public class Errors
    {
        public static string Text(ErrorCode errorCode)
        {
            switch (errorCode)
            {
            case ErrorCode.Success:
                return "Success.";
            case ErrorCode.Unexpected:
                return "Unexpected error";
            case ErrorCode.CommandLineParsingFailed:
                return "Failed to parse the command line.";
            case ErrorCode.ParameterValidationFailed:
                return "The parameter validation failed.";
            case ErrorCode.CleanupActionFailed:
                return "The cleanup action failed.";
            case ErrorCode.UnknownAction:
                return "Unknown action.";
            // A code with no case of its own, such as an integer cast to ErrorCode outside the
            // listed values, is shown by name or number. For example, 9 gives "Error: 9.".
            default:
                return string.Format("Error: {0}.", errorCode);
            }
        }
    }
}
