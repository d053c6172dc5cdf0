/*
 * Builds a WPF flow document that shows an object's properties as a titled three-column table.
 * GetDetails reflects over the object's properties and keeps those with a DetailedViewAttribute
 * that the exclude callback lets through. It files each kept property's header text, value text
 * and markup flag by group and position. InitializeDocument then lays out the groups in ascending
 * key order and the items in ascending position order. Values flagged for markup go through
 * AddTextAndLinks, which turns bracketed address/name pairs into hyperlinks or plain text. A null
 * object gets only a placeholder line.
 */
namespace Evtenia.CloudMigration.Gui.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;

    using Evtenia.CloudMigration.Gui.CustomAttributes;

    public class DetailsDocument : FlowDocument
    {
        public DetailsDocument(object endpoint, string title, string nullObjectText, Func<object,EndpointStateFilter,bool> exclude)
        {
            FontFamily = new FontFamily("Calibri");
            FontSize = 12;

            if (endpoint == null)
            {
                // A null object gets only this centred italic placeholder, and the return skips
                // both the title and the table.
                Blocks.Add(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Italic(new System.Windows.Documents.Run(nullObjectText))){TextAlignment = System.Windows.TextAlignment.Center});
                return;
            }

            // GetDetails throws ArgumentNullException here when exclude is null, so a document is
            // never built without a filter.
            var groups = GetDetails(endpoint, exclude);

            InitializeDocument(groups, title);
        }

        /// <summary>
        /// Appends text to the paragraph, replacing each ["address"|name] sequence with a hyperlink
        /// or plain text, depending on the address.
        /// </summary>
        internal static void AddTextAndLinks(System.Windows.Documents.Paragraph paragraph, string text)
        {
            // Group 1 takes the text up to the next '[', group 2 the quoted address and group 3
            // the name up to ']'. Each match is turned into inlines and replaced with an empty
            // string, so resultString keeps only the unmatched text. Example: for Read ["A"|B]
            // more, group 1 is "Read ", the address is "A" and the name is "B". "A" is not an
            // absolute URI, so the catch adds "B (A)", and " more" is appended afterwards, giving
            // "Read B (A) more".
            string resultString = Regex.Replace(text, "([^\\[]*)\\[\"([^\"]*)\"\\|([^\\]]*)\\]", match =>
            {
                string address = null;
                string displayName = null;

                CaptureCollection textGroups = match.Groups[1].Captures;
                if (textGroups.Count >= 1)
                {
                    paragraph.Inlines.Add(new Run(textGroups[0].Value));
                }

                CaptureCollection addressGroups = match.Groups[2].Captures;
                if (addressGroups.Count >= 1)
                {
                    address = addressGroups[0].Value;
                }

                CaptureCollection nameGroups = match.Groups[3].Captures;
                if (nameGroups.Count >= 1)
                {
                    displayName = nameGroups[0].Value;
                }

                // An empty or whitespace address yields only the name as plain text, with no link
                // and no parentheses.
                if (String.IsNullOrWhiteSpace(address))
                {
                    paragraph.Inlines.Add(new Run(displayName));
                    return String.Empty;
                }

                try
                {
                    var uri = new Uri(address);
                    // When the name is empty, the link shows the address itself.
                    displayName = (string.IsNullOrEmpty(displayName) ? address : displayName);
                    var link = new Hyperlink(new Run(displayName)) { NavigateUri = uri };
                    // A click hands the absolute URI to Browser.Launch and marks the routed event
                    // handled so it goes no further.
                    link.RequestNavigate += (sender, eventArgs) => { Browser.Launch(eventArgs.Uri.AbsoluteUri);
                                                                     eventArgs.Handled = true;
                    };
                    paragraph.Inlines.Add(link);
                    return String.Empty;
                }
                catch (UriFormatException)
                {
                    /* unexpected format for address (not an href), display raw values */
                    var builder = new StringBuilder(displayName);
                    builder.Append(" (");
                    builder.Append(address);
                    builder.Append(")");
                    paragraph.Inlines.Add(new Run(builder.ToString()));
                    return String.Empty;
                }
            });
            // Holds whatever text followed the last match, or the whole input when nothing
            // matched.
            paragraph.Inlines.Add(new Run(resultString));
        }

        /// <summary>
        /// Extracts the details from an object
        /// </summary>
        /// <param name="endpoint">The object to extract</param>
        /// <param name="exclude">function which returns true/false whether to exclude based on inclusion state or not</param>
        /// <returns>A grouped dictionary representing content to be displayed</returns>
        internal static Dictionary<int, Dictionary<int, Tuple<string,string,bool>>> GetDetails(object endpoint, Func<object,EndpointStateFilter,bool> exclude)
        {
            // Only exclude is checked, because it is invoked for every DetailedViewAttribute that
            // is found.
            if (exclude == null)
            {
                throw new ArgumentNullException(nameof(exclude));
            }

            var groups = new Dictionary<int, Dictionary<int, Tuple<string,string,bool>>>();

            // Each public property of the runtime type yields at most one row.
            foreach (var property in endpoint.GetType().GetProperties())
            {
                // These defaults mean a property without an accepted DetailedViewAttribute stays
                // excluded and carries empty text.
                bool include = false;
                var group = 0;
                var position = 0;
                string headerDescription = string.Empty;
                string detailedInformation = string.Empty;
                bool convertDetailedInfoMarkup = false;
                string alternativeText = string.Empty;

                foreach (var attribute in property.GetCustomAttributes(true))
                {
                    var viewAttribute = attribute as DetailedViewAttribute;
                    // Attributes are visited in reflection order. The alternative text is known
                    // only once the DetailedViewAttribute has been seen, so the empty-value
                    // fallback runs after the loop.
                    if (viewAttribute != null && !exclude(endpoint, viewAttribute.HideInFilter))
                    {
                        /* Include this value in details */
                        include = true;
                        // Group, position, markup flag and alternative text come only from a view
                        // attribute whose HideInFilter value the exclude callback did not reject
                        // (a true result drops the property).
                        group = viewAttribute.Group;
                        position = viewAttribute.Position;
                        convertDetailedInfoMarkup = viewAttribute.ConvertMarkup;
                        alternativeText = viewAttribute.AlternativeText;
                        continue;
                    }

                    var headerAttribute = attribute as LocalizedHeaderAttribute;
                    if (headerAttribute != null)
                    {
                        headerDescription = headerAttribute.ResourceValue;
                        // The value is read only when a LocalizedHeaderAttribute is present. A
                        // null value becomes an empty string, and any other value is shown through
                        // ToString.
                        detailedInformation = (property.GetValue(endpoint, null) ?? string.Empty).ToString();
                    }
                }

                // An empty value, from a null property or an empty ToString, is replaced by the
                // alternative text. That text is itself empty when the view attribute was missing
                // or excluded.
                if (detailedInformation == string.Empty)
                {
                    detailedInformation = alternativeText;
                }

                if (include)
                {
                    // The first item in a group creates that group's inner dictionary.
                    if (!groups.ContainsKey(group))
                    {/* Group not found, so create a new group - 1st item */
                        groups.Add(group, new Dictionary<int, Tuple<string, string, bool>>{
                            {position, Tuple.Create(headerDescription, detailedInformation, convertDetailedInfoMarkup)}
                        });
                    }
                    else
                    {/* Duplicate detection - shouldn't happen*/
                        // When two properties share a group and position, the first one reached
                        // keeps the slot and later ones are silently dropped.
                        if (!(groups[group].ContainsKey(position)))
                        {/* this group has new position item, add it to existing group*/
                            groups[group].Add(position, Tuple.Create(headerDescription, detailedInformation, convertDetailedInfoMarkup));
                        }
                    }
                }
            }

            return groups;
        }
        /// <summary>
        /// Appends a bold, underlined, centred title, then a single table with one row group per
        /// group.
        /// </summary>
        internal void InitializeDocument(Dictionary<int, Dictionary<int, Tuple<string,string,bool>>> groups, string title)
        {
            /* Add the title */
            var titleHeader = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Underline( new System.Windows.Documents.Run(title))){FontWeight = System.Windows.FontWeights.Bold, TextAlignment = System.Windows.TextAlignment.Center};
            Blocks.Add(titleHeader);

            /* Now add the details */
            var detailsTable = new System.Windows.Documents.Table();
            Blocks.Add(detailsTable);

            // The star widths 2.8, 0.2 and 7 sum to 10, so the header column gets 28% of the table
            // width, the empty spacer 2% and the value 70%.
            var keyColumn = new System.Windows.Documents.TableColumn {Width = new GridLength(2.8, GridUnitType.Star)};
            detailsTable.Columns.Add(keyColumn);

            var spacerColumn = new System.Windows.Documents.TableColumn {Width = new GridLength(0.2, GridUnitType.Star)};
            detailsTable.Columns.Add(spacerColumn);

            var valueColumn = new System.Windows.Documents.TableColumn { Width = new GridLength(7, GridUnitType.Star) };
            detailsTable.Columns.Add(valueColumn);

            // This flag is false only for the first group; every later group
            // starts with a 10-unit spacer row.
            var afterFirstGroup = false;
            // Dictionary order is not sorted, so groups are ordered by key here. For example, keys
            // {2, 0} render as group 0, then a spacer row, then group 2.
            foreach (var groupPair in groups.OrderBy(group => group.Key))
            {
                var group = new System.Windows.Documents.TableRowGroup();
                detailsTable.RowGroups.Add(group);

                if (afterFirstGroup)
                {
                    /* Add a space after the 1st group */
                    var spacerRow = new System.Windows.Documents.TableRow();
                    group.Rows.Add(spacerRow);

                    var spacerCell = new System.Windows.Documents.TableCell();
                    spacerRow.Cells.Add(spacerCell);
                    spacerCell.LineHeight = 10;
                }

                // Items follow ascending position, and gaps in the numbering leave no empty rows.
                foreach (var itemPair in groupPair.Value.OrderBy(item => item.Key))
                {
                    var header = itemPair.Value.Item1;
                    var info = itemPair.Value.Item2;
                    var convertDetailedInfoMarkup = itemPair.Value.Item3;

                    var row = new System.Windows.Documents.TableRow();
                    group.Rows.Add(row);

                    var keyCell = new System.Windows.Documents.TableCell();
                    row.Cells.Add(keyCell);

                    var keyText = new System.Windows.Documents.Paragraph{FontWeight =System.Windows.FontWeights.Bold,TextAlignment = System.Windows.TextAlignment.Right};
                    keyCell.Blocks.Add(keyText);
                    keyText.Inlines.Add(new System.Windows.Documents.Run(header));

                    // This empty cell fills the spacer column so the value lands in the third
                    // column.
                    var valueSpacer = new System.Windows.Documents.TableCell();
                    row.Cells.Add(valueSpacer);

                    var valueCell = new System.Windows.Documents.TableCell();
                    row.Cells.Add(valueCell);

                    var valueText = new System.Windows.Documents.Paragraph{TextAlignment = System.Windows.TextAlignment.Left};
                    valueCell.Blocks.Add(valueText);

                    // Without the markup flag, the value is shown verbatim, including any bracket
                    // syntax.
                    if (convertDetailedInfoMarkup)
                    {
                        AddTextAndLinks(valueText, info);
                    }
                    else
                    {
                        valueText.Inlines.Add(new System.Windows.Documents.Run(info));
                    }
                }
                afterFirstGroup = true;
            }
        }
    }
}
