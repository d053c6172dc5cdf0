using System;
using System.Collections.Generic;
using System.IO;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Coordinator;
using Evtenia.CloudMigration.Gui;
using Xunit;

namespace Evtenia.CloudMigration.Tests
{
    /// <summary>
    /// GUI jobs whose code runs without WPF: the export (Action - Report) writes report.xml, puts
    /// the shipped report.xslt beside it and turns both into report.html, each endpoint with its
    /// migration state's text.
    /// </summary>
    public class GuiTests
    {
        [Fact]
        public void ExportWritesHtmlReportWithShippedStyleSheet()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cmtreport-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var endpoint = new Endpoint
                {
                    Sec = new SecEndpoint { ComputerId = 7, Name = "PC7", DomainName = "LAB", ServerRoleList = "" },
                    MigrationAbility = new MigrationAbility(new List<RuleDescriptor>()),
                    RuleDescriptionAndRemediations = new List<RuleTextResource>
                    {
                        new RuleTextResource(1, "Miscellaneous", "Excluded", "Excluded by the administrator", "See [\"http://127.0.0.1/kb\"|the article] first"),
                    },
                };
                endpoint.NotCloudReadyRuleSetDescriptionAndRemediations.AddRange(endpoint.RuleDescriptionAndRemediations);
                var cloudError = new Endpoint
                {
                    Sec = new SecEndpoint { ComputerId = 8, Name = "PC8", DomainName = "LAB", ServerRoleList = "", MigrationState = EndpointMigrationState.MigratedWithErrors },
                    MigrationAbility = new MigrationAbility(new List<RuleDescriptor>()),
                    RuleDescriptionAndRemediations = new List<RuleTextResource>(),
                };
                IMigrationCoordinator coordinator = Fake<IMigrationCoordinator>.Of(("get_SubestateEndpoints", new List<Endpoint> { endpoint, cloudError }));

                // ReportWriter splits the path on backslashes, as Windows writes it; MONO_IOMAP maps them.
                new ReportWriter(coordinator).ProduceHtmlReport(new List<int> { 7, 8 }, Path.Combine(folder, "report.xml").Replace('/', '\\'));

                Assert.True(File.Exists(Path.Combine(folder, "report.xslt")));
                string xml = File.ReadAllText(Path.Combine(folder, "report.xml"));
                Assert.Contains("<NotCloudReadyReasonsStr>Excluded by the administrator</NotCloudReadyReasonsStr>", xml);
                Assert.Contains("<MigrationStateStr>Central error</MigrationStateStr>", xml);
                string html = File.ReadAllText(Path.Combine(folder, "report.html"));
                Assert.Contains("PC7", html);
                Assert.Contains("<a href=\"http://127.0.0.1/kb\">the article</a> first", html);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
