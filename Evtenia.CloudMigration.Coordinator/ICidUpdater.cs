using Evtenia.CloudMigration.Common;
using System.Collections.Generic;

namespace Evtenia.CloudMigration.Coordinator
{
    /// <summary>
    /// Service used to update content of an existing Central Installer Deployment (CID) according to rules.
    /// </summary>
    public interface ICidUpdater
    {
        /// <summary>
        /// The package share location.
        /// </summary>
        string ShareLocation { get; set; }

        /// <summary>
        /// The name of the folder holding the package to be updated.
        /// </summary>
        string PackageFolderName { get; set; }

        /// <summary>
        /// The full path to the Migration Agent program.
        /// </summary>
        string MigrationAgentPath { get; set; }

        /// <summary>
        /// The checksum value to be used when verifying the migration package contents.
        /// </summary>
        string PackageChecksum { set; }

        /// <summary>
        /// Given a list of computer IDs read from endpoint_list.txt in an authorized state, generates a list of
        /// computer IDs in a rollout ordered according to rules.
        /// </summary>
        /// <returns>List of computer IDs in a rollout ordered according to rules.</returns>
        List<string> GenerateMigrationList(IList<string> migrationList, int rolloutNumber);

        /// <summary>
        /// Writes the provided list of endpoints back to a text file in the package share,
        /// at the endpoints_to_migrate.txt location.
        /// </summary>
        /// <param name="migrationList"></param>
        void UpdateEndpointMigrationList(IList<string> migrationList);

        /// <summary>
        /// Runs the Migration Agent's prepare operation to capture information from placeholded policies.
        /// </summary>
        /// <returns></returns>
        int RunMigrationAgentPrepare();

        /// <summary>
        /// Runs the Migration Agent's deploy operation to store an updated copy of MigrationAgent.exe with the latest
        /// transform in the package location.
        /// </summary>
        /// <returns></returns>
        int RunMigrationAgentDeploy();

        /// <summary>
        /// Runs the Migration Agent's clean up operation to clear source package migration job, CID, and user data.
        /// </summary>
        /// <returns></returns>
        int RunMigrationAgentCleanUp();

        /// <summary>
        /// Removes all files and folders from the package share location.
        /// </summary>
        void CleanUpPackageLocation();

        /// <summary>
        /// Removes the contents of the ComputersToMigrate, MandatoryMigration, and EndpointsMigrating folders.
        /// Deletes and then recreates the ComputersToMigrate folder.
        /// </summary>
        void CleanUpCidLocations();

        /// <summary>
        /// Updates the location of sav.cfg when using a CID.
        /// </summary>
        void UpdateSavCfg();

        /// <summary>
        /// Obtains a call-back URL from the attached CloudMigrationService. Copies this file to the CID
        /// as .\EvteniaSetup\Migrate\EvteniaSetup.exe.
        /// </summary>
        /// <param name="bootstrapperStorage">The file to be copied.</param>
        /// <param name="skipBootstrapperCheck">Skip the bootstrapper integrity checking - for testing purposes only</param>
        void CopyCloudBootstrapperToPackage(IBootstrapperStorage bootstrapperStorage, bool skipBootstrapperCheck);

        /// <summary>
        /// Creates run_cloud_installer.cmd in the package share.  This RUnScript uses "EvteniaSetup.exe" as an installer file name
        /// to avoid triggering of Cylance anti-virus.
        /// </summary>
        void CreateCloudInstallerInPackage(IRunCloudInstallerBuilder builder);

        /// <summary>
        /// Updates CID according to rules.
        /// </summary>
        /// <param name="secDataProvider">The endpoint provider.</param>
        /// <param name="appendGroupPath">If the endpoint group should be appended to the SUM group path.</param>
        /// <param name="bootstrapperStorage">Store containing the Central Installer binaries to be used.</param>
        /// <param name="builder">The script builder that has the parameters that should be used to run the installation</param>
        /// <returns>true, if no issues were found</returns>
        bool UpdatePackage(IEndpointDataProviderSec secDataProvider, bool appendGroupPath, IBootstrapperStorage bootstrapperStorage, IRunCloudInstallerBuilder builder);
    }
}
