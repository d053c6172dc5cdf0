/*
 * Turns a chosen set of migration endpoints into an HTML report. ProduceHtmlReport takes endpoints
 * from the coordinator in the order of the given IDs and serialises them to an XML file. That same
 * file is then rewritten in place: first a stylesheet reference and date are added, then hyperlink
 * markup in failure remedies is split into attributes. Last, the XML is transformed by an XSLT
 * stylesheet into an .html file beside it. Each step reloads the file the previous one saved, so
 * the order of calls matters.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Coordinator;
using Evtenia.CloudMigration.Gui.ViewModel;
using System;

namespace Evtenia.CloudMigration.Gui
{
    public class ReportWriter
    {
        #region Constants

        /// <summary>
        /// Serves three roles: the manifest resource name, the file name written beside the report,
        /// and the href in the stylesheet processing instruction.
        /// </summary>
        internal const string StyleSheetFileName = "report.xslt";

        #endregion Constants

        #region Variables

        /// <summary>
        /// Read only by FilterSelectedEndpoints.
        /// </summary>
        private readonly IMigrationCoordinator coordinator;

        #endregion Variables

        #region Methods

        public ReportWriter(IMigrationCoordinator coordinator)
        {
            this.coordinator = coordinator;
        }

        public static void WriteEndpointReport(IEnumerable<Endpoint> endpoints, string reportXmlFilePath)
        {
            // XmlSerializer names the root of a List<SerialisableEndpoint>
            // ArrayOfSerialisableEndpoint, which HandleHyperlinks and
            // AddStyleAndTimeStampReference depend on.
            List<SerialisableEndpoint> filteredEndpointList = endpoints.Select(endpoint => new SerialisableEndpoint(endpoint)).ToList();
            // StreamWriter overwrites any existing file at this path.
            using (var writer = new StreamWriter(reportXmlFilePath))
            {
                var serialiser = new XmlSerializer(filteredEndpointList.GetType());
                serialiser.Serialize(writer, filteredEndpointList);
                writer.Flush();
            }
        }

        public void ProduceHtmlReport(IList<int> listOfSelectedIds, string reportXmlFilePath)
        {
            // A null selection writes nothing, not even an empty report.
            if (listOfSelectedIds == null)
            {
                return;
            }

            WriteEndpointReport(FilterSelectedEndpoints(listOfSelectedIds), reportXmlFilePath);
            AddStyleAndTimeStampReference(reportXmlFilePath);
            HandleHyperlinks(reportXmlFilePath);
            ConvertIntoHtmlDocument(reportXmlFilePath);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "Failures to close file via disposal of just HtmlTextWriter is a known issue.")]
        internal static void ConvertIntoHtmlDocument(string reportXmlFilePath)
        {
            var document = new XPathDocument(reportXmlFilePath);
            var transform = new XslCompiledTransform();
            var splitFilePath = reportXmlFilePath.Split(new[] { '\\' });
            // Swaps the last backslash-separated segment for the stylesheet name, so
            // "C:\reports\out.xml" gives "C:\reports\report.xslt".
            string styleSheetPath = reportXmlFilePath.Replace(splitFilePath[splitFilePath.Length - 1], StyleSheetFileName);
            // The stylesheet ships inside this program and is put beside the XML the first time a
            // report is written there; one already in place is used as it is.
            if (!File.Exists(styleSheetPath))
            {
                WriteStyleSheet(styleSheetPath);
            }

            transform.Load(styleSheetPath);

            // Both using statements are needed: disposing of just the HtmlTextWriter
            // fails to close the file.
            using (var sw = File.CreateText(reportXmlFilePath.Replace(".xml", ".html")))
                using (var writer = new HtmlTextWriter(sw))
                {
                    transform.Transform(document, null, writer);
                    writer.Flush();
                }
        }

        internal static void WriteStyleSheet(string styleSheetPath)
        {
            // The resource is looked up by the bare name report.xslt and copied byte for byte.
            using (Stream styleSheet = typeof(ReportWriter).Assembly.GetManifestResourceStream(StyleSheetFileName))
            using (FileStream file = File.Create(styleSheetPath))
            {
                styleSheet.CopyTo(file);
            }
        }

        internal static void HandleHyperlinks(string reportXmlFilePath)
        {
            XDocument report = XDocument.Load(reportXmlFilePath);
            // Only FailureRemedy elements on this exact path are rewritten; other text keeps any
            // hyperlink markup as written.
            foreach (XElement result in report.Elements("ArrayOfSerialisableEndpoint").
                Elements("SerialisableEndpoint").
                Elements("RuleTexts").
                Elements("SerialisableRuleTextResource").
                Elements("FailureRemedy").Select(c => c))
            {
                string text = result.Value;
                var textAddressNameTrail = DetectAndSplitHyperlinks(text);
                // An unchanged value means the pattern did not match, so the element is left
                // without attributes.
                if (textAddressNameTrail.Item1 != text)
                {
                    result.Value = textAddressNameTrail.Item1;
                    result.SetAttributeValue("href", textAddressNameTrail.Item2);
                    result.SetAttributeValue("kbaName", textAddressNameTrail.Item3);
                    // Trailing text is optional, so endText appears only when something follows
                    // the closing bracket.
                    if (textAddressNameTrail.Item4 != String.Empty)
                    {
                        result.SetAttributeValue("endText", textAddressNameTrail.Item4);
                    }
                }
            }

            report.Save(reportXmlFilePath);
        }

        internal static Tuple<string, string, string, string> DetectAndSplitHyperlinks(string text)
        {
            string uriAddress = string.Empty;
            string name = string.Empty;
            string trailingText = String.Empty;
            return new Tuple<string, string, string, string>(
                Regex.Replace(
                    text,
                    // Detect hyperlinks, for example "See [\"https://kb.example/article\"|article name] for details."
                    @"([^\[]*)\[""([^""]*)""\|([^\]]*)\](.*)",
                    match =>
                    {
                        CaptureCollection trail = match.Groups[4].Captures;
                        if (trail.Count >= 1)
                        {
                            trailingText = trail[0].Value;
                        }
                        CaptureCollection urlCaptures = match.Groups[2].Captures;
                        if (urlCaptures.Count >= 1)
                        {
                            uriAddress = urlCaptures[0].Value;
                        }
                        CaptureCollection nameCaptures = match.Groups[3].Captures;
                        if (nameCaptures.Count >= 1)
                        {
                            name = nameCaptures[0].Value;
                        }
                        CaptureCollection prefixCaptures = match.Groups[1].Captures;
                        // The whole match is replaced by the prefix alone, dropping the link and
                        // trailing text from the first item.
                        return prefixCaptures.Count < 1 ? text : prefixCaptures[0].Value;
                    }),
                    uriAddress,
                    name,
                    trailingText
            );
        }

        internal static void AddStyleAndTimeStampReference(string reportXmlFilePath)
        {
            string styleReference = "<?xml-stylesheet type=\"text/xsl\" href=\"" + StyleSheetFileName + "\"?>";
            // The date uses the current culture's short date format.
            string dateReference = "<Date>" + System.DateTime.Now.ToShortDateString() + "</Date>";
            List<string> xmlContent = File.ReadAllLines(reportXmlFilePath).ToList();
            xmlContent.Insert(1, styleReference);
            // An empty list is written as one self-closing root tag, which is opened here so that
            // the date still goes inside the root.
            if (xmlContent[2].EndsWith("/>"))
            {
                xmlContent[2] = xmlContent[2].Remove(xmlContent[2].Length - 2).TrimEnd() + ">";
                xmlContent.Add("</ArrayOfSerialisableEndpoint>");
            }
            // Index 3 is the line right after the root's opening tag, which makes Date the root's
            // first child.
            xmlContent.Insert(3, dateReference);
            File.WriteAllLines(reportXmlFilePath, xmlContent);
        }

        internal IList<Endpoint> FilterSelectedEndpoints(IList<int> listOfSelectedIds)
        {
            // Filtering first keeps only endpoints whose ComputerId is selected; IDs with no
            // matching endpoint add nothing.
            List<Endpoint> listOfMarkedEndpoints = coordinator.SubestateEndpoints.Where(e => listOfSelectedIds.Contains(e.Sec.ComputerId)).ToList();
            List<Endpoint> orderedListOfMarkedEndpoints = new List<Endpoint>();
            // The output follows the order of the selected IDs, e.g. [7, 3] puts endpoints with ID
            // 7 first. Endpoints sharing one ID keep the coordinator's order, and an ID listed
            // twice adds its endpoints twice.
            foreach (int selectedId in listOfSelectedIds)
            {
                orderedListOfMarkedEndpoints.AddRange(
                    listOfMarkedEndpoints.Where(endpoint => endpoint.Sec.ComputerId == selectedId)
                );
            }

            return orderedListOfMarkedEndpoints;
        }

        #endregion Methods
    }
}
