namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Content of one persisted data entry with its version and checksum.
    /// Version and checksum are empty strings when not given.
    /// </summary>
    public class PersistedContents
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PersistedContents"/> class without version and checksum.
        /// </summary>
        /// <param name="content">Persisted content</param>
        public PersistedContents(string content)
            : this(content, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PersistedContents"/> class.
        /// </summary>
        /// <param name="content">Persisted content</param>
        /// <param name="version">Version of the content</param>
        /// <param name="checksum">Checksum of the content</param>
        public PersistedContents(string content, string version, string checksum)
        {
            this.Content = content;
            this.Version = version;
            this.Checksum = checksum;
        }

        /// <summary>Gets the content.</summary>
        public string Content { get; }

        /// <summary>Gets the version.</summary>
        public string Version { get; }

        /// <summary>Gets the checksum.</summary>
        public string Checksum { get; }
    }
}
