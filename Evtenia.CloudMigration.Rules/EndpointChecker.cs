/*
 * Decides whether a security endpoint can migrate to cloud management by running a fixed list of
 * rule set checkers against the currently loaded criteria. It also serves localised description
 * and remedy text for rules and rule sets from the same criteria. The constructor loads criteria
 * from the assessment data before building the checkers, and ReplaceRules swaps the criteria
 * later, so every later check and text lookup uses the new rules. GetMigrationAbility gathers the
 * violations from all checkers, in list order, into one MigrationAbility.
 */
namespace Evtenia.CloudMigration.Rules
{
    using Evtenia.CloudMigration.Common;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;

    using log4net;

    /// <summary>
    /// Rule evaluation for an endpoint based on migration criteria definition and perceived endpoint capabilities.
    /// </summary>
    public class EndpointChecker : IMigrationCriteriaChecker
    {
        /// <summary>
        /// The XML namespace shared by every criteria serialization type; elements in any other
        /// namespace will not bind to them.
        /// </summary>
        public const string CriteriaSchemaNamespace = "http://www.evtenia.com/xml/opm/mtc.xsd";

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The list order fixes the order of violations in the result. UpdateLocationChecker gets
        /// its locations and CID rule level once, at construction.
        /// </summary>
        private readonly List<IRuleSetChecker> ruleSetCheckers;

        private readonly IRuleAssessmentData ruleAssessmentData;

        /// <summary>
        /// ReplaceRules replaces this object as a whole. Checkers receive it on each call rather
        /// than keeping it, so they always use the latest criteria.
        /// </summary>
        private CloudReadinessCriteria criteria;

        public EndpointChecker(IRuleAssessmentData ruleAssessmentData)
        {
            this.ruleAssessmentData = ruleAssessmentData;

            // This runs before the checker list exists, so a null rules payload throws here and no
            // checker is built.
            this.ReplaceRules(ruleAssessmentData.GetTheRules());

            this.ruleSetCheckers = new List<IRuleSetChecker>
            {
                new MiscellaneousRuleChecker(),
                new FeatureChecker(this.ruleAssessmentData),
                new PlatformChecker(),
                new ServerRoleChecker(),
                new AntivirusVersionChecker(),
                new AntivirusVersionCheckerForRollback(),
                new UpdateLocationChecker(
                    this.ruleAssessmentData.SupportedUpdateLocations,
                    this.ruleAssessmentData.TheCidRuleLevel == CidRuleLevel.Cidfree),
                new RebootRequiredChecker(this.ruleAssessmentData),
                new EndpointErrorChecker()
            };
        }

        /// <summary>
        /// Reads and writes go straight to the assessment data, which FeatureChecker shares, so
        /// that checker sees any change.
        /// </summary>
        public ICollection<EndpointFeature> AvailableCloudFeatures
        {
            get => this.ruleAssessmentData.AvailableCloudFeatures;

            set => this.ruleAssessmentData.AvailableCloudFeatures = value;
        }

        /// <summary>
        /// Delegates to the assessment data; the criteria already loaded are not changed.
        /// </summary>
        public void RefreshAssessmentData()
        {
            this.ruleAssessmentData.Refresh();
        }

        #region IMigrationCriteriaChecker Members

        public void ReplaceRules(PersistedContents newRules)
        {
            // The ArgumentNullException names no parameter, and the existing criteria stay in
            // place when it is thrown.
            if (null == newRules || null == newRules.Content)
            {
                throw new ArgumentNullException();
            }

            Logger.InfoFormat("Loading new rule content (version: {0}) ...", newRules.Version);
            // Whatever Parse returns becomes the criteria for all later checks and text lookups.
            this.criteria = RuleAssessmentData.Parse(new ResourceLoader(), newRules.Content);
        }

        public IMigrationAbility GetMigrationAbility(SecEndpoint endpoint)
        {
            if (null == endpoint)
            {
                throw new ArgumentNullException(nameof(endpoint));
            }

            var ruleSetViolations = new List<RuleDescriptor>();

            // Endpoints that are already in Cloud Management are automatically considered Migratable
            if (RuleConstants.TheInCloudStates.Contains(endpoint.MigrationState))
            {
                return new MigrationAbility(ruleSetViolations);
            }

            // check all rule sets for violations
            foreach (IRuleSetChecker ruleSetChecker in this.ruleSetCheckers)
            {
                // Concat followed by ToList builds a new list for each checker, keeping each
                // checker's violations together and in checker order.
                ruleSetViolations = ruleSetViolations.Concat(ruleSetChecker.Check(this.criteria, endpoint)).ToList();
            }

            // Create and return a resulting MigrationAbility.
            return new MigrationAbility(ruleSetViolations);
        }

