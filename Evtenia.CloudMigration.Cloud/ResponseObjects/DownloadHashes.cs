/*
 * JSON model for installer hashes, grouped under hashes into a home section with a Mac value and a
 * business section with Windows, Windows thin installer and Mac values.
 */
using Newtonsoft.Json;

namespace Evtenia.CloudMigration.Cloud.ResponseObjects
{
    public class DownloadHashes
    {
        public Hashes Hashes { get; set; }
    }

    public class Hashes
    {
        public Home Home { get; set; }
        public Business Business { get; set; }
    }

    public class Home
    {
        public string Mac { get; set; }
    }

    public class Business
    {
        public string Windows { get; set; }
        [JsonProperty("windows_thin_installer")]
        public string WindowsThinInstaller { get; set; }
        public string Mac { get; set; }
    }
}
