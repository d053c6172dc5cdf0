/*
 * Builds a MigrationCoordinator and all its collaborators from a system environment and
 * configuration options, returning it behind the IMigrationCoordinator interface. Each call
 * creates a fresh object graph, and pieces that several components need are created once per call
 * and handed to each of them.
 */
using Evtenia.CloudMigration.Cloud;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Central;
using Evtenia.CloudMigration.Reporting;
using Evtenia.CloudMigration.Reporting.Message;
using Evtenia.CloudMigration.Reporting.WinApiWrapper;
using Evtenia.CloudMigration.Rules;
using Evtenia.CloudMigration.Sec;

namespace Evtenia.CloudMigration.Coordinator
{   
    public static class MigrationCoordinatorFactory
    {
        public static IMigrationCoordinator CreateCoordinator(ISystemEnvironment systemEnvironment, IConfigurationOptions configurationOptions)
        {
            // One database configuration, carrying the retry count and interval from the options,
            // feeds both the endpoint provider and the persistence layer.
            var databaseAccessConfiguration = new DatabaseAccessConfiguration(
                systemEnvironment.GetConnectionString(),
                configurationOptions.NumberOfDatabaseCallRetries,
                configurationOptions.DatabaseCallRetryIntervalInMilliseconds
            );

            var endPointDataProviderSec = new EndpointDataProviderSec(systemEnvironment.ComputerName, databaseAccessConfiguration);
            
            // This single persistence object is shared by the rules factory, report manager,
            // bootstrapper storage and the coordinator.
            var databasePersistence = new DataPersistence(databaseAccessConfiguration);

            // The last argument negates SkipNamePinning, so it is true by default and false only
            // when DisableCloudCertificateDomainNameCheck is set.
            var sessionHandler = new CentralSessionHandler(
                configurationOptions.CloudUrl, 
                configurationOptions.MaxTextualContentLengthInKiloBytes, 
                configurationOptions.MaxBinaryContentLengthInKilobytes,
                configurationOptions.CloudCertificateDomainName,
                !configurationOptions.SkipNamePinning);

            var cloudApi = new ApiHandler(sessionHandler);

            var mtcVersionInfoDownloader = new MtcVersionInfoDownloader(configurationOptions.MetadataUrl);

            var resourceLoader = new ResourceLoader();
            var rulesObjectFactory = new RulesObjectFactory(systemEnvironment, databasePersistence, configurationOptions, resourceLoader, endPointDataProviderSec);

            // The same FileWriter instance goes to both WinApiWrapper and ReportManager.
            var fileWriter = new FileWriter();

            var winApiWrapper = new WinApiWrapper(new WebRequestHandler(), fileWriter);
            var reportManager = new ReportManager(winApiWrapper, endPointDataProviderSec, databasePersistence, configurationOptions, fileWriter);

            var cidUpdater = new CidUpdater(configurationOptions);

            var bootstrapperStorage = new BootstrapperStorage(databasePersistence);

            // The configuration options object reaches the coordinator as well as the rules
            // factory, report manager and CidUpdater.
            return new MigrationCoordinator(endPointDataProviderSec, databasePersistence, rulesObjectFactory, cidUpdater, reportManager, cloudApi, mtcVersionInfoDownloader, bootstrapperStorage, configurationOptions);
        }
    }
}
