/*
 * Holds the shared dependencies and builds rule objects from them. Each call creates new instances
 * rather than reusing one.
 */
using Evtenia.CloudMigration.Common;

namespace Evtenia.CloudMigration.Rules
{
    public class RulesObjectFactory : IRulesObjectFactory
    {
        public RulesObjectFactory(ISystemEnvironment systemEnvironment,
                                  IDataPersistence dataPersistence,
                                  IConfigurationOptions configurationOptions,
                                  IResourceLoader resourceLoader,
                                  IEndpointDataProviderSec sec)
        {
            SystemEnvironment = systemEnvironment;
            DataPersistence = dataPersistence;
            ConfigurationOptions = configurationOptions;
            ResourceLoader = resourceLoader;
            Sec = sec;
        }

        private ISystemEnvironment SystemEnvironment { get; }

        private IDataPersistence DataPersistence { get; }

        private IConfigurationOptions ConfigurationOptions { get; }

        private IResourceLoader ResourceLoader { get; }

        private IEndpointDataProviderSec Sec { get; }

        /// <summary>
        /// Every call builds a new RuleAssessmentData, whose constructor calls Refresh. Each call
        /// therefore reads DataPersistence and Sec again.
        /// </summary>
        public IRuleAssessmentData CreateRuleAssessmentData()
        {
            return new RuleAssessmentData(SystemEnvironment,
                                          DataPersistence,
                                          ConfigurationOptions,
                                          ResourceLoader,
                                          Sec);
        }

        public IMigrationCriteriaChecker CreateMigrationCriteriaChecker()
        {
            // The checker receives its own freshly loaded assessment data through
            // CreateRuleAssessmentData.
            return new EndpointChecker(CreateRuleAssessmentData());
        }
    }
}
