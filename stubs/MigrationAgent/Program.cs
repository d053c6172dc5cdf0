// Stand-in for the migration agent EvteniaMigrationAgent.exe, which cannot be had here.
// It takes the arguments CidUpdater passes and does that work on the package folder:
//   -action prepare -packagepath <share> -t file [-checksum <sum>] [-debug]
//       checks that <share>\WindowsPackage holds EvteniaSetup.exe, sav.cfg, migration.csv and
//       RunCloudInstaller.bat and, with -checksum, that the package checksum matches: SHA-256 (hex)
//       over the files' SHA-1 hex strings, lower-cased, sorted and joined (as CidUpdater builds it).
//   -action deploy -packagepath <share> -t file
//       records the deployment: writes deployment.txt into the package folder and appends the
//       package folder to the agent's own record (agent-deployments.txt beside this program).
//   -action cleanup -t file
//       removes what deploy left: each recorded deployment.txt, then the record itself;
//       CidCleanupFailed when one of them cannot be removed.
// Exit code 0 or a MigrationAgentError value (Common CommonEnums.cs; the values used are repeated
// below, so the program runs alone from the agent folder). An AbortRequest file in the package folder gives
// AbortRequestSignalDetected, as the enum describes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Evtenia.MigrationAgent.StandIn
{
    /// <summary>
    /// The MigrationAgentError values this stand-in returns.
    /// </summary>
    public enum MigrationAgentError
    {
        Success = 0,
        ParameterParsingFailed = 1,
        ParameterValidationFailed = 2,
        AbortRequestSignalDetected = 4,
        UnexpectedException = 6,
        LocalPackageVerificationFailed = 9,
        CidCleanupFailed = 11,
        CidDeployFailed = 12,
        SourcePackageVerificationFailed = 14
    }

    public static class Program
    {
        private const string PackageFolderName = "WindowsPackage";
        private const string DeploymentFileName = "deployment.txt";
        private static readonly string[] PackageFiles = { "EvteniaSetup.exe", "sav.cfg", "migration.csv", "RunCloudInstaller.bat" };

        private static string RecordPath => Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "agent-deployments.txt");

        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("-"))
                {
                    return Exit(MigrationAgentError.ParameterParsingFailed, "unexpected argument " + args[i]);
                }

                bool hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("-");
                options[args[i].Substring(1)] = hasValue ? args[++i] : string.Empty;
            }

            options.TryGetValue("action", out string action);
            options.TryGetValue("packagepath", out string packagePath);
            if (!options.TryGetValue("t", out string transport) || transport != "file")
            {
                return Exit(MigrationAgentError.ParameterValidationFailed, "-t file is required");
            }

            try
            {
                switch (action)
                {
                    case "prepare":
                        return Prepare(packagePath, options.TryGetValue("checksum", out string checksum) ? checksum : null);
                    case "deploy":
                        return Deploy(packagePath);
                    case "cleanup":
                        return Cleanup();
                    default:
                        return Exit(MigrationAgentError.ParameterValidationFailed, "unknown action " + action);
                }
            }
            catch (Exception ex)
            {
                return Exit(MigrationAgentError.UnexpectedException, ex.Message);
            }
        }

        private static int Prepare(string packagePath, string checksum)
        {
            if (string.IsNullOrEmpty(packagePath))
            {
                return Exit(MigrationAgentError.ParameterValidationFailed, "-packagepath is required");
            }

            string folder = Path.Combine(packagePath, PackageFolderName);
            if (File.Exists(Path.Combine(folder, "AbortRequest")))
            {
                return Exit(MigrationAgentError.AbortRequestSignalDetected, "abort request found");
            }

            if (PackageFiles.Any(name => !File.Exists(Path.Combine(folder, name))))
            {
                return Exit(MigrationAgentError.SourcePackageVerificationFailed, "package incomplete in " + folder);
            }

            if (checksum != null && !string.Equals(checksum, PackageChecksum(folder), StringComparison.OrdinalIgnoreCase))
            {
                return Exit(MigrationAgentError.LocalPackageVerificationFailed, "package checksum mismatch");
            }

            return Exit(MigrationAgentError.Success, "package prepared: " + folder);
        }

        private static int Deploy(string packagePath)
        {
            string folder = Path.Combine(packagePath ?? string.Empty, PackageFolderName);
            if (string.IsNullOrEmpty(packagePath) || !File.Exists(Path.Combine(folder, "migration.csv")))
            {
                return Exit(MigrationAgentError.CidDeployFailed, "no prepared package at " + folder);
            }

            File.WriteAllText(Path.Combine(folder, DeploymentFileName), DateTime.UtcNow.ToString("o") + Environment.NewLine);
            File.AppendAllText(RecordPath, folder + Environment.NewLine);
            return Exit(MigrationAgentError.Success, "package deployed: " + folder);
        }

        private static int Cleanup()
        {
            if (File.Exists(RecordPath))
            {
                foreach (string folder in File.ReadAllLines(RecordPath).Where(line => line.Length > 0).Distinct())
                {
                    string deployment = Path.Combine(folder, DeploymentFileName);
                    if (!Directory.Exists(folder))
                    {
                        continue;
                    }

                    try
                    {
                        File.Delete(deployment);
                    }
                    catch (Exception ex)
                    {
                        return Exit(MigrationAgentError.CidCleanupFailed, ex.Message);
                    }
                }

                File.Delete(RecordPath);
            }

            return Exit(MigrationAgentError.Success, "cleanup done");
        }

        private static string PackageChecksum(string folder)
        {
            var parts = new List<string>();
            using (var sha1 = SHA1.Create())
            {
                foreach (string name in PackageFiles)
                {
                    parts.Add(Hex(sha1.ComputeHash(File.ReadAllBytes(Path.Combine(folder, name)))));
                }
            }

            parts.Sort();
            using (var sha256 = SHA256.Create())
            {
                return Hex(sha256.ComputeHash(Encoding.UTF8.GetBytes(string.Concat(parts))));
            }
        }

        private static string Hex(byte[] bytes) => string.Concat(bytes.Select(b => b.ToString("x2")));

        private static int Exit(MigrationAgentError code, string message)
        {
            Console.WriteLine("EvteniaMigrationAgent (stand-in): " + message + " -> " + code);
            return (int)code;
        }
    }
}
