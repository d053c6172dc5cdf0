namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Interface to a util which loads embedded resource strings
    /// </summary>
    public interface IResourceLoader
    {
        /// <summary>
        /// Load a string resource from a given assembly
        /// </summary>
        /// <param name="assembly">Assembly from which the resource needs to be loaded</param>
        /// <param name="resource">Resource to load</param>
        /// <returns>String resource as text</returns>
        string LoadStringResource(CmtAssembly assembly, StringResource resource);
    }
}
