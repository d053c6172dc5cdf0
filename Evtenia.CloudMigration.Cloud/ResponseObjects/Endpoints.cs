/*
 * JSON model for the endpoint listing: counts plus a list of items. Properties without
 * JsonProperty rely on Json.NET's case-insensitive name matching, while snake_case keys are mapped
 * explicitly.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Evtenia.CloudMigration.Cloud.ResponseObjects
{
    public class Endpoints
    {
        public int Total { get; set; }
        public int Filtered { get; set; }
        public IList<Item> Items { get; set; }
    }

    public class Item
    {
        public string Name { get; set; }
        [JsonProperty("machine_id")]
        public string MachineId { get; set; }
        public string Id { get; set; }
        public Info Info { get; set; }
        public Status Status { get; set; }
        [JsonProperty("last_registered_at")]
        public string LastRegisteredAt { get; set; }
    }

    public class Info
    {
        [JsonProperty("domain_name")]
        public string DomainName { get; set; }
    }

    public class Status
    {
        /// <summary>
        /// The JSON key itself contains a slash, so it can only be mapped through this attribute.
        /// </summary>
        [JsonProperty("alc/last_successful_update")]
        public string LastSuccessfulUpdate { get; set; }
    }
}
