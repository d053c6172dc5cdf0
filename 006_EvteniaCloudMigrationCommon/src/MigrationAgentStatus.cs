using System;
using System.Data.Linq.Mapping;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Row of the table CloudMigration210.MigrationAgentStatus: the status the migration agent
    /// reported for one computer (a <see cref="MigrationAgentError"/> value) and the rollout
    /// (migration job) it belongs to.
    /// </summary>
    [Table(Name = "CloudMigration210.MigrationAgentStatus")]
    public class MigrationAgentStatus
    {
        /// <summary>Gets or sets the computer id.</summary>
        [Column(DbType = "Int NOT NULL", IsPrimaryKey = true)]
        public int ComputerID { get; set; }

        /// <summary>Gets or sets the status (<see cref="MigrationAgentError"/> value).</summary>
        [Column(DbType = "Int NOT NULL")]
        public int Status { get; set; }

        /// <summary>Gets or sets the rollout (migration job id).</summary>
        [Column(DbType = "Int NOT NULL")]
        public int Rollout { get; set; }

        /// <summary>Gets or sets the time of the last update.</summary>
        [Column(DbType = "DateTime NOT NULL")]
        public DateTime LastUpdated { get; set; }

        /// <summary>Gets or sets the time of the insertion.</summary>
        [Column(DbType = "DateTime NOT NULL")]
        public DateTime InsertedAt { get; set; }
    }
}
