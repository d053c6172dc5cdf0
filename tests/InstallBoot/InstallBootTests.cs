/*
 * Tests the install bootstrapper's Utilities and CmdLineParser. Through MsiStandInFixture, each
 * install scenario rewrites the product list, so DeduceInstallScenario sees exactly one related
 * product or none. The remaining tests need no fixture: msiexec argument strings, blocked
 * scenarios, connection-string parsing, server classification and switch parsing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Evtenia.CloudMigration.InstallBootstrapper;
using Xunit;

namespace Evtenia.CloudMigration.Tests
{
    /// <summary>
    /// Builds the msi.dll stand-in (stubs/msi) and puts libmsi.so beside the bootstrapper, where Mono
    /// looks for "msi.dll" first; the product list it reads is a temporary file.
    /// </summary>
    public sealed class MsiStandInFixture : IDisposable
    {
        public const string UpgradeCode = "{C68C287A-A25C-4165-B91E-4CB172EBA5A5}";

        public MsiStandInFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder until one holds stubs/msi/Makefile.
            while (!File.Exists(Path.Combine(root, "stubs", "msi", "Makefile")))
            {
                root = Path.GetDirectoryName(root);
            }

            string stubDir = Path.Combine(root, "stubs", "msi");
            // make runs silently (-s) in the stub folder for the bin/libmsi.so target; a nonzero
            // exit code fails the fixture and with it every test in the class.
            using (Process make = Process.Start(new ProcessStartInfo("make", "-s -C \"" + stubDir + "\" bin/libmsi.so") { UseShellExecute = false }))
            {
                make.WaitForExit();
                Assert.Equal(0, make.ExitCode);
            }

            // Overwriting any earlier copy means each run loads the library that was just built.
            File.Copy(Path.Combine(stubDir, "bin", "libmsi.so"), Path.Combine(Path.GetDirectoryName(typeof(Bootstrapper).Assembly.Location), "libmsi.so"), true);
            ProductList = Path.GetTempFileName();
            // The variable is set for the whole process, so the library loaded here reads this
            // temporary file; Dispose clears it and deletes the file.
            Environment.SetEnvironmentVariable("MSI_STANDIN_PRODUCTS", ProductList);
        }

        public string ProductList { get; }

        /// <summary>Leaves only the given product installed (none for an empty product code).</summary>
        public void Install(string productCode, string version)
        {
            // Each entry is one tab-separated line: upgrade code, product code, version and
            // product name.
            File.WriteAllText(ProductList, productCode.Length == 0 ? "" : UpgradeCode + "\t" + productCode + "\t" + version + "\tEvtenia Cloud Migration Tool\n");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MSI_STANDIN_PRODUCTS", null);
            File.Delete(ProductList);
        }
    }

    public class InstallScenarioTests : IClassFixture<MsiStandInFixture>
    {
        private readonly MsiStandInFixture msi;

        public InstallScenarioTests(MsiStandInFixture msi)
        {
            this.msi = msi;
        }

        // The current production product ({9A23C744-...}) is compared with the entry assembly's file
        // version, which a test host doesn't have: its scenarios are run through the program itself
        // (README, installer bootstrapper).
        [Theory]
        [InlineData("", "CleanInstall")]
        [InlineData("{70086325-10F3-4F6C-9DBB-10F11DECC86B}", "UnsupportedPreviousVersionInstalled")]
        [InlineData("{2D20B569-8E68-45D5-9DA6-C146FBE7D9A6}", "MajorUpgrade")]
        [InlineData("{0B1C2D3E-4F50-6172-8394-A5B6C7D8E9F0}", "NewerVersionInstalled")]
        public void DeduceInstallScenario_FollowsTheInstalledRelatedProduct(string productCode, string expected)
        {
            msi.Install(productCode, "2.0.0.0");

            Assert.Equal(expected, Utilities.DeduceInstallScenario(new CmdLineParser.CmdSwitches { IsSilent = true }).ToString());
        }

        /// <summary>
        /// In these cases /qn appears only for silent runs, /i installs, /x uninstalls, and the
        /// verbose log goes to LogDirectory under a per-scenario file name. Repair also appends
        /// REINSTALLMODE=vamus REINSTALL=ALL.
        /// </summary>
        [Theory]
        [InlineData("CleanInstall", true, " /qn /i \"C:\\cmt.msi\" /L*v \"{0}\"", "scmt-install.log")]
        [InlineData("Repair", false, " /i \"C:\\cmt.msi\" /L*v \"{0}\" REINSTALLMODE=vamus REINSTALL=ALL", "scmt-install.log")]
        [InlineData("Uninstall", true, " /qn /x \"C:\\cmt.msi\" /L*v \"{0}\"", "scmt-uninstall.log")]
        public void GetMsiCommandLineParams_ComposesTheScenariosMsiexecCall(string scenario, bool isSilent, string expected, string log)
        {
            string parameters = Utilities.GetMsiCommandLineParams(@"C:\cmt.msi", (InstallScenario)Enum.Parse(typeof(InstallScenario), scenario), isSilent);

            Assert.Equal(string.Format(expected, Path.Combine(LogDefines.LogDirectory, log)), parameters);
        }

        [Fact]
        public void GetMsiCommandLineParams_RefusesBlockedScenarios()
        {
            // Scenarios that block installation get no command line: asking for one throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Utilities.GetMsiCommandLineParams("cmt.msi", InstallScenario.NewerVersionInstalled, true));
            Assert.Throws<InvalidOperationException>(() => Utilities.GetMsiCommandLineParams("cmt.msi", InstallScenario.UnsupportedPreviousVersionInstalled, true));
        }
    }

    public class InstallBootArgumentTests
    {
        [Fact]
        public void ConnectionStringToDictionary_LowerCasesKeysAndSkipsMalformedPairs()
        {
            // The input holds an empty pair, a value containing "=", and SERVER twice in different
            // case.
            Dictionary<string, string> tokens = Utilities.ConnectionStringToDictionary(@"Data Source=.\SQLEXPRESS;;Password=a=b;SERVER=one;server=two;");

            // Keys are lower-cased, so server=two overwrites SERVER=one. The pair with a second
            // "=" is dropped, which is why password is absent.
            Assert.Equal(@".\SQLEXPRESS", tokens["data source"]);
            Assert.Equal("two", tokens["server"]);
            Assert.False(tokens.ContainsKey("password"));
            Assert.Throws<ArgumentNullException>(() => Utilities.ConnectionStringToDictionary(null));
        }

        /// <summary>
        /// In these cases a (local) server counts as LOCAL and another host as REMOTE. A dictionary
        /// with neither server nor data source gives UNKNOWN.
        /// </summary>
        [Theory]
        [InlineData("server", @"(local)\SQLEXPRESS", "LOCAL")]
        [InlineData("data source", @"dbhost.example\EVTENIA", "REMOTE")]
        [InlineData("initial catalog", "CloudMigration", "UNKNOWN")]
        public void IdentifyDbType_ClassifiesTheServer(string key, string value, string expected)
        {
            Assert.Equal(expected, Utilities.IdentifyDbType(new Dictionary<string, string> { { key, value } }).ToString());
        }

        [Fact]
        public void ParseCmdArgs_SetsTheSwitchesCaseInsensitively()
        {
            // Switches match in any case: /S sets silent, /NoChecks suppresses all three checks,
            // and /installredist and /upgrade set their own flags.
            CmdLineParser.CmdSwitches switches = CmdLineParser.ParseCmdArgs(new[] { "/S", "/NoChecks", "/installredist", "/upgrade" });

            Assert.True(switches.IsSilent && switches.ShouldInstallRedist && switches.ForceUpgrade);
            Assert.True(switches.IsWifCheckSuppressed && switches.IsSecCheckSuppressed && switches.IsDbCheckSuppressed);
            Assert.False(switches.IsUninstall);
        }

        [Fact]
        public void ParseCmdArgs_RejectsAnUnknownSwitch()
        {
            // A valid /s before it does not stop the unknown -u from raising
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => CmdLineParser.ParseCmdArgs(new[] { "/s", "-u" }));
        }
    }
}
