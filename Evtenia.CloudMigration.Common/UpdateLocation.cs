/*
 * Holds a path with a host name, domain name and IP address; the constructor stores the values as
 * given, without checks, and they cannot be changed afterwards.
 */
namespace Evtenia.CloudMigration.Common
{
    public class UpdateLocation
    {
        public UpdateLocation(string path, string sumHostName, string sumDomainName, string sumIpAddress)
        {
            this.SumIpAddress = sumIpAddress;
            this.SumDomainName = sumDomainName;
            this.SumHostName = sumHostName;
            this.Path = path;
        }

        public string Path { get; }
        public string SumHostName { get; }
        public string SumDomainName { get; }

        public string SumIpAddress { get; }
    }
}
