/*
 * Checks two jobs that read and write endpoint migration states through EndpointDataProviderSec on
 * a private TdsServer seeded from seed.json. The first matches cloud endpoints to managed
 * computers and moves them to their cloud state. The second counts endpoints by state for the
 * status feedback message. The constructor points the fixture's DatabaseConnectionMtc setting at
 * the private server, so coordinators created during a test use it too. Dispose restores the
 * shared connection string before stopping the server, and xUnit builds a new instance, and so a
 * new server, for every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Coordinator;
using Evtenia.CloudMigration.Reporting.Database;
using Evtenia.CloudMigration.Reporting.Message;
using Evtenia.CloudMigration.Sec;
using SqlServerStandIn;
using Xunit;

namespace Evtenia.CloudMigration.Tests
{
    /// <summary>
    /// Runs on a database of its own (a second SQL stand-in), so the states it sets touch no other test.
    /// </summary>
    [Collection(StandInCollection.Name)]
    public class MigrationStatusTests : IDisposable
    {
        private readonly StandInFixture fixture;
        private readonly TdsServer sql = new TdsServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json"));
        private readonly EndpointDataProviderSec provider;
        private readonly DatabaseAccessConfiguration database;

        public MigrationStatusTests(StandInFixture fixture)
        {
            this.fixture = fixture;
            // The value returned by sql.Start goes after the comma in Data Source, which is where
            // SQL Server connection strings take the port.
            string connectionString = "User ID=cmt;Password=StandIn#2024;Data Source=127.0.0.1," + sql.Start() + ";Encrypt=False";
            fixture.SetValue(StandInFixture.ToolsKey, "DatabaseConnectionMtc", connectionString);
            database = new DatabaseAccessConfiguration(connectionString, 0, 0);
            provider = new EndpointDataProviderSec(Environment.MachineName, database);
            provider.InitializeActiveSubEstate();
        }

        public void Dispose()
        {
            fixture.SetValue(StandInFixture.ToolsKey, "DatabaseConnectionMtc", fixture.ConnectionString);
            provider.Dispose();
            sql.Stop();
        }

        /// <summary>
        /// Keys the managed endpoints (Item1 of the result) by ComputerId so that tests can pick
        /// seeded computers by number.
        /// </summary>
        private Dictionary<int, SecEndpoint> SecEndpoints() => provider.GetAllManagedEndpoints().Item1.ToDictionary(x => x.ComputerId);

        /// <summary>
        /// Sets only the tag, name, domain and the update and registration times; every other field
        /// is empty, zero, Unknown or DateTime.MinValue.
        /// </summary>
        private static CloudEndpoint Cloud(string tag, string name, string domain, DateTime updated, DateTime registered) =>
            new CloudEndpoint(0, name, domain, "", "", "", PlatformGroup.Unknown, "", tag, "", DateTime.MinValue, "", updated, registered);

        [Fact]
        public void CloudEndpointsMatchByTagOrNameAndMoveSecComputersToTheirCloudState()
        {
            var coordinator = (MigrationCoordinator)fixture.CreateCoordinator(0);
            Dictionary<int, SecEndpoint> sec = SecEndpoints();
            DateTime now = DateTime.UtcNow, longAgo = now.AddDays(-30);
            // Computer 6 enters a migration just before the sync, so its cloud entry, registered
            // thirty days earlier, predates this attempt.
            provider.StartMigration("sync", new[] { 6 });
            // Computer 1 matches by tag despite a different name. Computer 2 has no tag and
            // matches by name and domain. Computers 3 and 6 match by tag, with an old registration
            // and no update. Computer 4 has no entry.
            var cloud = new List<CloudEndpoint>
            {
                Cloud(sec[1].IdentityTag, "other", "other", now, now.AddHours(-1)),
                Cloud("", "ws-002", "evtenia", DateTime.MinValue, now),
                Cloud(sec[3].IdentityTag, "", "", DateTime.MinValue, longAgo),
                Cloud(sec[6].IdentityTag, "", "", DateTime.MinValue, longAgo)
            };

            // Called with every managed endpoint, it returns false here. Given computer 6 alone
            // against the same cloud list, it returns true below.
            Assert.False(coordinator.UpdateMigrationStatusFromCloud(SecEndpoints().Values, cloud));

            sec = SecEndpoints();
            // An updated entry gives Migrated, a registration without an update gives Migrating,
            // and an old registration without an update gives MigratedWithErrors. Computer 4, with
            // no cloud entry, stays NotMigrating.
            Assert.Equal(EndpointMigrationState.Migrated, sec[1].MigrationState);
            Assert.Equal(EndpointMigrationState.Migrating, sec[2].MigrationState);
            Assert.Equal(EndpointMigrationState.MigratedWithErrors, sec[3].MigrationState);
            Assert.Equal(EndpointMigrationState.NotMigrating, sec[4].MigrationState);
            // Just made pending: the cloud's older failure is not taken as this attempt's.
            Assert.Equal(EndpointMigrationState.Pending, sec[6].MigrationState);
            Assert.True(coordinator.UpdateMigrationStatusFromCloud(new[] { sec[6] }, cloud));
        }

        [Fact]
        public void StatusFeedbackCountsTheEndpointsByState()
        {
            Dictionary<int, SecEndpoint> sec = SecEndpoints();
            // Computer 1 is put in the cloud, 2 in cloud error and 4 in pending through a new
            // migration; computer 3 gets an unfixable rule below, so it counts as not ready.
            provider.SetInCloudState(new List<int> { 1 }, EndpointMatchingRule.ByIdentityTag);
            provider.SetCloudErrorState(new List<int> { 2 }, EndpointMatchingRule.ByIdentityTag);
            provider.StartMigration("feedback", new[] { 4 });
            var notReady = new List<RuleDescriptor> { new RuleDescriptor(RuleSet.UnsupportedOperatingSystems, "os", 1, "os", RuleSeverity.Unfixable) };
            var endpoints = SecEndpoints().Values.Where(x => x.ComputerId <= 4).Select(x => new Endpoint
            {
                Sec = x,
                MigrationAbility = new MigrationAbility(x.ComputerId == 3 ? notReady : new List<RuleDescriptor>())
            }).ToList();
            // Every endpoint gets a current last-message time, and the expected message has 0
            // dormant.
            endpoints.ForEach(x => x.Sec.LastMessageTime = DateTime.UtcNow);

            // The collector reads the states through the provider and a DataPersistence on the
            // same database. The message creator writes the counts as a slash-separated path after
            // "/st/" and the feed version.
            DataCollection data = new DataCollector(endpoints, provider, new DataPersistence(database), new ConfigurationOptions(), "", "").CollectData();

            // In cloud 2 (one deleted since), cloud errors 1, critical 0, ready 0, not ready 1, unmanaged 1,
            // investigation 0, migrating 0, pending 1, dormant 0, deleted migrated 1, deleted with errors 0.
            Assert.Equal("/st/" + data.DataFeedVersion + "/2/1/0/0/1/1/0/0/1/0/1/0/", new EndpointStatusMessageCreator().CreateMessage(data));
        }
    }
}
