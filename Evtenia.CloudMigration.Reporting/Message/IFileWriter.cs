/*
 * Writes one report message to a file, tagged with a WinApiWrapper message type.
 */
namespace Evtenia.CloudMigration.Reporting.Message
{
    public interface IFileWriter
    {
        void WriteMessagesToFile(string message, WinApiWrapper.WinApiWrapper.MessageType messageType);
    }
}
