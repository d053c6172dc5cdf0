namespace Evtenia.CloudMigration.Cloud
{
    /// <summary>
    /// A feature read from Central, either from the customer's own features or from the general
    /// catalogue of available features.
    /// </summary>
    internal class CloudFeature
    {
        public FeatureAvailability Availability { get; set; }
        public string FeatureCode { get; set; }
        public bool IsExpired { get; set; }
        public bool IsValid { get; set; }
    }

    /// <summary>
    /// Assumed features come from the catalogue and carry no real expiry or validity data.
    /// </summary>
    internal enum FeatureAvailability
    {
        DirectlyRetrieved,
        Assumed
    }
}
