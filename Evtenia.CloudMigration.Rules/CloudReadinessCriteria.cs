/*
 * Defines the object model that XmlSerializer fills from the cloud readiness criteria XML. The
 * root holds rule sets and each rule set holds rules, and both rule sets and rules carry named
 * text resources with per-language Text entries. Lookups start at the root, find a rule set by Id
 * and then a rule by EnumValue, and return null at any missing level instead of throwing; checkers
 * depend on this to treat an absent rule as no constraint. GetRuleLocalisedText resolves display
 * text by falling back from the rule to the rule set and from the requested language to English,
 * and ends with an empty string.
 */
#define CODE_ANALYSIS
#pragma warning disable 1591 // Disables warnings for missing documentation
#pragma warning disable 1570 // Disables warning about "/// <param" tag being valid in member comments
#pragma warning disable 1571 // Disables warning about "/// <param"

namespace Evtenia.CloudMigration.Rules
{
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;

    using Evtenia.CloudMigration.Common;

    /// <summary>
    /// AnonymousType together with the shared schema namespace maps every class here to elements of
    /// that one namespace; IsNullable false stops the root from being written as a nil element.
    /// </summary>
    [XmlTypeAttribute(AnonymousType = true, Namespace = EndpointChecker.CriteriaSchemaNamespace)]
    [XmlRootAttribute(Namespace = EndpointChecker.CriteriaSchemaNamespace, IsNullable = false)]
    public class CloudReadinessCriteria
    {

        /// <summary>
        /// This stays null when the XML has no RuleSets element; GetRuleSetById guards against that
        /// with the null-conditional operator.
        /// </summary>
        private CloudReadinessCriteriaRuleSet[] ruleSetsField;

        private string criteriaVersionField;

        private bool enableGroupHierarchyMigrationField;

        /// <summary>
        /// Each array entry comes from a RuleSet child element inside the RuleSets wrapper element.
        /// </summary>
        [XmlArrayItemAttribute("RuleSet", IsNullable = false)]
        public CloudReadinessCriteriaRuleSet[] RuleSets
        {
            get => this.ruleSetsField;

            set => this.ruleSetsField = value;
        }

        [XmlAttributeAttribute()]
        public string criteriaVersion
        {
            get => this.criteriaVersionField;

            set => this.criteriaVersionField = value;
        }

        [XmlAttributeAttribute()]
        public bool enableGroupHierarchyMigration
        {
            get => this.enableGroupHierarchyMigrationField;

            set => this.enableGroupHierarchyMigrationField = value;
        }

        /// <summary>
        /// Returns the first rule set whose byte Id equals the enum value, so with duplicate Ids
        /// the later sets are ignored. It returns null when nothing matches or RuleSets is null.
        /// </summary>
        public CloudReadinessCriteriaRuleSet GetRuleSetById(RuleSet ruleSetId) =>
            this.RuleSets?.FirstOrDefault(ruleSet => ruleSet.Id == (int)ruleSetId);

        public CloudReadinessCriteriaRuleSetRule GetRule(RuleSet ruleSetId, int ruleEnumValue)
        {
            CloudReadinessCriteriaRuleSet ruleSet = this.GetRuleSetById(ruleSetId);
            // Null is passed on when either the rule set or the rule is absent.
            return ruleSet?.GetRuleByEnumValue(ruleEnumValue);
        }

        /// <summary>
        /// Returns the rule's raw Value string, which the checkers parse themselves. Null covers a
        /// missing rule set, a missing rule and a rule without a Value alike, so callers cannot
        /// tell these cases apart.
        /// </summary>
        public string GetRuleValue(RuleSet ruleSetId, int ruleEnumValue)
        {
            CloudReadinessCriteriaRuleSet ruleSet = this.GetRuleSetById(ruleSetId);
            if (null == ruleSet)
            {
                return null;
            }

            CloudReadinessCriteriaRuleSetRule rule = ruleSet.GetRuleByEnumValue(ruleEnumValue);
            return rule?.Value;
        }

