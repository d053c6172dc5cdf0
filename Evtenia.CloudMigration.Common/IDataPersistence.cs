namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Interface to load and save persisted data
    /// </summary>
    public interface IDataPersistence
    {
        /// <summary>
        /// Load object from Database
        /// </summary>
        /// <param name="persistedDataType">Type of persisted data</param>
        /// <param name="databaseKey">Optional argument to specify key used by Database proc if not default</param>
        /// <returns>An instance of the loaded object or null if the load fails</returns>
        PersistedContents LoadPersistedData(PersistedDataType persistedDataType, string databaseKey = null);

        /// <summary>
        /// Save an object to the Database
        /// </summary>
        /// <param name="persistedDataType">Type of persisted data</param>
        /// <param name="contents">Contents to save</param>
        /// <param name="databaseKey">Optional argument to specify key used by Database proc if not default</param>
        void SavePersistedData(PersistedDataType persistedDataType, PersistedContents contents, string databaseKey = null);

        /// <summary>
        /// Whether the local SEC database is accessible.
        /// </summary>
        bool DatabaseAccessible();
    }
}
