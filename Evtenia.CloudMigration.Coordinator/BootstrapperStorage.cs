using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using log4net;
using Evtenia.CloudMigration.Cloud;
using Evtenia.CloudMigration.Common;

namespace Evtenia.CloudMigration.Coordinator
{
    /// <summary>
    /// Files are named "[Platform]-[Checksum]-[Filename]" inside the shared ProgramData folder.
    /// Lookups, checksum parsing and removal of old copies all depend on that name shape.
    /// </summary>
    public class BootstrapperStorage : IBootstrapperStorage
    {
        // We have to record our CPU architecture with the agent filename,
        //  so we can advertise the appropriate bootstrapper to a Migration Agent
        //  based on its own CPU architecture.
        //
        // Note that we will never get an Agent status notify back from a Migration
        //  Agent unless we advertise the correct agent for the CPU architecture,
        //  because the agent fails to install most bootstrappers.
        //  E.g. If we try to feed a 64-bit bootstrapper to a 32-bit Migration Agent
        //       then the installation will silently fail on the endpoint.
        //       Most bootstrappers do not work when advertised to machines with mismatched CPU architectures.
        private const string BootstrapFilenameSeparator = "-";
        /// <summary>
        /// Swapped in for invalid path characters and for the separator itself, so that an embedded
        /// "-" cannot shift the fields of the filename.
        /// </summary>
        private const string UnwantedCharReplacement = "_";

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public BootstrapperStorage(IDataPersistence dataPersistence)
        {
            DataPersistence = dataPersistence;
        }

        private IDataPersistence DataPersistence { get; }

        /// <summary>Get the local path that the bootstrapper is stored at.</summary>
        public string GetBootstrapperPath(Platform platform)
        {
            // If several copies for a platform exist, which one is returned depends on the order
            // Directory.GetFiles lists them. It is null when there are none or the folder cannot
            // be read.
            return GetLocalFilePaths(platform).FirstOrDefault();
        }

        /// <summary>Get the checksum of the last downloaded bootstrapper file.</summary>
        public string GetBootstrapperChecksum(Platform platform)
        {
            var path = GetBootstrapperPath(platform);
            // The checksum comes from the filename, not from hashing the file. It is an empty
            // string when the name does not split into fields.
            return path == null ? null : GetChecksumFromFilePath(path);
        }

        /// <summary>Get the datetime stamp of the last downloaded bootstrapper file.</summary>
        public DateTime? GetBootstrapperTimestamp(Platform platform)
        {
            var path = GetBootstrapperPath(platform);
            return path == null ? null : GetTimestampFromFilePath(path);
        }

