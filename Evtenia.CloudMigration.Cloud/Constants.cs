namespace Evtenia.CloudMigration.Cloud
{
    internal static class Constants
    {
        // Downloaded features.json will use these values
        internal const string FeatureExpired = "expired";
        internal const string FeatureValid = "valid";

        // downloaded result will use these values
        internal const string FeatureCode = "feature_code";
        /// <summary>
        /// This name uses camelCase, unlike the snake_case code key above.
        /// </summary>
        internal const string CentralCustomerFeatureCodeName = "featureCode";
        internal const string GeneratedFromLicenseId = "generatedFromLicenseId";
    }
}
