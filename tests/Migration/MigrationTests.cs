/*
 * Runs the migration flow against the fixture's SQL and cloud servers. Each test gets its own
 * coordinator with background tasks off and a started central session. It then marks endpoints and
 * starts a migration, or drives the provider, bootstrapper storage and share directly. It checks
 * refreshed endpoint states, jobs, agent statuses and the files in the share's package folder. All
 * tests share one fixture, so settings, rows and stored files carry over between them.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using Evtenia.CloudMigration.Central;
using Evtenia.CloudMigration.Cloud;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Coordinator;
using Evtenia.CloudMigration.Sec;
using Xunit;

namespace Evtenia.CloudMigration.Tests
{
    /// <summary>Migrating marked endpoints: bootstrapper, job, package on the share, agent.</summary>
    [Collection(StandInCollection.Name)]
    public class MigrationTests : IDisposable
    {
        /// <summary>
        /// Expected third line of migration.csv when endpoint 2 is the only pending endpoint.
        /// </summary>
        private const string Ws002Line = "b1f0c6a2-0002-4c1e-9e55-000000000002,WS-002,EVTENIA";
        private readonly StandInFixture fixture;
        private readonly IMigrationCoordinator coordinator;
        /// <summary>
        /// Used for ShareLocation and PackageFolderName to find the written package files, and for
        /// UpdatePackage in PackageListsThePendingEndpoints.
        /// </summary>
        private readonly CidUpdater share = new CidUpdater(false);
        private readonly SecureString passphrase = new SecureString();

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh coordinator and
        /// session.
        /// </summary>
        public MigrationTests(StandInFixture fixture)
        {
            this.fixture = fixture;
            // ProgramFiles is empty under Mono, so the agent path is relative to the working folder.
            // It is copied only when missing, so an agent the command line tests run is not overwritten.
            string agent = Path.Combine(Environment.CurrentDirectory, "Evtenia", "MigrationAgent", "EvteniaMigrationAgent.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(agent));
            if (!File.Exists(agent)) File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvteniaMigrationAgent.exe"), agent);
            // No bootstrapper stored yet, as on a fresh host.
            foreach (string stored in Directory.GetFiles(fixture.ProgramData, "*-*-*")) File.Delete(stored);

            // Interval 0 turns the background tasks off, so each test decides when states are
            // refreshed.
            coordinator = fixture.CreateCoordinator(0);
            coordinator.InitializeActiveSubEstate();
            coordinator.Refresh();
            foreach (char c in fixture.Cloud.Passphrase) passphrase.AppendChar(c);
            // Every test relies on this session; a failure here fails the test before its own
            // steps run.
            Assert.Equal(CloudRequestStatus.Ok, coordinator.StartCentralSession(fixture.Cloud.TokenText, passphrase));
        }

        private string PackageFile(string name) => Path.Combine(share.ShareLocation, share.PackageFolderName, name);

        /// <summary>
        /// Refreshes first so the state is read as it is now; Single throws unless the computer ID
        /// is listed exactly once.
        /// </summary>
        private EndpointMigrationState State(int computerId)
        {
            coordinator.Refresh();
            return coordinator.SubestateEndpoints.Single(e => e.Sec.ComputerId == computerId).Sec.MigrationState;
        }

        /// <summary>
        /// Calls ResetPendingStates after every test, as xUnit disposes each instance once its test
        /// ends.
        /// </summary>
        public void Dispose() => coordinator.ResetPendingStates();

        [Fact]
        public void MarkedCloudReadyEndpointMigratesAndTheAgentStatusIsRecorded()
        {
            // Both endpoints are marked, yet only endpoint 2 is expected to migrate while endpoint
            // 1 stays NotMigrating.
            coordinator.MarkEndpointsForMigration(new[] { 1, 2 });
            StartMigrationResult result = coordinator.StartMigration(new RunCloudInstallerBuilder(new SystemEnvironment()));

            Assert.Equal(BootstrapperState.LatestVersionDownloaded, result.BootstrapperStates[Platform.Windows]);
            Assert.Equal(MigrationPackageState.Updated, result.MigrationPackageStates[Platform.Windows]);
            Assert.Equal(new[] { 2 }, result.EndpointsMigrating);
            Assert.Equal(EndpointMigrationState.Pending, State(2));
            Assert.Equal(EndpointMigrationState.NotMigrating, State(1));
            // Item1 is the latest job's ID; the agent status recorded for computer 5 must name
            // this job as its rollout and report Success.
            int job = coordinator.GetLatestMigrationJob().Item1;
            MigrationAgentStatus agent = coordinator.GetPackageDeploymentStatus().Single(s => s.ComputerID == 5);
            Assert.Equal(job, agent.Rollout);
            Assert.Equal((int)MigrationAgentError.Success, agent.Status);
            // The package folder must hold a byte-for-byte copy of the bootstrapper file in the
            // data folder.
            Assert.Equal(File.ReadAllBytes(Path.Combine(fixture.DataFolder, "EvteniaSetup.exe")), File.ReadAllBytes(PackageFile("EvteniaSetup.exe")));
        }

        [Fact]
        public void FailedBootstrapperDownloadAbortsBeforeAnyJobIsWritten()
        {
            // Taken before the failing start so the test can show that no newer job was written.
            Tuple<int, DateTime> jobBefore = coordinator.GetLatestMigrationJob();
            fixture.Cloud.FailNext("download/EvteniaSetup.exe", 500);
            coordinator.MarkEndpointsForMigration(new[] { 2 });

            StartMigrationResult result = coordinator.StartMigration(new RunCloudInstallerBuilder(new SystemEnvironment()));

            Assert.Equal(BootstrapperState.NotDownloaded, result.BootstrapperStates[Platform.Windows]);
            Assert.False(result.MigrationPackageStates.ContainsKey(Platform.Windows));
            Assert.Equal(new[] { 2 }, result.EndpointsNotMigrating);
            Assert.Equal(jobBefore, coordinator.GetLatestMigrationJob());
            Assert.Equal(EndpointMigrationState.NotMigrating, State(2));

            // A platform that the agent locations don't list is reported as bad content.
            var session = new CentralSessionHandler(new Uri(fixture.Cloud.BaseUrl + "hub/"));
            // A separate session lets ApiHandler be called for a single platform outside the
            // coordinator.
            session.ConnectSession(fixture.Cloud.TokenId, fixture.Cloud.ApiKey, passphrase, new Uri(fixture.Cloud.BaseUrl));
            Assert.Equal(CloudRequestStatus.UnexpectedContent, new ApiHandler(session).DownloadBootstrapper(Platform.macOS, out _, out _));
        }

        [Fact]
        public void PackageListsThePendingEndpoints()
        {
            var database = new DatabaseAccessConfiguration(fixture.ConnectionString, 2, 10);
            var provider = new EndpointDataProviderSec(new SystemEnvironment().ComputerName, database);
            var storage = new BootstrapperStorage(new DataPersistence(database));
            byte[] bootstrapper = File.ReadAllBytes(Path.Combine(fixture.DataFolder, "EvteniaSetup.exe"));
            Assert.True(storage.StoreBootstrapper(Platform.Windows, "C1", "EvteniaSetup.exe", bootstrapper, out _, true, string.Empty, false));
            // Writes a job for endpoint 2 only; its ID feeds the rollout option expected in
            // migration.csv.
            provider.StartMigration("package-test", new[] { 2 });
            int job = provider.GetLatestMigrationJobId().Item1;

            Assert.True(share.UpdatePackage(provider, false, storage, new RunCloudInstallerBuilder(new SystemEnvironment())));

            // Lines are the header, the options ending in the job ID, then one line per pending
            // endpoint; with job 7 the second line reads
            // Options,rebootxp:prompt,reboot2003:prompt,rollout:7.
            Assert.Equal(new[] { "EvteniaMigration,1,2", "Options,rebootxp:prompt,reboot2003:prompt,rollout:" + job, Ws002Line }, File.ReadAllLines(PackageFile("migration.csv")));
            Assert.Contains("ScriptFiles=EvteniaSetup.exe,migration.csv,RunCloudInstaller.bat", File.ReadAllText(PackageFile("sav.cfg")));
            Assert.Equal(new RunCloudInstallerBuilder(new SystemEnvironment()).Text, File.ReadAllText(PackageFile("RunCloudInstaller.bat")));

            // A line break in the custom parameters would start a second command in the script.
            fixture.SetValue(StandInFixture.MtcKey, "CentralInstallerCustomParams", "--foo\r\ndel x");
            Assert.True(new RunCloudInstallerBuilder(new SystemEnvironment()).DangerousParametersDetected);
            // Emptied again so later tests in the shared fixture do not get this value; the
            // fixture puts back the first value only on its own Dispose.
            fixture.SetValue(StandInFixture.MtcKey, "CentralInstallerCustomParams", "");

            // A refused copy for another platform has no earlier copy of its own to fall back on,
            // and storing one leaves the Windows copy alone.
            Assert.False(storage.StoreBootstrapper(Platform.macOS, "M1", "EvteniaSetup.pkg", bootstrapper, out bool validSignature, false, "evtenia"));
            Assert.False(validSignature);
            Assert.True(storage.StoreBootstrapper(Platform.macOS, "M2", "EvteniaSetup.pkg", bootstrapper, out _, true, string.Empty, false));
            Assert.NotNull(storage.GetBootstrapperPath(Platform.Windows));
        }
    }
}
