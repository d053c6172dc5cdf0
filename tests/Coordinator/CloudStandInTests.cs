/*
 * Exercises the coordinator from the collection fixture against its cloud service: central
 * sign-in, rule and feature refresh, the background version check, cloud-to-endpoint state sync
 * and feedback beacons. Tests that wait for events raised in the background create their own
 * coordinator with CreateCoordinator(1) and dispose of it, while the others use the fixture's
 * shared coordinator. Changes to the fixture's data files or settings stay for later tests in the
 * collection unless restored, as the feature mapping is in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using Evtenia.CloudMigration.Cloud;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Coordinator;
using Evtenia.CloudMigration.Reporting;
using Xunit;

namespace Evtenia.CloudMigration.Tests
{
    /// <summary>Coordinator jobs against the cloud stand-in: sign-in, rules and features, version check, cloud state sync, feedback.</summary>
    [Collection(StandInCollection.Name)]
    public class CloudStandInTests
    {
        private readonly StandInFixture fixture;
        private readonly IMigrationCoordinator coordinator;

        public CloudStandInTests(StandInFixture fixture)
        {
            this.fixture = fixture;
            coordinator = fixture.Coordinator;
        }

        private static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (char c in text) secure.AppendChar(c);
            return secure;
        }

        /// <summary>
        /// Polls up to 100 times at 100 ms intervals, about ten seconds, then asserts the condition
        /// once more so that a timeout fails the test instead of passing silently.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        [Fact]
        public void SessionStartsOnlyWithTheRightPassphrase()
        {
            // A refused passphrase must leave the session at None rather than partly
            // authenticated.
            Assert.Equal(CloudRequestStatus.Unauthorized, coordinator.StartCentralSession(fixture.Cloud.TokenText, Secure("wrong passphrase")));
            Assert.Equal(SessionState.None, coordinator.CloudSessionState);

            Assert.Equal(CloudRequestStatus.Ok, coordinator.StartCentralSession(fixture.Cloud.TokenText, Secure(fixture.Cloud.Passphrase)));
            Assert.Equal(SessionState.Authenticated, coordinator.CloudSessionState);
            // The cloud certificate's name is pinned unless a setting turns the check off.
            Assert.False(new ConfigurationOptions().SkipNamePinning);
            // The second ConfigurationOptions, built after the setting is written, picks up the
            // new value, which is why each assertion uses a fresh instance.
            fixture.SetValue(StandInFixture.MtcKey, "DisableCloudCertificateDomainNameCheck", "true");
            Assert.True(new ConfigurationOptions().SkipNamePinning);
        }

        [Fact]
        public void NewerRulesAreStoredAndNoFeatureIsLicensed()
        {
            string rules = Path.Combine(fixture.DataFolder, "rules.xml");
            // Raising criteriaVersion from 1.0 to 1.1 makes the served rules newer than the stored
            // ones, so the refresh should keep them. This change is not undone.
            File.WriteAllText(rules, File.ReadAllText(rules).Replace("criteriaVersion=\"1.0\"", "criteriaVersion=\"1.1\""));

            // Item1 is the status of the rules request and Item2 that of the feature request. With
            // no license, the feature request fails on its own while the rules still succeed.
            Tuple<CloudRequestStatus, CloudRequestStatus> result = coordinator.RefreshCloudAssessmentData();

            Assert.Equal(CloudRequestStatus.Ok, result.Item1);
            Assert.Equal(CloudRequestStatus.NoLicenseError, result.Item2);
            // A freshly created coordinator loads its rules from storage, which shows that version
            // 1.1 was persisted and not only held in memory.
            Assert.Equal("1.1", fixture.CreateCoordinator(0).RuleAssessmentData.GetTheRules().Version);

            // A feature mapping that comes back as JSON null is reported as bad content.
            string mapping = Path.Combine(fixture.DataFolder, "supported-features.json");
            string supported = File.ReadAllText(mapping);
            File.WriteAllText(mapping, "null");
            // The finally block restores the mapping file even when the assertion fails, so later
            // tests in the shared collection see its original content.
            try
            {
                Assert.Equal(CloudRequestStatus.UnexpectedContent, coordinator.RefreshCloudAssessmentData().Item2);
            }
            finally
            {
                File.WriteAllText(mapping, supported);
            }
        }

        [Fact]
        public void VersionCheckRaisesTheLatestVersion()
        {
            using (IMigrationCoordinator background = fixture.CreateCoordinator(1))
            {
                VersionEventArgs raised = null;
                background.MtcVersionStatusChangeEvent += (sender, e) => raised = e;
                WaitFor(() => raised != null);
                Assert.Equal("2.2.0.0", raised.MtcMetadata.LatestVersion.ToString());
            }
        }

        [Fact]
        public void EndpointSeenInTheCloudBecomesMigrated()
        {
            using (IMigrationCoordinator background = fixture.CreateCoordinator(1))
            {
                background.Refresh();
                Assert.Equal(CloudRequestStatus.Ok, background.StartCentralSession(fixture.Cloud.TokenText, Secure(fixture.Cloud.Passphrase)));
                Endpoint[] changed = null;
                background.EndpointStatusChangeEvent += (sender, e) => changed = e.Endpoints.ToArray();
                // The endpoint is added only after the handler is attached, so the next event
                // comes from the background sync picking it up.
                fixture.Cloud.AddEndpoint("WS-XP", "cloud-ws-xp", "b1f0c6a2-0004-4c1e-9e55-000000000004", "EVTENIA", DateTime.UtcNow, DateTime.UtcNow.AddMinutes(-5));

                // Earlier events may carry other endpoints, so the wait is for a batch that
                // contains computer 4, not for the first event.
                WaitFor(() => changed != null && changed.Any(e => e.Sec.ComputerId == 4));
                Assert.Equal(EndpointMigrationState.Migrated, changed.Single(e => e.Sec.ComputerId == 4).Sec.MigrationState);
            }
        }

        [Fact]
        public void FeedbackReportReachesTheBeaconHost()
        {
            // Counting the beacons first lets the wait detect a new one whatever earlier tests
            // sent.
            int before = fixture.Cloud.Beacons.Count;
            coordinator.SendFeedbackReport(FeedbackEvent.ExecutionBegin, fixture.Cloud.ApiKey);
            WaitFor(() => fixture.Cloud.Beacons.Count > before);
            // Only the leading path segments are compared, not the rest of the beacon path.
            Assert.StartsWith("/mtc/3/6f1c2d3e-4a5b-4c6d-8e7f-90a1b2c3d4e5/", fixture.Cloud.Beacons.Last());
        }
    }
}
