using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Globalization;
using System.Linq;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Row of the view CloudMigration210.vSecEndpoint: one endpoint managed by this SEC, with one
    /// column per <see cref="ISecEndpoint"/> member. The list members are read from text columns
    /// holding comma-separated int values ("1,3,5"): InstalledFeatures and ActiveFeatures hold
    /// <see cref="EndpointFeature"/> values, ServerRoles holds <see cref="ServerRole"/> values.
    /// MigrationState holds the int value of <see cref="EndpointMigrationState"/>.
    /// </summary>
    [Table(Name = "CloudMigration210.vSecEndpoint")]
    public class SecEndpoint : ISecEndpoint
    {
        /// <inheritdoc />
        [Column(DbType = "Int NOT NULL", IsPrimaryKey = true)]
        public int ComputerId { get; set; }

        /// <inheritdoc />
        [Column]
        public string Name { get; set; }

        /// <inheritdoc />
        [Column]
        public string DomainName { get; set; }

        /// <inheritdoc />
        [Column]
        public string Description { get; set; }

        /// <inheritdoc />
        [Column]
        public string DnsName { get; set; }

        /// <inheritdoc />
        [Column]
        public string Ip4Address { get; set; }

        /// <inheritdoc />
        [Column(DbType = "Int NOT NULL")]
        public int OperatingSystemCode { get; set; }

        /// <inheritdoc />
        [Column(DbType = "Int NOT NULL")]
        public int PlatformCode { get; set; }

        /// <inheritdoc />
        [Column]
        public string ServicePack { get; set; }

        /// <inheritdoc />
        [Column]
        public string IdentityTag { get; set; }

        /// <inheritdoc />
        [Column]
        public string IdentityTagForMigration { get; set; }

        /// <inheritdoc />
        [Column(DbType = "DateTime NOT NULL")]
        public DateTime LastMessageTime { get; set; }

        /// <inheritdoc />
        [Column]
        public string LastLoggedOnUser { get; set; }

        /// <inheritdoc />
        [Column]
        public string RmsAddress { get; set; }

        /// <inheritdoc />
        [Column]
        public string SavVersion { get; set; }

        /// <inheritdoc />
        [Column]
        public string SavLine { get; set; }

        /// <inheritdoc />
        [Column(DbType = "Bit NOT NULL")]
        public bool IsAdSyncAutoProtected { get; set; }

        /// <inheritdoc />
        [Column(DbType = "Int NOT NULL")]
        public int GroupId { get; set; }

        /// <inheritdoc />
        [Column]
        public string GroupPath { get; set; }

        /// <summary>Gets or sets the installed features column text (comma-separated feature numbers).</summary>
        [Column(Name = "InstalledFeatures")]
        public string InstalledFeatureList { get; set; }

        /// <summary>Gets or sets the enabled features column text (comma-separated feature numbers).</summary>
        [Column(Name = "ActiveFeatures")]
        public string ActiveFeatureList { get; set; }

        /// <summary>Gets or sets the server roles column text (comma-separated server role numbers).</summary>
        [Column(Name = "ServerRoles")]
        public string ServerRoleList { get; set; }

        /// <inheritdoc />
        public List<EndpointFeature> InstalledFeatures => ParseIntList(this.InstalledFeatureList).Select(x => (EndpointFeature)x).ToList();

        /// <inheritdoc />
        public List<EndpointFeature> ActiveFeatures => ParseIntList(this.ActiveFeatureList).Select(x => (EndpointFeature)x).ToList();

        /// <inheritdoc />
        public List<ServerRole> ServerRoles => ParseIntList(this.ServerRoleList).Select(x => (ServerRole)x).ToList();

        /// <inheritdoc />
        [Column(DbType = "Bit NOT NULL")]
        public bool PrimaryUpdateLocationIsUncPath { get; set; }

        /// <inheritdoc />
        [Column]
        public string PrimaryUpdateLocation { get; set; }

        /// <inheritdoc />
        [Column(DbType = "Bit NOT NULL")]
        public bool ExcludedByAdministrator { get; set; }

        /// <inheritdoc />
        [Column]
        public string ExclusionReason { get; set; }

        /// <inheritdoc />
        [Column(DbType = "Int NOT NULL")]
        public EndpointMigrationState MigrationState { get; set; }

        /// <inheritdoc />
        [Column(DbType = "DateTime NOT NULL")]
        public DateTime MigrationStateTimestamp { get; set; }

        /// <inheritdoc />
        [Column(DbType = "NVarChar(MAX) NOT NULL")]
        public string MigrationErrors { get; set; } = string.Empty;

        /// <inheritdoc />
        [Column(DbType = "Bit NOT NULL")]
        public bool InCurrentSubestate { get; set; }

        /// <summary>
        /// Reads a comma-separated list of ints; blank entries are skipped, null gives an empty list.
        /// </summary>
        private static IEnumerable<int> ParseIntList(string text)
        {
            return (text ?? string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => int.Parse(x.Trim(), CultureInfo.InvariantCulture));
        }
    }
}