        /// <summary>
        /// Store the bootstrapper locally at an appropriate path with an appropriate filename.
        /// Verifies the digital signature of the stored file unless the check is skipped.
        /// Also removes any previously stored bootstrappers.
        /// </summary>
        /// <param name="platform">The platform of the bootstrapper file being stored.</param>
        /// <param name="checksum">The checksum of the bootstrapper file being stored.</param>
        /// <param name="downloadFilename">The filename of the bootstrapper file being stored.</param>
        /// <param name="contents">The contents of the bootstrapper file being stored.</param>
        /// <param name="validSignature">If the signature check failed, indicate if the signature was valid or invalid</param>
        /// <param name="ignoreSignatureCheck">Used for UnitTesting.  This parameter must be false in production code.</param>
        /// <param name="expectedCertificatePartialName">Check the certificate partial name in addition to trust chain.</param>
        /// <param name="enableCertificateNameCheck">(default:true) Enable certificate partial name check</param>
        /// <param name="localRevocationCheckOnly">(default:false) Set this to true to use the local certificate revocation list only.</param>
        /// <returns>True if the file was successfully stored and its signature verified, otherwise false.</returns>
        public bool StoreBootstrapper(Platform platform, string checksum, string downloadFilename,
            byte[] contents, out bool validSignature, bool ignoreSignatureCheck,
            string expectedCertificatePartialName, bool enableCertificateNameCheck = true,
            bool localRevocationCheckOnly = false)
        {
            // Generate a local filepath for the platform based on the checksum and the remote
            //  filename, and write the binary data.
            var newFilePath = GenerateLocalFilePath(downloadFilename, checksum, platform);

            // This stays true on every return path except when signature verification fails and no
            // earlier copy is found.
            validSignature = true;

            // Write all the bootstrapper content to its new filepath.
            try
            {
                // FileMode.Create overwrites any file with the same name. Storing the same
                // platform, checksum and name again therefore replaces that copy in place.
                using (var writer = new BinaryWriter(new FileStream(newFilePath, FileMode.Create)))
                {
                    writer.Write(contents);
                }
            }
            catch (SecurityException ex)
            {
                Logger.WarnFormat("Could not store bootstrapper file, {0}, error: {1}", newFilePath, ex.Message);
                return false;
            }
            catch (IOException ex)
            {
                Logger.WarnFormat("Could not store bootstrapper file, {0}, error: {1}", newFilePath, ex.Message);
                return false;
            }

            // In a testing context the signature check can be skipped.
            if (!ignoreSignatureCheck && 
                (!AuthenticodeTools.IsTrusted(
                    newFilePath,
                    expectedCertificatePartialName,
                    enableCertificateNameCheck,
                    localRevocationCheckOnly)))
            {
                Logger.ErrorFormat("Could not verify the digital signature of new bootstrapper, {0}. Deleting...",newFilePath);

                // If the platform's list holds nothing but the new file, or nothing at all, there
                // is no earlier copy to fall back on.
                if (GetLocalFilePaths(platform).All(file => file == newFilePath))
                {
                    // This is the first bootstrapper we've ever downloaded. There is no fallback yet.
                    validSignature = false;
                }
                else
                {
                    Logger.Info("Using the previous boostrapper.");
                }

                // The file is deleted even when it cannot be verified. A failed delete is only
                // logged, so an untrusted file can remain on disk and be returned by
                // GetBootstrapperPath.
                try
                {
                    // Remove it. Whether the error is that the signature is wrong, or the signature could not be verified, we don't trust it.
                    File.Delete(newFilePath);
                }
                catch (IOException ex)
                {
                    Logger.WarnFormat("Could not remove existing bootstrapper file, {0}, error: {1}", newFilePath, ex.Message);
                }
                catch (UnauthorizedAccessException ex)
                {
                    Logger.WarnFormat("Could not remove existing bootstrapper file, {0}, error: {1}", newFilePath, ex.Message);
                }

                // This returns false in both branches; validSignature tells the caller whether an
                // earlier copy still remains.
                return false;
            }

            // We've written the file. We can now delete the obsolete old ones.
            // Generate and save the bootstrapper checksum into the bootstrapper metadata,
            // in case it gets accidentally overwritten or corrupted.
            PersistBootstrapperCalculatedChecksum(platform, newFilePath);

            // Delete the others already to ensure that
            //  we dont accidentally use an old bootstrapper if we crash.
            // We are deleting any previously downloaded bootstrappers with a 
            //  different name that we downloaded previously.
            var obsoleteFiles = GetLocalFilePaths(platform).Where(file => file != newFilePath);
            // Each delete failure is logged and skipped, so a failed delete leaves several copies
            // for one platform in the folder.
            foreach (var oldFile in obsoleteFiles)
            {
                try
                {
                    File.Delete(oldFile);
                }
                catch (IOException ex)
                {
                    Logger.WarnFormat("Could not remove existing bootstrapper file, {0}, error: {1}", oldFile,
                       ex.Message);
                }
                catch (UnauthorizedAccessException ex)
                {
                    Logger.WarnFormat("Could not remove existing bootstrapper file, {0}, error: {1}", oldFile,
                       ex.Message);
                }
            }

            return true;
        }

