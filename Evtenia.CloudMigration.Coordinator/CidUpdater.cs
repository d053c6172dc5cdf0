/*
 * Assembles a cloud migration package under a network share named after this computer, and runs an
 * external migration agent executable to prepare, deploy or clean it up. UpdatePackage is the main
 * path. It pulls the endpoint list and latest job id from a data provider, writes the migration
 * list, launcher script, bootstrapper copy and sav.cfg into the package folder, and folds their
 * SHA-1 hashes into one SHA-256 package checksum that it hands to the agent's prepare run. The
 * file writes and deletes share one retry pattern, driven by the retry count and interval in the
 * configuration options. Every agent run is gated by a signature check, and the agent arguments
 * embed ShareLocation, so the path properties and argument strings must stay consistent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using log4net;
using Evtenia.CloudMigration.Cloud;
using Evtenia.CloudMigration.Common;

namespace Evtenia.CloudMigration.Coordinator
{
    public class CidUpdater : ICidUpdater
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string EndpointMigrationListFileName = "migration.csv";
        private const string BootStrapperName = "EvteniaSetup.exe";
        private const string OldBootStrapperName = "EvteniaInstall.exe";
        private const string SumRegistyPath = @"SYSTEM\CurrentControlSet\services\SUM";
        private const string SavCfgFileName = "sav.cfg";
        private const string EvteniaMigrationVersion = "1";
        private const string RunCloudInstallerName = "RunCloudInstaller.bat";
        private const string AfterLine = "AfterScript=[RunAlways,None]%ScriptPath%\\RunCloudInstaller.bat";
        private const string ErrorLine = "ErrorScript=[RunAlways,None]%ScriptPath%\\RunCloudInstaller.bat";
        /// <summary>
        /// Counts launches of the agent process, not retries: 2 means one first run plus one more.
        /// </summary>
        private const int MaxAttemptsToRunMigrationAgent = 2;

        private readonly IConfigurationOptions configOptions;

        /// <summary>
        /// Fixed contents that UpdateSavCfg writes as sav.cfg. Its ScriptFiles entry names the same
        /// three files the package folder receives (bootstrapper, migration list and launcher). The
        /// text is also hashed in UpdatePackage, so any edit here changes the package checksum.
        /// </summary>
        internal readonly string SavCfgText = "[Scripts]" + Environment.NewLine +
                                              "ScriptFiles=EvteniaSetup.exe,migration.csv,RunCloudInstaller.bat" + Environment.NewLine +
                                              "AfterScript=[RunAlways,None]%ScriptPath%\\RunCloudInstaller.bat" + Environment.NewLine +
                                              "ErrorScript=[RunAlways,None]%ScriptPath%\\RunCloudInstaller.bat";

        /// <summary>
        /// Inverts the caller's flag into the options' ignore setting while keeping the
        /// bootstrapper integrity check on; for example, new CidUpdater(false) skips only the agent
        /// signature check.
        /// </summary>
        public CidUpdater(bool verifyMigrationAgentSig = true) : this(new ConfigurationOptions(ignoreBootstrapperChecksum:false, ignoreMigrationAgentSignatureCheck:!verifyMigrationAgentSig))
        {
        }

        public CidUpdater(IConfigurationOptions configurationOptions)
        {
            // The defaults run in this order because the prepare and deploy arguments copy
            // ShareLocation as it stands when they are built; a later change to ShareLocation
            // reaches the agent only if those two setters are called again.
            SetDefaultShareLocation();
            SetDefaultMigrationAgentLocation();
            SetDefaultPackageFolderName();
            SetDefaultMigrationAgentPrepareArgs();
            SetDefaultMigrationAgentDeployArgs();
            SetDefaultMigrationAgentCleanUpArgs();
            // A null options object falls back to default ConfigurationOptions, whose retry count
            // and interval drive every retry loop below.
            configOptions = configurationOptions ?? new ConfigurationOptions();
        }
        
        public string ShareLocation { get; set; }

        public string PackageFolderName { get; set; }

        public string MigrationAgentPath { get; set; }


        /// <summary>
        /// Write-only from outside: UpdatePackage sets it, and RunMigrationAgentPrepare reads it to
        /// add the -checksum argument.
        /// </summary>
        public string PackageChecksum { private get; set; }

        internal string MigrationAgentPrepareArgs { get; set; }

        internal string MigrationAgentDeployArgs { get; set; }

        internal string MigrationAgentCleanUpArgs { get; set; }

        public void SetDefaultShareLocation()
        {
            var systemEnvironment = new SystemEnvironment();
            // Yields a UNC path of the form \\<computer>\EvteniaUpdate\CloudMigrationPackage, so
            // the share sits on this machine under its own network name.
            var updateLocation = @"\\" + systemEnvironment.ComputerName + @"\EvteniaUpdate";
            ShareLocation = Path.Combine(updateLocation, "CloudMigrationPackage");
        }

        public void SetDefaultMigrationAgentLocation()
        {
            // Resolves against the Program Files folder of the running process, so a 32-bit
            // process on 64-bit Windows gets the x86 folder.
            MigrationAgentPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Evtenia\MigrationAgent\EvteniaMigrationAgent.exe");
        }

        public void SetDefaultPackageFolderName()
        {
            PackageFolderName = "WindowsPackage";
        }

        public void SetDefaultMigrationAgentPrepareArgs()
        {
            // With the default share this yields -action prepare -packagepath
            // "\\<computer>\EvteniaUpdate\CloudMigrationPackage" -t file. The quotes keep a path
            // with spaces as one argument, and the path is the share root, not the package
            // subfolder.
            MigrationAgentPrepareArgs =
                "-action prepare -packagepath \"" + ShareLocation + "\" -t file";
        }

        public void SetDefaultMigrationAgentDeployArgs()
        {
            MigrationAgentDeployArgs = "-action deploy -packagepath \"" + ShareLocation + "\" -t file";
        }

        public void SetDefaultMigrationAgentCleanUpArgs()
        {
            // Cleanup passes no package path, unlike prepare and deploy.
            MigrationAgentCleanUpArgs =
                "-action cleanup -t file";
        }

        public virtual void CopyCloudBootstrapperToPackage(IBootstrapperStorage bootstrapperStorage, bool skipBootstrapperCheck)
        {
            if (bootstrapperStorage == null)
            {
                throw new ArgumentNullException(nameof(bootstrapperStorage));
            }

            var bootstrapperPath = bootstrapperStorage.GetBootstrapperPath(Platform.Windows);
            // Only the source is checked for existence here, and a missing file fails at once
            // without entering the retry loop.
            if (!File.Exists(bootstrapperPath))
            {
                Logger.Error("Bootstrapper location is invalid or file does not exist.");
                throw new CidOperationException("Failed to copy the bootstrapper");
            }

            // The integrity check runs unless the caller passes true; UpdatePackage passes the
            // options' IgnoreBootstrapperChecksum.
            if (!skipBootstrapperCheck && !bootstrapperStorage.VerifyBootstrapperIntegrity(Platform.Windows, bootstrapperPath))
            {
                Logger.Error("Failed to verify the integrity of the bootstrapper.");
                throw new CidOperationException("Failed to copy the bootstrapper");
            }

            // The bootstrapper is renamed to EvteniaSetup.exe inside the package folder, which
            // must already exist; UpdatePackage creates it before calling this.
            var destination = Path.Combine(ShareLocation, PackageFolderName, BootStrapperName);
            // Shared retry pattern: each failed attempt is logged and followed by a sleep of the
            // configured interval, including after the last attempt, before the exception below.
            // With a retry count of 0 or less, no copy is tried and the method throws at once.
            // Overwrite is allowed so that an older copy is replaced.
            for (var attempts = 1; attempts <= configOptions.NumberOfDatabaseCallRetries; attempts++)
            {
                try
                {
                    File.Copy(bootstrapperPath, destination, true);
                    return;
                }
                catch (Exception ex)
                {
                    Logger.WarnFormat("Failed to copy ({0}) to update location ({1}), error: {2}", BootStrapperName, destination, ex.Message);
                }

                Thread.Sleep(configOptions.DatabaseCallRetryIntervalInMilliseconds);
            }
            throw new CidOperationException("Failed to copy the bootstrapper");
        }

        public virtual void CreateCloudInstallerInPackage(IRunCloudInstallerBuilder builder)
        {
            // Writes builder.Text as the launcher batch file under the same retry rule. A null
            // builder fails inside the try, so it is logged and retried like any other failure.
            var destination = Path.Combine(ShareLocation, PackageFolderName, RunCloudInstallerName);
            for (var attempts = 1; attempts <= configOptions.NumberOfDatabaseCallRetries; attempts++)
            {
                try
                {
                    File.WriteAllText(destination, builder.Text);
                    return;
                }
                catch (Exception ex)
                {
                    Logger.WarnFormat("Failed to create ({0}) in update location ({1}), error: {2}", RunCloudInstallerName, destination, ex.Message);
                }

                Thread.Sleep(configOptions.DatabaseCallRetryIntervalInMilliseconds);
            }
            throw new CidOperationException("Failed to create the launcher");
        }

        public List<string> GenerateMigrationList(IList<string> migrationList, int rolloutNumber)
        {
            if (migrationList == null)
            {
                throw new ArgumentNullException(nameof(migrationList));
            }

            // ToList copies the input, so the caller's list stays unchanged while the two header
            // lines are inserted.
            var migrationFile = migrationList.ToList();

            // The header's third field is the input count plus one. For example, 3 computers give
            // "EvteniaMigration,1,4", and the file ends up with 5 lines once the options line is
            // added.
            var firstLine = "EvteniaMigration," + EvteniaMigrationVersion + "," +
                            (migrationList.Count + 1);
            migrationFile.Insert(0, firstLine);

            // With rollout 7 the line reads Options,rebootxp:prompt,reboot2003:prompt,rollout:7,
            // and it becomes the second line, directly after the header.
            var optionsLine = new StringBuilder();
            optionsLine.Append("Options,");
            optionsLine.Append("rebootxp:" + RebootOption.Prompt.ToString().ToLower());
            optionsLine.Append(",reboot2003:" + RebootOption.Prompt.ToString().ToLower());
            optionsLine.Append(",rollout:" + rolloutNumber);
            migrationFile.Insert(1, optionsLine.ToString());

            return migrationFile;
        }

        public virtual void UpdateEndpointMigrationList(IList<string> migrationList)
        {
            var packageFolderPath = Path.Combine(ShareLocation, PackageFolderName);
            // A missing folder is only logged here; the write below then fails on each attempt and
            // ends in the CidOperationException.
            if (!Directory.Exists(packageFolderPath))
            {
                Logger.ErrorFormat("Sub-folder {0} does not exist in location {1}", PackageFolderName, ShareLocation);
            }

            var fullPath = Path.Combine(packageFolderPath, EndpointMigrationListFileName);

            for (var attempts = 1; attempts <= configOptions.NumberOfDatabaseCallRetries; attempts++)
            {
                try
                {
                    // WriteAllLines ends every line, the last one included, with a newline, and
                    // UpdatePackage mirrors this layout when it hashes the list.
                    File.WriteAllLines(fullPath, migrationList);
                    return;
                }
                catch (Exception ex)
                {
                    Logger.WarnFormat("Failed to update migration list {0} on attempt {1}: {2}", fullPath, attempts, ex.Message);
                }

                Thread.Sleep(configOptions.DatabaseCallRetryIntervalInMilliseconds);
            }
            throw new CidOperationException("Failed to update the migration list");
        }

        public virtual void CleanUpPackageLocation()
        {
            // A missing share is an error here, unlike the silent success of DeleteFile and
            // DeleteDirectory on missing paths.
            if (!Directory.Exists(ShareLocation))
            {
                Logger.ErrorFormat("The package path for cleaning up does not exist: {0}.", ShareLocation);
                throw new FileNotFoundException("The package share location does not exist.");
            }

            // An empty share returns early, without the success log.
            if (!Directory.EnumerateFileSystemEntries(ShareLocation, "*.*", SearchOption.AllDirectories).Any())
            {
                return;
            }

            try
            {
                // Deletes the top-level files first, then every directory at any depth. Nested
                // directories already removed by their parent's recursive delete are skipped by
                // DeleteDirectory's existence check. The share folder itself is kept.
                var files = Directory.GetFiles(ShareLocation);
                foreach (var f in files) DeleteFile(f);

                var directories = Directory.GetDirectories(ShareLocation, "*.*", SearchOption.AllDirectories);
                foreach (var d in directories) DeleteDirectory(d);
            }
            catch (Exception ex)
            {
                // Any failure, including the exceptions DeleteFile or DeleteDirectory throw after
                // their retries, is rethrown as CidOperationException. Entries deleted before the
                // failure stay deleted.
                Logger.ErrorFormat("Failed to clean up package location: {0}.", ex.Message);
                throw new CidOperationException("Failed to clean up package location after failed migration agent execution");
            }

            Logger.InfoFormat("Successfully cleaned up:  {0}", ShareLocation);
        }

        public virtual void CleanUpCidLocations()
        {
            Logger.DebugFormat("Deploying package to all CID locations...");
            // Any agent result other than Success, including a failed signature check, becomes a
            // CidOperationException.
            var result = RunMigrationAgentCleanUp();

            if (result != (int)MigrationAgentError.Success)
            {
                throw new CidOperationException("Failed to run migration agent to cleanup the CIDs.");
            }
        }

        public virtual int RunMigrationAgentPrepare()
        {
            // With no checksum, the argument string ends in a trailing space; otherwise it ends
            // with -checksum followed by the value UpdatePackage computed.
            var checkSumArgs = string.IsNullOrWhiteSpace(PackageChecksum) ? string.Empty : $"{"-checksum"} {PackageChecksum}";
            return RunMigrationAgent(MigrationAgentPath, $"{MigrationAgentPrepareArgs} {checkSumArgs}");
        }

        public virtual int RunMigrationAgentDeploy()
        {
            return RunMigrationAgent(MigrationAgentPath, MigrationAgentDeployArgs);
        }

        public virtual int RunMigrationAgentCleanUp()
            => RunMigrationAgent(MigrationAgentPath, MigrationAgentCleanUpArgs);

        public virtual int RunMigrationAgent(string migrationAgentLocation, string parameters)
        {
            Logger.DebugFormat("Migration agent full path: {0}", migrationAgentLocation);
            var args = new StringBuilder(parameters);
            // When debug logging is on, the agent is also switched into debug mode.
            args.Append(Logger.IsDebugEnabled ? " -debug" : string.Empty);

            var remainingAttempts = MaxAttemptsToRunMigrationAgent;
            var processExitCode = 0;
            // The signature is checked once, before any launch; on failure its own error code is
            // returned and no process is started.
            if (!VerifyMigrationAgentSignature(migrationAgentLocation))
            {
                Logger.Error("Failed to run migration agent: could not authenticate the signature of migration agent.");
                return (int)MigrationAgentError.MigrationAgentInvalidSigningCertificate;
            }

            while (remainingAttempts > 0)
            {
                using (var process = new Process())
                {
                    var startInfo = new ProcessStartInfo
                    {
                        WindowStyle = ProcessWindowStyle.Hidden,
                        FileName = migrationAgentLocation,
                        Arguments = args.ToString()
                    };
                    process.StartInfo = startInfo;

                    Logger.DebugFormat("Running migration agent, attempt {0}...", MaxAttemptsToRunMigrationAgent + 1 - remainingAttempts);
                    try
                    {
                        // An exception while starting or waiting is not retried and returns
                        // UnexpectedError.
                        process.Start();
                        process.WaitForExit();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Failed to run migration agent, exception: ", ex);
                        return (int)MigrationAgentError.UnexpectedError;
                    }

                    processExitCode = process.ExitCode;
                    if (processExitCode == (int)MigrationAgentError.Success)
                    {
                        Logger.DebugFormat("Migration agent ran successfully.");
                        return processExitCode;
                    }
                    Logger.ErrorFormat($"Failed to run migration agent, process exit code: {process.ExitCode} ({(MigrationAgentError)process.ExitCode})");
                }

                // A failed exit code uses up one attempt. For example, two runs that both exit
                // with code 5 return 5 after two sleeps, the second of which follows the final
                // attempt.
                remainingAttempts--;
                Thread.Sleep(configOptions.DatabaseCallRetryIntervalInMilliseconds);
            }
            Logger.ErrorFormat("Failed to run migration agent after {0} attempts.", MaxAttemptsToRunMigrationAgent);
            return processExitCode;
        }

        public virtual void UpdateSavCfg()
        {
            var destination = Path.Combine(ShareLocation, PackageFolderName, SavCfgFileName);

            for (var attempts = 1; attempts <= configOptions.NumberOfDatabaseCallRetries; attempts++)
            {
                try
                {
                    // Overwrites sav.cfg with SavCfgText under the shared retry rule; these
                    // failures are logged at error level rather than warning.
                    File.WriteAllText(destination, SavCfgText);
                    return;
                }
                catch (Exception ex)
                {
                    Logger.ErrorFormat("Failed to update sav.cfg on attempt {0}: {1}", attempts, ex.Message);
                }

                Thread.Sleep(configOptions.DatabaseCallRetryIntervalInMilliseconds);
            }
            throw new CidOperationException("Failed to update sav.cfg");
        }

        /// <summary>
        ///     Deletes a single file from a given path with retries.
        /// </summary>
        /// <param name="fullPath">Full path including the name of the file that is to be deleted.</param>
        public void DeleteFile(string fullPath)
        {
            if (fullPath == null)
            {
                throw new ArgumentNullException(nameof(fullPath));
            }

            // A missing file counts as success, so calling this for an already removed path
            // returns without error.
            if (!File.Exists(fullPath))
            {
                Logger.DebugFormat("Silent delete success: file path does not exist: {0}.", fullPath);
                return;
            }
            Logger.DebugFormat("Deleting {0}...", fullPath);
            for (var attempts = 1; attempts <= configOptions.NumberOfDatabaseCallRetries; attempts++)
            {
                try
                {
                    File.Delete(fullPath);
                    return;
                }
                catch (Exception ex)
                {
                    Logger.WarnFormat("Failed to delete {0} on attempt {1}: {2}", fullPath, attempts, ex.Message);
                }

                Thread.Sleep(configOptions.DatabaseCallRetryIntervalInMilliseconds);
            }
            // Once all retries fail, FileLoadException is thrown, and CleanUpPackageLocation wraps
            // it in CidOperationException.
            throw new FileLoadException("Deletion of file failed.");
        }

        /// <summary>
        ///     Deletes a directory, including files and subdirectories, from a given path with retries.
        /// </summary>
        /// <param name="fullPath">Full path including the name of the directory that is to be deleted.</param>
        public void DeleteDirectory(string fullPath)
        {
            if (fullPath == null)
            {
                throw new ArgumentNullException(nameof(fullPath));
            }

            if (!Directory.Exists(fullPath))
            {
                Logger.DebugFormat("Silent delete success: directory path does not exist: {0}.", fullPath);
                return;
            }

            Logger.DebugFormat("Deleting {0}...", fullPath);

            for (var attempts = 1; attempts <= configOptions.NumberOfDatabaseCallRetries; attempts++)
            {
                try
                {
                    // The recursive delete removes the contents and the folder itself in one call.
                    Directory.Delete(fullPath, true);
                    return;
                }
                catch (Exception ex)
                {
                    Logger.WarnFormat("Failed to delete {0} on attempt {1}: {2}", fullPath, attempts, ex.Message);
                }

                Thread.Sleep(configOptions.DatabaseCallRetryIntervalInMilliseconds);
            }
            // Once all retries fail, DirectoryNotFoundException is thrown, and
            // CleanUpPackageLocation wraps it in CidOperationException.
            throw new DirectoryNotFoundException("Deletion of directory failed.");
        }

        /// <summary>
        /// Reports failure as false rather than throwing: any exception from the provider, the file
        /// steps or a cleanup is logged and becomes false. A prepare run that does not return
        /// Success empties the whole share before returning false.
        /// </summary>
        public virtual bool UpdatePackage(IEndpointDataProviderSec secDataProvider, bool appendGroupPath, IBootstrapperStorage bootstrapperStorage, IRunCloudInstallerBuilder builder)
        {
            Logger.Debug("Updating package...");
            try
            {
                var migrationList = secDataProvider.GetEndpointMigrationList(appendGroupPath);
                (int id, var startTime) = secDataProvider.GetLatestMigrationJobId();

                var packageLocation = Path.Combine(ShareLocation, PackageFolderName);
                var runCloudInstallerFilePath = Path.Combine(ShareLocation, PackageFolderName, RunCloudInstallerName);
                var bootstrapperPath = bootstrapperStorage.GetBootstrapperPath(Platform.Windows);

                // A leftover bootstrapper under its older name causes the whole share to be
                // emptied before the new package is written.
                if (File.Exists(Path.Combine(ShareLocation, PackageFolderName, OldBootStrapperName)))
                {
                    CleanUpPackageLocation();
                }

                var checksumList = new List<string>();
                if (!Directory.Exists(packageLocation))
                {
                    Directory.CreateDirectory(packageLocation);
                }

                // The list is built with the job id as the rollout number.
                var migrationFileLines = GenerateMigrationList(migrationList, id);

                // The bootstrapper is hashed from its storage path before it is copied, while
                // sav.cfg and the migration list are hashed from their in-memory text. The
                // trailing newline mirrors the line endings WriteAllLines produces for the list.
                checksumList.Add(CalculateFileChecksum(bootstrapperPath));
                checksumList.Add(HashHelper.CalculateSha1AsString(SavCfgText));
                checksumList.Add(HashHelper.CalculateSha1AsString(string.Join(Environment.NewLine, migrationFileLines) + Environment.NewLine));

                // The launcher is the only file hashed from disk after it is written, so it must
                // be created before its checksum is taken.
                CreateCloudInstallerInPackage(builder);
                checksumList.Add(CalculateFileChecksum(runCloudInstallerFilePath));

                UpdateEndpointMigrationList(migrationFileLines);
                CopyCloudBootstrapperToPackage(bootstrapperStorage, configOptions.IgnoreBootstrapperChecksum);
                UpdateSavCfg();

                // Sorting makes the combined value independent of the order in which the four
                // hashes were added. They are lowercased, concatenated and hashed with SHA-256
                // into PackageChecksum, which the prepare run below passes to the agent.
                checksumList.Sort();
                var checksumString = new StringBuilder();
                foreach (var checksum in checksumList)
                {
                    checksumString.Append(checksum.ToLower());
                }
                PackageChecksum = HashHelper.Sha256AsString(checksumString.ToString());
                Logger.Info("Checksum creation completed");
                if (RunMigrationAgentPrepare() != (int)MigrationAgentError.Success)
                {
                    CleanUpPackageLocation();
                    Logger.Warn("Failed to run the migration agent to prepare the migration package.The package has been cleaned up.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("Failed to update package: {0}", ex.Message);
                return false;
            }
            Logger.Info("Successfully updated package.");
            return true;
        }
        private static string CalculateFileChecksum(string filePath)
        {
            // Throws FileNotFoundException with the path as its message when the file is absent,
            // and UpdatePackage's catch turns that into false.
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException(filePath);
            }

            using (var fs = File.OpenRead(filePath))
            {
                return HashHelper.CalculateSHA1FileStreamChecksum(fs);
            }
        }

        private bool VerifyMigrationAgentSignature(string migrationAgentLocation)
        {
            var checkSignature = !configOptions.IgnoreMigrationAgentSignatureCheck;
            // Passes when checking is switched off by configuration, or when the Authenticode
            // check of the agent that RunMigrationAgent is about to start succeeds.
            if (!checkSignature || AuthenticodeTools.IsTrusted(migrationAgentLocation, configOptions.MigrationAgentCertificatePartialName, !configOptions.DisableMigrationAgentCertificatePartialNameCheck, false))
            {
                return true;
            }

            Logger.ErrorFormat("Cannot authenticate the signature of Migration Agent at: {0}", migrationAgentLocation);
            return false;
        }
    }
    
}