        /// <summary>
        /// Get the cached description and remediation text for a rule.
        /// </summary>
        /// <param name="ruleSetId">
        /// Rule set id
        /// </param>
        /// <param name="ruleId">
        /// Rule id
        /// </param>
        /// <param name="languageCode">
        /// Language code
        /// </param>
        /// <param name="ruleSeverity">
        /// The severity of the rule.
        /// </param>
        /// <returns>
        /// Description and remediation text
        /// </returns>
        public RuleTextResource GetRuleDescriptionAndRemediation(
            RuleSet ruleSetId,
            int ruleId,
            string languageCode,
            RuleSeverity ruleSeverity)
        {
            // Unlike the checkers, these text lookups throw KeyNotFoundException when the rule set
            // or rule is missing instead of returning nothing.
            CloudReadinessCriteriaRuleSet ruleSet = this.criteria.GetRuleSetById(ruleSetId);
            if (null == ruleSet)
            {
                throw new KeyNotFoundException(
                    string.Format(CultureInfo.InvariantCulture, "Rule set not found: {0}", ruleSetId));
            }

            CloudReadinessCriteriaRuleSetRule rule = ruleSet.GetRuleByEnumValue(ruleId);
            if (null == rule)
            {
                throw new KeyNotFoundException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Rule not found. Rule set: {0}, Rule: {1}",
                        (int)ruleSetId,
                        ruleId));
            }

            // Missing text falls back to rule-set text and to English, and ends as an empty string
            // rather than null.
            string ruleDescription = CloudReadinessCriteria.GetRuleLocalisedText(
                ruleSet,
                rule,
                "Description",
                languageCode);
            string ruleRemediation = CloudReadinessCriteria.GetRuleLocalisedText(
                ruleSet,
                rule,
                "Remedy",
                languageCode);

            // The severity comes from the caller, not from the rule's Severity attribute.
            return new RuleTextResource((int)ruleSetId, ruleSet.Name, rule.Name, ruleDescription, ruleRemediation, ruleSeverity);
        }
        
        /// <summary>
        /// Get the cached description and remediation text for a rule.
        /// </summary>
        /// <param name="ruleSetId">
        /// Rule set id
        /// </param>
        /// <param name="ruleId">
        /// Rule id
        /// </param>
        /// <param name="languageCode">
        /// Language code
        /// </param>
        /// <returns>
        /// Description and remediation text
        /// </returns>
        public RuleTextResource GetRuleDescriptionAndRemediation(RuleSet ruleSetId, int ruleId, string languageCode)
        {
            CloudReadinessCriteriaRuleSet ruleSet = this.criteria.GetRuleSetById(ruleSetId);
            if (null == ruleSet)
            {
                throw new KeyNotFoundException(
                    string.Format(CultureInfo.InvariantCulture, "Rule set not found: {0}", ruleSetId));
            }

            CloudReadinessCriteriaRuleSetRule rule = ruleSet.GetRuleByEnumValue(ruleId);
            if (null == rule)
            {
                throw new KeyNotFoundException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Rule not found. Rule set: {0}, Rule: {1}",
                        (int)ruleSetId,
                        ruleId));
            }

            string ruleDescription = CloudReadinessCriteria.GetRuleLocalisedText(
                ruleSet,
                rule,
                "Description",
                languageCode);
            string ruleRemediation = CloudReadinessCriteria.GetRuleLocalisedText(
                ruleSet,
                rule,
                "Remedy",
                languageCode);

            // The lookups are the same as in the overload above, but the RuleTextResource is built
            // without a severity.
            return new RuleTextResource((int)ruleSetId, ruleSet.Name, rule.Name, ruleDescription, ruleRemediation);
        }

        public RuleTextResource GetRuleSetDescriptionAndRemediation(RuleSet ruleSetId, string languageCode)
        {
            CloudReadinessCriteriaRuleSet ruleSet = this.criteria.GetRuleSetById(ruleSetId);

            // A missing rule set, or one without text resources, gives a result with null name and
            // texts rather than an exception.
            if (null == ruleSet || null == ruleSet.TextResources)
            {
                return new RuleTextResource((int)ruleSetId, null, null, null, null);
            }

            CloudReadinessCriteriaRuleSetTextResource description = ruleSet.TextResources.FirstOrDefault(
                resources => resources.Name == "Description");

            string ruleSetDescription = null;

            if (null != description && null != description.Text)
            {
                // Tries the requested language first and then English. Unlike GetRuleLocalisedText
                // there is no rule level, and missing text stays null instead of becoming empty.
                CloudReadinessCriteriaRuleSetTextResourceText text =
                    description.Text.FirstOrDefault(t => t.lang == languageCode)
                    ?? description.Text.FirstOrDefault(t => t.lang == "en");

                if (null != text)
                {
                    ruleSetDescription = text.Value;
                }
            }

            CloudReadinessCriteriaRuleSetTextResource remediation = ruleSet.TextResources.FirstOrDefault(
                resources => resources.Name == "Remedy");

            string ruleSetRemediation = null;

            if (null != remediation && null != remediation.Text)
            {
                CloudReadinessCriteriaRuleSetTextResourceText text =
                    remediation.Text.FirstOrDefault(t => t.lang == languageCode)
                    ?? remediation.Text.FirstOrDefault(t => t.lang == "en");

                if (null != text)
                {
                    ruleSetRemediation = text.Value;
                }
            }

            // The rule name is null because this text belongs to the rule set as a whole.
            return new RuleTextResource((int)ruleSetId, ruleSet.Name, null, ruleSetDescription, ruleSetRemediation);
        }

        #endregion
    }
}