        /// <summary>
        /// Verifies the bootstrapper anti-tamper integrity (the checksum) has not been altered.
        /// </summary>
        /// <param name="platform">The platform agent type we're verifying (varies per CPU/OS).</param>
        /// <param name="filePath">The local filepath of the bootstrapper.</param>
        /// <returns>
        ///     True if there was no tampering, i.e. the calculated checksum matches the stored checksum, so the
        ///     integrity verification succeeded.
        /// </returns>
        public bool VerifyBootstrapperIntegrity(Platform platform, string filePath)
        {
            var calculatedChecksum = CalculateChecksum(filePath);

            // Metadata is keyed by the platform name, the same key
            // PersistBootstrapperCalculatedChecksum uses when saving.
            var currentPersistedData = DataPersistence.LoadPersistedData(PersistedDataType.BootstrapperMetadata, platform.ToString());

            if (currentPersistedData == null)
            {
                // A missing record throws, while a record that was reset returns false, because a
                // computed hash never equals an empty string.
                throw new InvalidOperationException("Failed to retrieve persisted bootstrapper metadata.");
            }

            var persistedChecksum = currentPersistedData.Content;

            // Return if the persisted checksum matches the calculated one for the file on disk.
            return calculatedChecksum.Equals(persistedChecksum);
        }

        public void ResetPersistedMetadata(Platform platform)
        {
            // Clearing the stored checksum makes the next VerifyBootstrapperIntegrity call fail
            // until a new bootstrapper is stored.
            var emptyContents = new PersistedContents(string.Empty, string.Empty, string.Empty);
            DataPersistence.SavePersistedData(PersistedDataType.BootstrapperMetadata, emptyContents, platform.ToString());
        }

        /// <summary>
        /// Gets the common Program Data folder for CoordinatorNT and the
        /// Migration Agent.
        /// </summary>
        /// <returns>The ProgramData folder</returns>
        private static string GetProgramDataFolder()
        {
            // Writes go into this folder without creating it first. If it is missing, the write
            // fails with an IOException and StoreBootstrapper returns false.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
               "Evtenia", "Cloud Migration Tool");
        }

        /// <summary>
        /// Generates an appropriate local filepath, given the bootstrapper's downloaded filename, the checksum, 
        /// and the platform.
        /// </summary>
        /// <param name="downloadedFilename">The filename of the downloaded bootstrapper.</param>
        /// <param name="checksum">The playload checksum of the bootstrapper.</param>
        /// <param name="platform">The platform that the bootstrapper targets.</param>
        /// <returns>The complete filepath to store the bootstrapper at.</returns>
        private static string GenerateLocalFilePath(string downloadedFilename, string checksum, Platform platform)
        {
            // This regex expression matches any character that is invalid in a path or filename.
            var invalidChars = new StringBuilder(new string(Path.GetInvalidPathChars()));
            // Adding the separator to the invalid set keeps each segment free of "-", so the three
            // fields can be split again later.
            invalidChars.Append(BootstrapFilenameSeparator);

            var replacementRegex = "[" + Regex.Escape(invalidChars.ToString()) + "]";

            // Create a custom filename based on: Filename = [Platform]-[Checksum]-[FileName]
            var filenameSegment = Path.GetFileName(downloadedFilename) ?? string.Empty;
            // For example, a download named "setup-x64.msi" becomes the segment "setup_x64.msi".
            filenameSegment = Regex.Replace(filenameSegment, replacementRegex, UnwantedCharReplacement);

            var checksumSegment = checksum ?? string.Empty;
            checksumSegment = Regex.Replace(checksumSegment, replacementRegex, UnwantedCharReplacement);

            var filenameBuilder = new StringBuilder(Regex.Replace(platform.ToString(), replacementRegex, UnwantedCharReplacement));

            filenameBuilder.Append(BootstrapFilenameSeparator);
            filenameBuilder.Append(checksumSegment);
            filenameBuilder.Append(BootstrapFilenameSeparator);
            filenameBuilder.Append(filenameSegment);

            return Path.Combine(GetProgramDataFolder(), filenameBuilder.ToString());
        }

