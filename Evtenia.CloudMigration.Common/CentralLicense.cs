using System;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// A license of the customer in Central.
    /// </summary>
    public class CentralLicense
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CentralLicense"/> class.
        /// </summary>
        /// <param name="id">License id</param>
        /// <param name="licenseType">License type</param>
        /// <param name="licenseCode">License code</param>
        /// <param name="quota">Quota</param>
        /// <param name="expired">Whether the license has expired</param>
        /// <param name="expiresOn">Expiry time (UTC)</param>
        public CentralLicense(string id, string licenseType, string licenseCode, int quota, bool expired, DateTime expiresOn)
        {
            this.Id = id;
            this.LicenseType = licenseType;
            this.LicenseCode = licenseCode;
            this.Quota = quota;
            this.Expired = expired;
            this.ExpiresOn = expiresOn;
        }

        /// <summary>Gets the license id.</summary>
        public string Id { get; }

        /// <summary>Gets the license type.</summary>
        public string LicenseType { get; }

        /// <summary>Gets the license code.</summary>
        public string LicenseCode { get; }

        /// <summary>Gets the quota.</summary>
        public int Quota { get; }

        /// <summary>Gets a value indicating whether the license has expired.</summary>
        public bool Expired { get; }

        /// <summary>Gets the expiry time (UTC).</summary>
        public DateTime ExpiresOn { get; }
    }
}