        /// <summary>
        /// Static and driven only by its arguments, so callers pass in a rule set and rule they
        /// have already found. The rule must not be null, because it is dereferenced first.
        /// </summary>
        public static string GetRuleLocalisedText(
            CloudReadinessCriteriaRuleSet ruleSet,
            CloudReadinessCriteriaRuleSetRule rule,
            string textResourceName,
            string languageCode)
        {
            // Text resources are matched by exact, case-sensitive Name, such as the "Description"
            // and "Remedy" names EndpointChecker passes in.
            CloudReadinessCriteriaRuleSetRuleTextResource ruleTextResource =
                rule.GetTextResourceByName(textResourceName);

            if (null != ruleTextResource)
            {
                // A text resource declared with no Text elements leaves Text null, and then
                // falls back to the rule set text.
                CloudReadinessCriteriaRuleSetRuleTextResourceText ruleTextResourceText =
                    ruleTextResource.Text?.FirstOrDefault(text => text.lang == languageCode);

                if (null != ruleTextResourceText)
                {
                    return ruleTextResourceText.Value;
                }

                // The English retry is skipped when English was the requested language, since that
                // search has already been done.
                if (languageCode != "en")
                {
                    ruleTextResourceText = ruleTextResource.Text?.FirstOrDefault(text => text.lang == "en");
                    if (null != ruleTextResourceText)
                    {
                        return ruleTextResourceText.Value;
                    }
                }
            }

            // No rule text for this language or English, so fallback to rule set text

            CloudReadinessCriteriaRuleSetTextResource ruleSetTextResource =
                ruleSet.GetTextResourceByName(textResourceName);

            // For language "fr" the search order is rule fr, rule en, rule set fr, rule set en,
            // then an empty string. A rule set without a resource of that name ends the search
            // here.
            if (null == ruleSetTextResource)
            {
                return string.Empty;
            }

            // As above, a rule-set text resource without Text elements leaves Text null, and then
            // an empty string is returned.
            CloudReadinessCriteriaRuleSetTextResourceText ruleSetTextResourceText =
                ruleSetTextResource.Text?.FirstOrDefault(text => text.lang == languageCode);

            if (null != ruleSetTextResourceText)
            {
                return ruleSetTextResourceText.Value;
            }

            if (languageCode != "en")
            {
                ruleSetTextResourceText = ruleSetTextResource.Text?.FirstOrDefault(text => text.lang == "en");
                if (null != ruleSetTextResourceText)
                {
                    return ruleSetTextResourceText.Value;
                }
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Maps one RuleSet element. Its Id attribute is matched against the RuleSet enum, and its Name
    /// is copied into RuleDescriptor and text results.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = EndpointChecker.CriteriaSchemaNamespace)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    public class CloudReadinessCriteriaRuleSet
    {
        private CloudReadinessCriteriaRuleSetTextResource[] textResourcesField;

        private CloudReadinessCriteriaRuleSetRule[] rulesField;

        /// <summary>
        /// Because the field is byte-typed, an Id outside 0 to 255 in the XML makes deserialization
        /// fail.
        /// </summary>
        private byte idField;

        private string nameField;

        [System.Xml.Serialization.XmlArrayItemAttribute("TextResource", IsNullable = false)]
        public CloudReadinessCriteriaRuleSetTextResource[] TextResources
        {
            get => this.textResourcesField;

            set => this.textResourcesField = value;
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Rule", IsNullable = false)]
        public CloudReadinessCriteriaRuleSetRule[] Rules
        {
            get => this.rulesField;

            set => this.rulesField = value;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte Id
        {
            get => this.idField;

            set => this.idField = value;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get => this.nameField;

            set => this.nameField = value;
        }

        /// <summary>
        /// Returns the first rule with a matching EnumValue, or null when there is none or Rules is
        /// null.
        /// </summary>
        public CloudReadinessCriteriaRuleSetRule GetRuleByEnumValue(int enumValue) =>
            this.Rules?.FirstOrDefault(rule => rule.EnumValue == enumValue);

        public CloudReadinessCriteriaRuleSetTextResource GetTextResourceByName(string textResourceName) =>
            this.TextResources?.FirstOrDefault(textResource => textResource.Name == textResourceName);
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = EndpointChecker.CriteriaSchemaNamespace)]
    public class CloudReadinessCriteriaRuleSetTextResource
    {

        /// <summary>
        /// There is no array wrapper here: each Text child of the TextResource element becomes one
        /// entry, and when there are no such children the array stays null.
        /// </summary>
        private CloudReadinessCriteriaRuleSetTextResourceText[] textField;

        private string nameField;

        [System.Xml.Serialization.XmlElementAttribute("Text")]
        public CloudReadinessCriteriaRuleSetTextResourceText[] Text
        {
            get => this.textField;

            set => this.textField = value;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get => this.nameField;

            set => this.nameField = value;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = EndpointChecker.CriteriaSchemaNamespace)]
    public class CloudReadinessCriteriaRuleSetTextResourceText
    {

        private string langField;

        private string valueField;

        /// <summary>
        /// Bound to the standard xml:lang attribute rather than a plain lang attribute. Values are
        /// compared exactly, so "en-GB" does not match "en".
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(Namespace = "http://www.w3.org/XML/1998/namespace", Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string lang
        {
            get => this.langField;

            set => this.langField = value;
        }

        /// <summary>
        /// Holds the element's text content, not an attribute or a child element.
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value
        {
            get => this.valueField;

            set => this.valueField = value;
        }
    }

    /// <summary>
    /// Maps one Rule element. EnumValue is the key the checkers look up; for the SAV version rule
    /// sets it is the platform code.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = EndpointChecker.CriteriaSchemaNamespace)]
    public class CloudReadinessCriteriaRuleSetRule
    {

        /// <summary>
        /// With no XML attribute, Value maps to a child element named Value; the version checkers
        /// read it as a minimum version string.
        /// </summary>
        private string valueField;

        private CloudReadinessCriteriaRuleSetRuleTextResource[] textResourcesField;

        private int enumValueField;

        private string nameField;

        /// <summary>
        /// Kept as text and converted to a RuleSeverity by ParseHelpers.ToSeverityEnum where it is
        /// used.
        /// </summary>
        private string severityField;

        public string Value
        {
            get => this.valueField;

            set => this.valueField = value;
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("TextResource", IsNullable = false)]
        public CloudReadinessCriteriaRuleSetRuleTextResource[] TextResources
        {
            get => this.textResourcesField;

            set => this.textResourcesField = value;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int EnumValue
        {
            get => this.enumValueField;

            set => this.enumValueField = value;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get => this.nameField;

            set => this.nameField = value;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Severity
        {
            get => this.severityField;

            set => this.severityField = value;
        }

        /// <summary>
        /// Works like the rule-set lookup; a null result makes GetRuleLocalisedText fall back to
        /// rule-set text.
        /// </summary>
        public CloudReadinessCriteriaRuleSetRuleTextResource GetTextResourceByName(string textResourceName) =>
            this.TextResources?.FirstOrDefault(textResource => textResource.Name == textResourceName);
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = EndpointChecker.CriteriaSchemaNamespace)]
    public class CloudReadinessCriteriaRuleSetRuleTextResource
    {

        private CloudReadinessCriteriaRuleSetRuleTextResourceText[] textField;

        private string nameField;

        [System.Xml.Serialization.XmlElementAttribute("Text")]
        public CloudReadinessCriteriaRuleSetRuleTextResourceText[] Text
        {
            get => this.textField;

            set => this.textField = value;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get => this.nameField;

            set => this.nameField = value;
        }
    }

    /// <summary>
    /// Has the same shape as the rule-set text entry: xml:lang selects the language and the element
    /// text supplies the value.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = EndpointChecker.CriteriaSchemaNamespace)]
    public class CloudReadinessCriteriaRuleSetRuleTextResourceText
    {

        private string langField;

        private string valueField;

        [System.Xml.Serialization.XmlAttributeAttribute(Namespace = "http://www.w3.org/XML/1998/namespace", Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string lang
        {
            get => this.langField;

            set => this.langField = value;
        }

        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value
        {
            get => this.valueField;

            set => this.valueField = value;
        }
    }
}
#pragma warning restore 1570
#pragma warning restore 1571
#pragma warning restore 1591
