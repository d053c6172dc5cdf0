using System;
using System.Collections.Generic;
using System.IO;
using CloudStandIn;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Coordinator;
using Microsoft.Win32;
using SqlServerStandIn;
using Xunit;

namespace Evtenia.CloudMigration.Tests
{
    [CollectionDefinition(Name)]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
        public const string Name = "Stand-ins";
    }

    /// <summary>
    /// Starts the SQL Server and cloud stand-ins in-process on free loopback ports (the cloud one on
    /// a copy of its data folder, so tests may change its files), points the program's own
    /// settings at them in Mono's registry, creates the folders the host would have, and builds the
    /// coordinator as the GUI does (App.cs). Dispose stops both and restores what it changed.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        public const string ToolsKey = @"SOFTWARE\Evtenia\EE\Management Tools";
        public const string MtcKey = ToolsKey + @"\MTC";
        private static readonly string[] BackgroundIntervals =
        {
            "MigrationStateRefreshIntervalInSeconds", "CloudDataRefreshIntervalInSeconds",
            "VersionCheckIntervalInSeconds", "AgentStatusRefreshIntervalInSeconds"
        };

        private readonly List<Action> restore = new List<Action>();
        private readonly HashSet<string> saved = new HashSet<string>();
        private readonly List<IMigrationCoordinator> built = new List<IMigrationCoordinator>();

        public StandInFixture()
        {
            // Every coordinator in this test process talks to the one cloud stand-in, and a response
            // that is abandoned or never read keeps its connection, so Mono's default of 2 per host
            // would leave later requests waiting for their timeout.
            System.Net.ServicePointManager.DefaultConnectionLimit = 100;
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            DataFolder = Path.Combine(Path.GetTempPath(), "cloudstandin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            foreach (string file in Directory.GetFiles(Path.Combine(bin, "data")))
                File.Copy(file, Path.Combine(DataFolder, Path.GetFileName(file)));
            restore.Add(() => Directory.Delete(DataFolder, true));

            Sql = new TdsServer(Path.Combine(bin, "seed.json"));
            ConnectionString = "User ID=cmt;Password=StandIn#2024;Data Source=127.0.0.1," + Sql.Start() + ";Encrypt=False";
            restore.Add(Sql.Stop);
            Cloud = new CloudStandInServer(DataFolder);
            Cloud.Start();
            restore.Add(Cloud.Stop);

            SetValue(ToolsKey, "DatabaseConnectionMtc", ConnectionString);
            SetValue(MtcKey, "CloudUrl", Cloud.BaseUrl + "hub/");
            SetValue(MtcKey, "MetadataUrl", Cloud.BaseUrl + "version/CMT_version.json");
            SetValue(MtcKey, "RulesMetadataUrl", Cloud.BaseUrl + "rules/cmt_rules.xml");
            SetValue(MtcKey, "FeedbackUrl", Cloud.BaseUrl + "mtc");
            SetValue(MtcKey, "EnforceHttpsCheck", "false");
            SetValue(MtcKey, "MtcIgnoreStartupChecks", 1);
            SetValue(MtcKey, "IgnoreBootstrapperSignatureChecks", "true");
            SetValue(MtcKey, "IgnoreMigrationAgentSignatureCheck", "true");

            ProgramData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evtenia", "Cloud Migration Tool");
            if (!Directory.Exists(ProgramData))
            {
                Directory.CreateDirectory(ProgramData);
                restore.Add(() => Directory.Delete(ProgramData, true));
            }

            Coordinator = CreateCoordinator(0);
        }

        public TdsServer Sql { get; }

        public CloudStandInServer Cloud { get; }

        public string ConnectionString { get; }

        public string DataFolder { get; }

        public string ProgramData { get; }

        /// <summary>The shared coordinator; its background tasks are off (interval 0).</summary>
        public IMigrationCoordinator Coordinator { get; }

        /// <summary>
        /// Builds a coordinator as App.cs does, with the background tasks running every
        /// <paramref name="backgroundIntervalSeconds"/> seconds (0 = off). Disposed with the fixture.
        /// </summary>
        public IMigrationCoordinator CreateCoordinator(int backgroundIntervalSeconds)
        {
            foreach (string name in BackgroundIntervals)
                SetValue(MtcKey, name, backgroundIntervalSeconds.ToString());
            // App.cs's arguments (host names neutral here); with true first, config and registry win.
            var options = new ConfigurationOptions(true, true, false, 80, false, false, 5, 500, 120, 1440, 180, 1440, 51, 61, 30, 250, 30, 10000, 100000, 30,
                "https://central.vendor.example", "https://downloads.vendor.example/version/CMT_version.json ", "https://downloads.vendor.example/tools/migration/cmt_rules2_thin.xml",
                2, 10, false, false, CidRuleLevel.LocalLocationsOnLocalHost, "vendor.example", true, "evtenia", false, "evtenia", false, false, true, 30, 4, 60, 1440,
                "http://updates.vendor.example/mtc");
            IMigrationCoordinator coordinator = MigrationCoordinatorFactory.CreateCoordinator(new SystemEnvironment(), options);
            built.Add(coordinator);
            return coordinator;
        }

        /// <summary>Sets an HKLM value; the value it had before is put back on Dispose.</summary>
        public void SetValue(string keyPath, string name, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                if (saved.Add(keyPath + "|" + name))
                {
                    object previous = key.GetValue(name);
                    restore.Add(() =>
                    {
                        using (RegistryKey k = Registry.LocalMachine.CreateSubKey(keyPath))
                        {
                            if (previous == null) k.DeleteValue(name, false);
                            else k.SetValue(name, previous);
                        }
                    });
                }

                key.SetValue(name, value);
            }
        }

        public void Dispose()
        {
            built.ForEach(c => c.Dispose());
            for (int i = restore.Count - 1; i >= 0; i--)
                restore[i]();
        }
    }
}
