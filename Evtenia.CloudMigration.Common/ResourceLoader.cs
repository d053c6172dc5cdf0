using System.IO;
using System.Reflection;
using System.Resources;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Loads embedded string resources. The assembly "Evtenia.CloudMigration.Rules" or "cmtgui" is
    /// loaded by name, and the manifest resource whose logical name is exactly the
    /// <see cref="StringResource"/> member name is returned as text.
    /// </summary>
    public class ResourceLoader : IResourceLoader
    {
        /// <inheritdoc />
        /// <exception cref="MissingManifestResourceException">The assembly holds no such resource.</exception>
        public string LoadStringResource(CmtAssembly assembly, StringResource resource)
        {
            string assemblyName = assembly == CmtAssembly.Rules ? "Evtenia.CloudMigration.Rules" : assembly.ToString();

            using (Stream stream = Assembly.Load(assemblyName).GetManifestResourceStream(resource.ToString()))
            {
                if (stream == null)
                {
                    throw new MissingManifestResourceException(
                        string.Format("Resource {0} not found in assembly {1}.", resource, assemblyName));
                }

                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
