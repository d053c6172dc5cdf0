/*
 * Checks rule assessment without a database. Default rules load from resources. A clean Windows
 * workstation is cloud ready, and each listed change breaks one expected rule at its severity.
 * Stored rules are kept or replaced by version and checksum. Assessment data is built from fakes
 * and an in-memory persistence that each test instance owns, so saved rules never pass between
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Rules;
using Xunit;

namespace Evtenia.CloudMigration.Tests
{
    public class RulesTests
    {
        private readonly MemoryPersistence persistence = new MemoryPersistence();

        /// <summary>
        /// The embedded default rules text, read afresh on each use; tests derive other versions
        /// from it by replacing its criteriaVersion attribute.
        /// </summary>
        private string DefaultXml => new ResourceLoader().LoadStringResource(CmtAssembly.Rules, StringResource.DefaultCriteriaXml);

        /// <summary>
        /// Only the computer name, HOST, and one downstream update location on HOST are given;
        /// every other member of these fakes returns its type's default.
        /// </summary>
        private RuleAssessmentData CreateAssessmentData() =>
            new RuleAssessmentData(
                Fake<ISystemEnvironment>.Of(("get_ComputerName", "HOST")),
                this.persistence,
                Fake<IConfigurationOptions>.Of(),
                new ResourceLoader(),
                Fake<IEndpointDataProviderSec>.Of(("GetSumDownstreamLocations", new List<UpdateLocation> { new UpdateLocation(@"\\HOST\EvteniaUpdate", "HOST", "", "") })));

        /// <summary>
        /// Baseline that breaks no rule; each row of Breaches changes one field of it. Its update
        /// location differs from the faked one in case and by a trailing folder, yet it must be
        /// cloud ready.
        /// </summary>
        private static SecEndpoint CleanWorkstation() => new SecEndpoint
        {
            InstalledFeatureList = "1,2",
            ActiveFeatureList = "1,2",
            SavLine = "Anti-Virus for Windows",
            PlatformCode = (int)PlatformGroup.Windows,
            SavVersion = "10.8.1",
            OperatingSystemCode = (int)OperatingSystemCode.Windows10,
            PrimaryUpdateLocationIsUncPath = true,
            PrimaryUpdateLocation = @"\\host\EvteniaUpdate\CIDs",
        };

        [Fact]
        public void DefaultRulesLoadAndValidate()
        {
            PersistedContents rules = RuleAssessmentData.ReadDefaultRulesFromFile(new ResourceLoader());

            Assert.Equal("1.0", rules.Version);
        }

        /// <summary>
        /// Each row is one change plus the rule set, rule ID and severity that the changed endpoint
        /// must then report.
        /// </summary>
        public static IEnumerable<object[]> Breaches => new[]
        {
            Breach(e => e.ExcludedByAdministrator = true, RuleSet.MiscellaneousRules, 1, RuleSeverity.Fixable),
            Breach(e => e.InstalledFeatureList = "2", RuleSet.RequiredFeatures, (int)EndpointFeature.AntiVirus, RuleSeverity.Fixable),
            Breach(e => e.ActiveFeatureList = "1,2,4", RuleSet.UnsupportedActiveFeatures, (int)EndpointFeature.Patch, RuleSeverity.Warning),
            Breach(e => e.InstalledFeatureList = "1,2,5", RuleSet.UnsupportedInstalledFeatures, (int)EndpointFeature.Firewall, RuleSeverity.Warning),
            Breach(e => e.ActiveFeatureList = "1,2,3", RuleSet.UnlicensedFeatures, (int)EndpointFeature.TamperProtection, RuleSeverity.Warning),
            Breach(e => e.SavLine = "Anti-Virus for Unix", RuleSet.UnsupportedPlatforms, (int)PlatformGroup.Unix, RuleSeverity.Unfixable),
            Breach(e => e.OperatingSystemCode = (int)OperatingSystemCode.WindowsXp, RuleSet.UnsupportedOperatingSystems, (int)OperatingSystemCode.WindowsXp, RuleSeverity.Unfixable),
            Breach(e => e.ServerRoleList = "2", RuleSet.UnsupportedServerRoles, (int)ServerRole.Sum, RuleSeverity.Fixable),
            Breach(e => e.SavVersion = "10.2 17 E399422C", RuleSet.UnsupportedSavVersions, (int)PlatformGroup.Windows, RuleSeverity.Fixable),
            Breach(e => e.SavVersion = "10.4", RuleSet.UnsupportedSavVersionsForRollback, (int)PlatformGroup.Windows, RuleSeverity.Warning),
            Breach(e => e.PrimaryUpdateLocation = @"\\OTHER\EvteniaUpdate", RuleSet.UpdateLocations, (int)Update.PrimaryUpdateLocationMismatch, RuleSeverity.Fixable),
            Breach(e => e.InstalledFeatureList = "1,2,3", RuleSet.RebootRequired, (int)EndpointFeature.TamperProtection, RuleSeverity.Warning),
            Breach(e => { e.MigrationState = EndpointMigrationState.EndpointError; e.MigrationErrors = "3"; }, RuleSet.EnpointErrors, 3, RuleSeverity.Unfixable),
        };

        /// <summary>
        /// Packs a row in the parameter order of the theory method, which MemberData requires.
        /// </summary>
        private static object[] Breach(Action<SecEndpoint> change, RuleSet ruleSet, int ruleId, RuleSeverity severity) =>
            new object[] { change, ruleSet, ruleId, severity };

        [Theory]
        [MemberData(nameof(Breaches))]
        public void EndpointBreakingARuleGetsItAndACleanOneIsCloudReady(Action<SecEndpoint> change, RuleSet ruleSet, int ruleId, RuleSeverity severity)
        {
            // Only antivirus and update are offered; the row activating tamper protection expects
            // it reported as unlicensed.
            var checker = new EndpointChecker(this.CreateAssessmentData())
            {
                AvailableCloudFeatures = new List<EndpointFeature> { EndpointFeature.AntiVirus, EndpointFeature.Update }
            };
            SecEndpoint endpoint = CleanWorkstation();

            // Checked first so that a later failure can only come from the change.
            Assert.True(checker.GetMigrationAbility(endpoint).IsCloudReady());

            change(endpoint);
            IMigrationAbility ability = checker.GetMigrationAbility(endpoint);

            Assert.False(ability.IsCloudReady());
            // Exactly one reported rule must match the set and ID; other broken rules may be
            // listed too.
            RuleDescriptor rule = Assert.Single(ability.NotCloudReadyRules, r => r.RuleSetId == ruleSet && r.RuleId == ruleId);
            Assert.Equal(severity, rule.Severity);
        }

        [Fact]
        public void DownloadedRulesWithLowerVersionAreNotKept()
        {
            // The stored 1.10 must win over the downloaded 1.9, even though plain text ordering
            // would put 1.9 after 1.10.
            string newer = this.DefaultXml.Replace("criteriaVersion=\"1.0\"", "criteriaVersion=\"1.10\"");
            this.persistence.SavePersistedData(PersistedDataType.RulesXml, new PersistedContents(newer, "1.10", RuleAssessmentData.Checksum(newer)));

            // False means the download was not kept, and the stored text stays as it was.
            Assert.False(this.CreateAssessmentData().SyncWithDownloadedRules(this.DefaultXml.Replace("criteriaVersion=\"1.0\"", "criteriaVersion=\"1.9\"")));
            Assert.Equal(newer, this.persistence.LoadPersistedData(PersistedDataType.RulesXml).Content);
        }

        [Fact]
        public void CorruptStoredRulesFallBackToTheDefaults()
        {
            string stored = this.DefaultXml.Replace("criteriaVersion=\"1.0\"", "criteriaVersion=\"2.0\"");
            // The checksum is taken over the text before Unfixable is replaced, so the stored
            // content no longer matches it.
            this.persistence.SavePersistedData(PersistedDataType.RulesXml, new PersistedContents(stored.Replace("Unfixable", "Fixable"), "2.0", RuleAssessmentData.Checksum(stored)));

            // With the checksum failing, the defaults at version 1.0 are returned and written back
            // over the stored rules.
            PersistedContents rules = this.CreateAssessmentData().GetTheRules();

            Assert.Equal("1.0", rules.Version);
            Assert.Equal(this.DefaultXml, this.persistence.LoadPersistedData(PersistedDataType.RulesXml).Content);
        }

        /// <summary>
        /// Keyed only by data type: databaseKey is ignored, a missing entry loads as null, a save
        /// overwrites, and the database always counts as accessible.
        /// </summary>
        private class MemoryPersistence : IDataPersistence
        {
            private readonly Dictionary<PersistedDataType, PersistedContents> store = new Dictionary<PersistedDataType, PersistedContents>();

            public PersistedContents LoadPersistedData(PersistedDataType persistedDataType, string databaseKey = null) =>
                this.store.TryGetValue(persistedDataType, out PersistedContents contents) ? contents : null;

            public void SavePersistedData(PersistedDataType persistedDataType, PersistedContents contents, string databaseKey = null) =>
                this.store[persistedDataType] = contents;

            public bool DatabaseAccessible() => true;
        }
    }
}
