namespace Evtenia.CloudMigration.Coordinator
{
    /// <summary>
    /// The state of the bootstrapper.
    /// </summary>
    public enum BootstrapperState
    {
        /// <summary>
        /// Unknown state.
        /// </summary>
        Unknown,

        /// <summary>
        /// Bootstrapper has not been downloaded.
        /// </summary>
        NotDownloaded,

        /// <summary>
        /// Bootstrapper has been dowloaded and has the stated required version.
        /// </summary>
        LatestVersionDownloaded,

        /// <summary>
        /// Bootstrapper has been downloaded but it's version has not been established (e.g. no metadata.json available)
        /// </summary>
        UnknownVersionDownloaded,

		/// <summary>
		/// Bootstrapper has not been signed
		/// </summary>
		NotSigned
    }
}
