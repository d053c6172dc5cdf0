/*
 * JSON model for the current licenses. Quota, ExpiresOn and Expired are nullable so
 * LicenceDataDownloader can tell a missing field from a zero or false value.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Evtenia.CloudMigration.Cloud.ResponseObjects
{
    public class LicensesCurrent
    {
        public IList<License> Licenses { get; set; }
    }

    public class License
    {
        public string Id { get; set; }
        [JsonProperty("license_code")]
        public string LicenseCode { get; set; }
        public int? Quota { get; set; }
        [JsonProperty("license_type")]
        public string LicenseType { get; set; }
        [JsonProperty("expires_on")]
        public long? ExpiresOn { get; set; }
        public bool? Expired { get; set; }
    }
}
