/*
 * Runs the fixture's shared coordinator against its SQL server, covering start-up checks,
 * sub-estate selection, endpoint listing, exclusion, marking for migration, persisted settings,
 * agent status and the retry of a transient error. The constructor initializes the active
 * sub-estate and refreshes before each test, so every test starts from the selected sub-estate's
 * current endpoints. Database and settings changes carry over to later tests. Several tests undo
 * their change at the end by reincluding, unmarking or selecting All computers again.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Coordinator;
using Xunit;

namespace Evtenia.CloudMigration.Tests
{
    /// <summary>Coordinator jobs against the SQL Server stand-in: start-up, sub-estates, refresh, exclusion, marking, settings, agent status, retries.</summary>
    [Collection(StandInCollection.Name)]
    public class SecStandInTests
    {
        private readonly StandInFixture fixture;
        private readonly IMigrationCoordinator coordinator;

        public SecStandInTests(StandInFixture fixture)
        {
            this.fixture = fixture;
            coordinator = fixture.Coordinator;
            coordinator.InitializeActiveSubEstate();
            coordinator.Refresh();
        }

        /// <summary>
        /// Searches both the shown and the hidden endpoints, because which list holds a computer
        /// depends on the selected sub-estate. Single fails the test if the id is missing or
        /// repeated.
        /// </summary>
        private Endpoint Endpoint(int computerId) => coordinator.SubestateEndpoints.Concat(coordinator.HiddenEndpoints).Single(e => e.Sec.ComputerId == computerId);

        [Fact]
        public void StartUpChecksPassWithTheDatabaseReachable()
        {
            var checker = new EnvironmentChecker(new SystemEnvironment());
            Assert.Equal(EnvironmentStatus.Ok, checker.GetEnvironmentStatus(coordinator));
            Assert.True(coordinator.isCloudConnectionAvailable());
        }

        [Fact]
        public void RefreshListsTheManagedEndpointsOfTheFirstSubEstateWithTheirAssessment()
        {
            Assert.Equal("All computers", coordinator.GetSelectedSubEstateName());
            Assert.Equal(new[] { "All computers", "Workstations" }, coordinator.SubEstates);
            // All six seeded computers belong to the first sub-estate. Sorting keeps the check
            // free of list order.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, coordinator.SubestateEndpoints.Select(e => e.Sec.ComputerId).OrderBy(i => i));
            // Computer 2 being cloud ready is what lets it, unlike computer 1, be marked in the
            // marking test.
            Assert.True(Endpoint(2).MigrationAbility.IsCloudReady());
            Assert.Equal(RuleSeverity.Warning, Endpoint(1).Severity);
        }

        [Fact]
        public void ExcludedEndpointKeepsItsReasonUntilReincluded()
        {
            // One reason is given for all listed ids and is then read back from each endpoint.
            coordinator.ExcludeEndpoints("kept on premise", new[] { 3 });
            Assert.True(Endpoint(3).Sec.ExcludedByAdministrator);
            Assert.Equal("kept on premise", Endpoint(3).Sec.ExclusionReason);

            coordinator.ReincludeEndpoints(new[] { 3 });
            Assert.False(Endpoint(3).Sec.ExcludedByAdministrator);
        }

        [Fact]
        public void OnlyCloudReadyEndpointsAreMarkedAndUnmarkClearsThem()
        {
            // Computer 1 is requested too but is not marked, and no exception is raised, so
            // endpoints that are not ready are dropped from the request.
            coordinator.MarkEndpointsForMigration(new[] { 1, 2 });
            Assert.Equal(new[] { 2 }, coordinator.SubestateEndpoints.Where(e => e.Migrate).Select(e => e.Sec.ComputerId));

            coordinator.UnmarkEndpointsForMigration(new[] { 2 });
            Assert.DoesNotContain(coordinator.SubestateEndpoints, e => e.Migrate);
        }

        [Fact]
        public void SelectedSubEstateDecidesWhichEndpointsAreShown()
        {
            // Refresh after the selection rebuilds the lists for Workstations, which leaves
            // computers 5 and 6 hidden.
            coordinator.SetSelectedSubEstate("Workstations");
            coordinator.Refresh();
            Assert.Equal("Workstations", coordinator.GetSelectedSubEstateName());
            Assert.Equal(new[] { 5, 6 }, coordinator.HiddenEndpoints.Select(e => e.Sec.ComputerId).OrderBy(i => i));

            // Reselecting All computers keeps the stored selection from changing what later tests
            // see.
            coordinator.SetSelectedSubEstate("All computers");
        }

        [Fact]
        public void SettingsArePersistedForTheNextCoordinator()
        {
            coordinator.LastUsedTokenAccount = fixture.Cloud.TokenText;
            coordinator.AppendGroupPaths = true;
            coordinator.UserDeactivatedRemoteSumAlerting = true;
            coordinator.SaveWindowDetails("WindowSettings", "<WindowSettings Top=\"10\" />");

            // A new coordinator reads back all four values, so they are stored rather than held
            // only by the first instance.
            IMigrationCoordinator next = fixture.CreateCoordinator(0);
            Assert.Equal(fixture.Cloud.TokenText, next.LastUsedTokenAccount);
            Assert.True(next.AppendGroupPaths);
            Assert.True(next.UserDeactivatedRemoteSumAlerting);
            Assert.Equal("<WindowSettings Top=\"10\" />", next.GetWindowDetails("WindowSettings"));
        }

        [Fact]
        public void AgentStatusLatestJobAndMigrationPermissionComeFromTheDatabase()
        {
            // Exactly one deployment status record is expected, for computer 5.
            MigrationAgentStatus status = Assert.Single(coordinator.GetPackageDeploymentStatus());
            Assert.Equal(5, status.ComputerID);
            Tuple<int, DateTime> job = coordinator.GetLatestMigrationJob();
            Assert.True(job.Item1 >= 1);
            // Any latest job dated within the last three days up to now is accepted.
            Assert.InRange(job.Item2, DateTime.UtcNow.AddDays(-3), DateTime.UtcNow);
            Assert.True(coordinator.IsCurrentUserAllowedToMigrate());
        }

        [Fact]
        public void TransientSqlErrorIsRetried()
        {
            // The server fails the next two statements with SQL error 1205, the deadlock victim
            // error. DatabaseNotAccessible still returns false, so the call got past both
            // failures.
            fixture.Sql.FailNextStatements(2, 1205);
            Assert.False(coordinator.DatabaseNotAccessible());
        }

        [Fact]
        public void UnreachableDatabaseRefusesStartUp()
        {
            // Taking a port and releasing it leaves nothing listening on it; the Connect Timeout
            // of 2 keeps the failing attempt short.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Only the port in the shared connection string is swapped. The setting is restored
            // right after the coordinator is created, so only that coordinator has the unreachable
            // address.
            fixture.SetValue(StandInFixture.ToolsKey, "DatabaseConnectionMtc", fixture.ConnectionString.Replace(fixture.Sql.Port.ToString(), closedPort.ToString()) + ";Connect Timeout=2");
            IMigrationCoordinator unreachable = fixture.CreateCoordinator(0);
            fixture.SetValue(StandInFixture.ToolsKey, "DatabaseConnectionMtc", fixture.ConnectionString);

            Assert.Equal(EnvironmentStatus.NoDatabaseAccess, new EnvironmentChecker(new SystemEnvironment()).GetEnvironmentStatus(unreachable));
        }
    }
}
