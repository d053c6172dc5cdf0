/*
 * Tests the command-line entry point Program.MainImpl and its IParameters parsing by checking exit
 * codes and parsed values. The class joins the fixture's xunit collection, so its tests run one at
 * a time alongside the others there and share one StandInFixture, whose SetValue changes are put
 * back when it is disposed.
 */
using System;
using System.IO;
using Evtenia.CloudMigration.CommandLine;
using Xunit;

namespace Evtenia.CloudMigration.Tests
{
    /// <summary>
    /// In the stand-ins' collection: the migration tests run the same agent, whose deployment record
    /// these tests change.
    /// </summary>
    [Collection(StandInCollection.Name)]
    public class CommandLineTests
    {
        private readonly StandInFixture fixture;

        public CommandLineTests(StandInFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void CleanupRunsTheMigrationAgentAndReportsItsFailure()
        {
            // ProgramFiles is empty under Mono, so the agent path is relative to the working folder.
            string agentFolder = Path.Combine(Environment.CurrentDirectory, "Evtenia", "MigrationAgent");
            Directory.CreateDirectory(agentFolder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvteniaMigrationAgent.exe"), Path.Combine(agentFolder, "EvteniaMigrationAgent.exe"), true);
            // Set through the fixture so the key's previous value is recorded and restored on
            // Dispose.
            fixture.SetValue(StandInFixture.MtcKey, "IgnoreMigrationAgentSignatureCheck", "true");

            Assert.Equal(0, Program.MainImpl(new[] { "-Action=Cleanup" }, new ObjectFactory()));

            // A recorded deployment that cannot be removed makes the agent's cleanup fail.
            string package = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The package folder holds a directory named deployment.txt, and its GUID name keeps
            // each run apart.
            Directory.CreateDirectory(Path.Combine(package, "deployment.txt"));
            // Overwrites the deployments list so it holds only this one package path.
            File.WriteAllText(Path.Combine(agentFolder, "agent-deployments.txt"), package + Environment.NewLine);
            Assert.Equal(5, Program.MainImpl(new[] { "-Action=Cleanup", "-Debug" }, new ObjectFactory()));
            Directory.Delete(package, true);
        }

        [Theory]
        [InlineData(3, "-Action=Other")]
        [InlineData(4, "-Action=2")]
        public void ActionsOtherThanCleanupAreRefused(int expected, params string[] args)
        {
            // The two cases must give different codes: 3 for the unknown name "Other" and 4 for
            // the numeric "2".
            Assert.Equal(expected, Program.MainImpl(args, new ObjectFactory()));
        }

        [Fact]
        public void ParsingIgnoresCaseKeepsTheLastValidActionAndMatchesDebugByPrefix()
        {
            IParameters parameters = new ObjectFactory().CreateParameters();
            parameters.Parse(new[] { "-action=CLEANUP", "-Action=Bogus", "-DebugX" });
            // Cleanup is kept despite the later "-Action=Bogus", so an invalid value leaves the
            // earlier valid one, and "-DebugX" still sets DebugEnabled.
            Assert.Equal(Actions.Cleanup, parameters.TheAction);
            Assert.True(parameters.DebugEnabled);

            // Parses again on the same instance, and the new action replaces Cleanup.
            parameters.Parse(new[] { "-Action=None" });
            Assert.Equal(Actions.None, parameters.TheAction);
        }
    }
}
