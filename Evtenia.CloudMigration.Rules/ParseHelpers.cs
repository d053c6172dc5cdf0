/*
 * Extension helpers that turn XML text into objects with XmlSerializer, optionally validating it
 * against a schema passed as a string. They also map the severity strings on rules to
 * RuleSeverity. Both ParseXml overloads trim the text and feed it through ToStream as UTF-8 bytes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Evtenia.CloudMigration.Common;

namespace Evtenia.CloudMigration.Rules
{
    public static class ParseHelpers
    {
        public static Stream ToStream(this string @this)
        {
            // A null string yields an empty stream rather than throwing.
            return new MemoryStream(Encoding.UTF8.GetBytes(@this ?? string.Empty));
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "@this can not be null.")]
        public static T ParseXml<T>(this string @this) where T : class
        {
            XmlReaderSettings readerSettings = new XmlReaderSettings()
            {
                ConformanceLevel = ConformanceLevel.Document
            };

            // Trimming lets text with leading whitespace before an XML declaration still parse.
            // The as cast returns null when the result is not a T.
            using (var reader = XmlReader.Create(@this.Trim().ToStream(), readerSettings))
            {
                return new XmlSerializer(typeof(T)).Deserialize(reader) as T;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "@this can not be null.")]
        public static T ParseXml<T>(this string @this, string schemaNamespace, string validationSchema) where T : class
        {
            XmlSchemaSet xmlSchemaSet = new XmlSchemaSet();
            using (var stringReader = new StringReader(validationSchema))
            {
                // The schema text is compiled into the set under schemaNamespace before the
                // document reader is built, so validation uses it from the first node.
                xmlSchemaSet.Add(schemaNamespace, XmlReader.Create(stringReader));
            }

            // No ValidationEventHandler is attached, so a schema validation error surfaces as an
            // exception from Deserialize instead of being collected.
            XmlReaderSettings readerSettings = new XmlReaderSettings()
            {
                Schemas = xmlSchemaSet,
                ConformanceLevel = ConformanceLevel.Document,
                ValidationType = ValidationType.Schema,
                ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings
            };

            using (var reader = XmlReader.Create(@this.Trim().ToStream(), readerSettings))
            {
                return new XmlSerializer(typeof(T)).Deserialize(reader) as T;
            }
        }

        public static RuleSeverity ToSeverityEnum(this string @this)
        {
            // Matching is exact and case sensitive. For example, "warning" or a null string falls
            // to the default case and throws an ArgumentException that quotes the bad value.
            switch (@this)
            {
                case "Unfixable":
                    return RuleSeverity.Unfixable;
                case "Fixable":
                    return RuleSeverity.Fixable;
                case "Warning":
                    return RuleSeverity.Warning;
                case "None":
                    return RuleSeverity.None;
                default:
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "\"{0}\" is not a valid severity string!", @this));
            }
        }
    }
}
