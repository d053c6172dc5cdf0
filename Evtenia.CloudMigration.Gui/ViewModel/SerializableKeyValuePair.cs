namespace Evtenia.CloudMigration.Gui.ViewModel
{
    /// <summary>
    /// Used to hold key/value pair information
    /// </summary>
    [System.Serializable]
    public class SerializableKeyValuePair
    {
        #region Public Members

        /// <summary>
        /// Stores the key
        /// </summary>
        public string Key;

        /// <summary>
        /// Stores the value
        /// </summary>
        public string Value;
        #endregion
    }
}
