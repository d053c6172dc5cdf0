namespace Evtenia.CloudMigration.Gui
{
    /// <summary>
    /// Win32 error codes the GUI compares operation results with.
    /// </summary>
    internal static class Win32ErrorCode
    {
        /// <summary>
        /// ERROR_SUCCESS: the operation completed.
        /// </summary>
        public const int ErrorSuccess = 0;
    }
}
