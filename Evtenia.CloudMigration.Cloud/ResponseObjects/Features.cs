/*
 * JSON models for the feature endpoints. FeaturesAvailable pairs a feature code with license
 * codes, and FeaturesCurrent holds Feature entries, whose booleans deserialize as false when
 * missing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Evtenia.CloudMigration.Cloud.ResponseObjects
{
    public class FeaturesAvailable
    {
        [JsonProperty("feature_code")]
        public string FeatureCode { get; set; }

        [JsonProperty("license_codes")]
        public IList<string> LicenseCodes { get; set; }
    }

    public class FeaturesCurrent
    {
        public IList<Feature> Features { get; set; }
    }

    public class Feature
    {
        public string FeatureCode { get; set; }
        public string GeneratedFromLicenseId { get; set; }
        public bool Expired { get; set; }
        public bool Valid { get; set; }
    }
}
