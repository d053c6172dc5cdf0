using Evtenia.CloudMigration.Cloud;
using System;

namespace Evtenia.CloudMigration.Coordinator
{
    /// <summary>
    /// Keeps downloaded bootstrapper files, one per platform, together with their checksum and
    /// download time, and checks that a stored copy is intact. Every member is keyed by platform,
    /// so each platform has its own file, checksum and record. The timestamp is nullable because a
    /// platform may have no download recorded yet. StoreBootstrapper returns its result and also
    /// reports through validSignature whether the signature held, and it takes flags that can skip
    /// the signature check, check the certificate name, or limit revocation checks to local data.
    /// </summary>
    public interface IBootstrapperStorage
    {
        /// <summary>
        /// Path of the bootstrapper.
        /// </summary>
        /// <param name="platform"></param>
        /// <returns></returns>
        string GetBootstrapperPath(Platform platform);

        /// <summary>
        /// Checksum for the bootstrapper's version of the file.
        /// </summary>
        /// <param name="platform"></param>
        /// <returns></returns>
        string GetBootstrapperChecksum(Platform platform);

        /// <summary>
        /// This if the timestamp of when in the server time the download happened
        /// </summary>
        /// <param name="platform"></param>
        /// <returns></returns>
        DateTime? GetBootstrapperTimestamp(Platform platform);

        /// <summary>
        /// Checks integrity of the bootstrapper on disk. Integrity is defined as the presence of all the necessary
        /// files and current version information, and a checksum that matches the persisted checksum.
        /// </summary>
        /// <param name="platform"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        bool VerifyBootstrapperIntegrity(Platform platform, string filePath);

        /// <summary>
        /// Update the file which holds records of the files downloaded from the coordinator ie 'bootstrapper' and its size
        /// </summary>
        void ResetPersistedMetadata(Platform platform);

        /// <summary>
        /// Store a zipped file containing a bootstrapper on disk. Integrity of the bootstrapper can optionally be verified based on the configuration, by extracting and checking the file version and checksum
        /// </summary>
        /// <param name="platform"></param>
        /// <param name="checksum"></param>
        /// <param name="downloadFilename"></param>
        /// <param name="contents"></param>
        /// <param name="validSignature" />
        /// <param name="ignoreSignatureCheck"></param>
        /// <param name="expectedCertificatePartialName"></param>
        /// <param name="localRevocationCheckOnly"></param>
        /// <param name="enableCertificateNameCheck"></param>
        bool StoreBootstrapper(Platform platform, string checksum, string downloadFilename, byte[] contents, out bool validSignature, bool ignoreSignatureCheck, string expectedCertificatePartialName, bool enableCertificateNameCheck = true, bool localRevocationCheckOnly = false);
    }
}
