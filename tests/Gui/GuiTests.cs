/*
 * Gives the GUI classes their inputs directly. ReportWriter gets a Fake coordinator whose only
 * configured member is get_SubestateEndpoints, the filterer gets Fake criteria, and rows are plain
 * ObservableEndpoint objects. Report output goes to a uniquely named temporary folder that the
 * finally block deletes along with everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Coordinator;
using Evtenia.CloudMigration.Gui;
using Evtenia.CloudMigration.Gui.ViewModel;
using Xunit;

namespace Evtenia.CloudMigration.Tests
{
    /// <summary>
    /// GUI jobs whose code runs without WPF: the export (Action - Report) writes report.xml, puts
    /// the shipped report.xslt beside it and turns both into report.html, each endpoint with its
    /// migration state's text; the grid's column filter and its row comparison.
    /// </summary>
    public class GuiTests
    {
        [Fact]
        public void ExportWritesHtmlReportWithShippedStyleSheet()
        {
            // A GUID in N format keeps the folder name unique across runs and parallel tests.
            string folder = Path.Combine(Path.GetTempPath(), "cmtreport-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // Computer 7's remediation holds a ["url"|text] link, which must come out as an
                // HTML anchor with the text that follows it.
                var endpoint = new Endpoint
                {
                    Sec = new SecEndpoint { ComputerId = 7, Name = "PC7", DomainName = "LAB", ServerRoleList = "" },
                    MigrationAbility = new MigrationAbility(new List<RuleDescriptor>()),
                    RuleDescriptionAndRemediations = new List<RuleTextResource>
                    {
                        new RuleTextResource(1, "Miscellaneous", "Excluded", "Excluded by the administrator", "See [\"http://127.0.0.1/kb\"|the article] first"),
                    },
                };
                // Copying the rule texts into the not-cloud-ready list is what fills
                // NotCloudReadyReasonsStr in the XML.
                endpoint.NotCloudReadyRuleSetDescriptionAndRemediations.AddRange(endpoint.RuleDescriptionAndRemediations);
                // Computer 8 has no rules but is in the MigratedWithErrors state, which the report
                // writes as "Central error".
                var cloudError = new Endpoint
                {
                    Sec = new SecEndpoint { ComputerId = 8, Name = "PC8", DomainName = "LAB", ServerRoleList = "", MigrationState = EndpointMigrationState.MigratedWithErrors },
                    MigrationAbility = new MigrationAbility(new List<RuleDescriptor>()),
                    RuleDescriptionAndRemediations = new List<RuleTextResource>(),
                };
                IMigrationCoordinator coordinator = Fake<IMigrationCoordinator>.Of(("get_SubestateEndpoints", new List<Endpoint> { endpoint, cloudError }));

                // ReportWriter splits the path on backslashes, as Windows writes it; MONO_IOMAP maps them.
                new ReportWriter(coordinator).ProduceHtmlReport(new List<int> { 7, 8 }, Path.Combine(folder, "report.xml").Replace('/', '\\'));

                // report.xslt lands beside report.xml, in the folder taken from the given path.
                Assert.True(File.Exists(Path.Combine(folder, "report.xslt")));
                string xml = File.ReadAllText(Path.Combine(folder, "report.xml"));
                Assert.Contains("<NotCloudReadyReasonsStr>Excluded by the administrator</NotCloudReadyReasonsStr>", xml);
                Assert.Contains("<MigrationStateStr>Central error</MigrationStateStr>", xml);
                string html = File.ReadAllText(Path.Combine(folder, "report.html"));
                Assert.Contains("PC7", html);
                Assert.Contains("<a href=\"http://127.0.0.1/kb\">the article</a> first", html);

                // A selection that matches no endpoint still gives a dated, empty report.
                new ReportWriter(coordinator).ProduceHtmlReport(new List<int> { 99 }, Path.Combine(folder, "empty.xml").Replace('/', '\\'));
                Assert.Contains("<Date>", File.ReadAllText(Path.Combine(folder, "empty.xml")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ColumnFilterShowsOnlyRowsHoldingTheValue()
        {
            // The filter value is lower-case "lab" while the first row holds "LAB", so the match
            // ignores case; a row with no domain fails.
            IFilterCriterion domain = Fake<IFilterCriterion>.Of(("get_IsApplied", true), ("get_FilterName", "DomainName"), ("get_FilterValue", "lab"));
            // The local function builds fresh criteria for each call because each fake returns the
            // enumerator it was given, and one pass over it uses it up.
            IFilterCriteria Criteria() => Fake<IFilterCriteria>.Of(("get_FilterNames", new[] { "DomainName" }), ("GetEnumerator", new List<IFilterCriterion> { domain }.AsEnumerable().GetEnumerator()));
            var filterer = new StringPropertyFilterer<ObservableEndpoint>();

            Assert.True(filterer.ObjectMeetsFilterCriteria(new ObservableEndpoint { DomainName = "LAB" }, Criteria()));
            Assert.False(filterer.ObjectMeetsFilterCriteria(new ObservableEndpoint(), Criteria()));
        }

        [Fact]
        public void RowInTheCloudIsIdenticalToItsCopy()
        {
            var row = new ObservableEndpoint
            {
                ExcludedByAdministratorAsString = "no",
                CombinedStatus = new CombinedStatus { Endpoint = new Endpoint { Sec = new SecEndpoint { MigrationState = EndpointMigrationState.Migrated } } },
            };

            // The partial copy holds enough of a Migrated row for IsIdentical to find it identical
            // to the original.
            Assert.True(row.IsIdentical(row.CreatePartialCopy()));
        }
    }
}