        /// <summary>
        /// Gets all physical bootstrapper files that match a specific platform in the program data folder.
        /// E.g. pass Platform.Win32 to get all downloaded Win32 bootstrappers in all varying versions.
        /// </summary>
        /// <param name="platform">The platform.</param>
        /// <returns>A list of all the local paths to different versions of the applicable bootstrapper.</returns>
        private static IEnumerable<string> GetLocalFilePaths(Platform platform)
        {
            // Construct a regex that verifies a certain file path format is met.
            var regex =
               string.Format("^{0}{1}.*{2}.*$", platform, BootstrapFilenameSeparator, BootstrapFilenameSeparator);
            var folder = GetProgramDataFolder();
            var paths = new List<string>();

            string[] files;
            try
            {
                files = Directory.GetFiles(folder);
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.WarnFormat("Could not access bootstrapper folder: {0}. Exception: {1}", folder, ex.Message);
                return paths;
            }
            catch (DirectoryNotFoundException ex)
            {
                Logger.WarnFormat("Could not find bootstrapper folder: {0}. Exception: {1}", folder, ex.Message);
                return paths;
            }

            // Get all files in directory that match the regex on the filename.
            foreach (var filePath in files)
            {
                // The extension is stripped before matching, but the pattern does not depend on
                // it.
                var currentFilename = Path.GetFileNameWithoutExtension(filePath);

                // Include this filepath in the list of paths that match the bootstrapper format.
                if (currentFilename != null && Regex.IsMatch(currentFilename, regex))
                {
                    // GetFiles already returns full paths, and Path.Combine keeps the second
                    // argument when it is rooted, so this yields filePath unchanged.
                    paths.Add(Path.Combine(folder, filePath));
                }
            }

            return paths;
        }

        /// <summary>
        /// Gets the original checksum value, appended to a platform-specific bootstrapper filename.
        /// Format 'x86-Checksum-Filename'.
        /// </summary>
        /// <param name="filePath">The path to the platform version of the filname e.g. 'C:\folder\x86-Checksum-Bootstrapper.msi'.</param>
        /// <returns>The checksum string, or an empty string if the filename does not match the format.</returns>
        private static string GetChecksumFromFilePath(string filePath)
        {
            var filename = Path.GetFileNameWithoutExtension(filePath) ?? string.Empty;
            // The match is unanchored and each field excludes "-", which relies on
            // GenerateLocalFilePath having replaced "-" in every segment.
            const string regex = @"(?<platform>[^-]*)-(?<checksum>[^-]*)-(?<filename>[^-]*)";

            // Parse that string with the corresponding regex.
            var match = Regex.Match(filename, regex);

            return match.Success ? match.Groups["checksum"].Value : string.Empty;
        }

        /// <summary>
        /// Gets the datetime stamp of a bootstrapper file, given its filepath.
        /// </summary>
        /// <param name="filePath">The filepath.</param>
        /// <returns>A datetime value, or null if it could not be established.</returns>
        private static DateTime? GetTimestampFromFilePath(string filePath)
        {
            try
            {
                var fileInfo = new FileInfo(filePath);
                // A FileInfo for a missing file raises no IOException here; it reports a
                // placeholder write time instead of null.
                fileInfo.Refresh();

                return fileInfo.LastWriteTimeUtc;
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// Calculates the (SHA256) checksum of a file at the given filepath.
        /// </summary>
        /// <param name="filePath">The filepath.</param>
        /// <returns>The checksum as a string.</returns>
        private static string CalculateChecksum(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("filePath");
            }

            using (var fileStream = File.OpenRead(filePath))
            {
                using (var sha256Managed = new SHA256Managed())
                {
                    // The result is an uppercase hex string with the dashes removed, 64 characters
                    // for SHA-256. The string comparison in VerifyBootstrapperIntegrity is
                    // case-sensitive, so it only matches a stored value written in the same
                    // format.
                    return BitConverter.ToString(sha256Managed.ComputeHash(fileStream)).Replace("-", string.Empty);
                }
            }
        }

        /// <summary>
        /// Calculates and persists the checksum of a particular file.
        /// </summary>
        /// <param name="platform">The platform.</param>
        /// <param name="filePath">The file path.</param>
        private void PersistBootstrapperCalculatedChecksum(Platform platform, string filePath)
        {
            // The hash is taken from the file just written, not from the downloaded checksum
            // argument, so a later integrity check detects changes made on disk after storing.
            var checksumFileContent = new PersistedContents(CalculateChecksum(filePath), string.Empty, string.Empty);

            DataPersistence.SavePersistedData(PersistedDataType.BootstrapperMetadata, checksumFileContent, platform.ToString());
        }
    }
}
