/*
 * Builds a TextBlock whose inlines mix plain text with one hyperlink: the message is split at each
 * '*', the pieces are added trimmed with small spacers between them, and the link goes in once,
 * right after the first piece. Text and link come from three dependency properties, or from
 * arguments to InitializeText where a property is null. The content is built when the control's
 * Initialized event fires, and a click on the link opens it through Browser.Launch.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Evtenia.CloudMigration.Gui.View
{
    /// <summary>
    /// TextBlock with a hyperlink added at the end of the text. Note: TextBlock "Text" property
    /// is disabled; use NonHyperlinkText, HyperlinkUriText, and HyperlinkDisplayText instead.
    /// </summary>
    public class HyperlinkTextBlock : TextBlock
    {
        /// <summary>
        /// Splits the message into pieces; only the gap after the first piece gets the link, and
        /// later markers simply drop out of the text.
        /// </summary>
        private const char HyperlinkMarker = '*';
        /// <summary>
        /// Left margin, in device-independent units, of the empty TextBlocks used as spacers
        /// between inlines.
        /// </summary>
        private const int DefaultMargin = 5;

        /// <summary>
        /// The three properties are registered without change callbacks, so changing them later
        /// does not rebuild the inlines until InitializeText runs again.
        /// </summary>
        public static readonly DependencyProperty NonHyperlinkTextProperty =
            DependencyProperty.Register("NonHyperlinkText", typeof(string), typeof(HyperlinkTextBlock));

        public static readonly DependencyProperty HyperlinkUriTextProperty =
            DependencyProperty.Register("HyperlinkUriText", typeof(string), typeof(HyperlinkTextBlock));

        public static readonly DependencyProperty HyperlinkDisplayTextProperty =
            DependencyProperty.Register("HyperlinkDisplayText", typeof(string), typeof(HyperlinkTextBlock));

        #region Properties
        /// <summary>
        /// Wrapper for the underlying dependency property
        /// </summary>
        public string NonHyperlinkText
        {
            get { return (string)GetValue(NonHyperlinkTextProperty); }
            set { SetValue(NonHyperlinkTextProperty, value); }
        }

        /// <summary>
        /// Wrapper for the underlying dependency property
        /// </summary>
        public string HyperlinkUriText
        {
            get { return (string)GetValue(HyperlinkUriTextProperty); }
            set { SetValue(HyperlinkUriTextProperty, value); }
        }

        /// <summary>
        /// Wrapper for the underlying dependency property
        /// </summary>
        public string HyperlinkDisplayText
        {
            get { return (string)GetValue(HyperlinkDisplayTextProperty); }
            set { SetValue(HyperlinkDisplayTextProperty, value); }
        }
        #endregion

        public HyperlinkTextBlock()
        {
            // Initialized is raised after the markup has set the properties, so values given in
            // XAML are present when the text is built.
            Initialized += HyperlinkTextBlockInitialized;
        }

        internal void InitializeText(string uriMessageText = "", string uriText = "", string uriDisplayText = "")
        {
            // A null property falls back to the argument; from the Initialized handler the
            // arguments are empty strings, so an unset control ends up with no inlines.
            var nonLinkMessage = NonHyperlinkText ?? uriMessageText;
            var uri = HyperlinkUriText ?? uriText;
            var displayText = HyperlinkDisplayText ?? uriDisplayText;

            // Clearing first makes a second call replace the content instead of appending to it.
            Inlines.Clear();
            var needsHyperlink = true;
            // Example: "Click * to go on" with a valid uri and display text "here" gives "Click",
            // spacer, link, spacer, "to go on", spacer; a message without '*' puts the link after
            // the whole text, and one starting with '*' puts the link first.
            foreach (var text in nonLinkMessage.Split(HyperlinkMarker))
            {
                var textTrim = text.Trim();
                if (!text.Equals(string.Empty))
                {
                    Inlines.Add(textTrim);
                    Inlines.Add(new TextBlock { Margin = new Thickness(DefaultMargin, 0, 0, 0) });
                }

                // Needs both a uri and display text; needsHyperlink then turns false, so at most
                // one link is added even when the message has several markers.
                if (needsHyperlink && !uri.Equals(string.Empty) && !displayText.Equals(string.Empty))
                {
                    // A malformed uri makes CreateHyperlink return null, and the text is then left
                    // without a link.
                    var hyperlink = CreateHyperlink(uri, displayText);
                    if (hyperlink != null)
                    {
                        Inlines.Add(hyperlink);
                    }
                    Inlines.Add(new TextBlock { Margin = new Thickness(DefaultMargin, 0, 0, 0) });
                    needsHyperlink = false;
                }
            }
        }

        private static Hyperlink CreateHyperlink(string uriText, string displayText)
        {
            try
            {
                // The string constructor of Uri takes only absolute uris, so a relative or
                // malformed one raises UriFormatException and yields null.
                var uri = new Uri(uriText);
                var hyperlink = new Hyperlink(new Run(uriText)) { NavigateUri = uri };

                // Opens the address in the browser and marks the request handled.
                hyperlink.RequestNavigate += (sender, eventArgs) =>
                {
                    Browser.Launch(eventArgs.Uri.AbsoluteUri);
                    eventArgs.Handled = true;
                };

                // The Run holding the uri text is replaced, so the link shows displayText while
                // NavigateUri keeps the address.
                hyperlink.Inlines.Clear();
                hyperlink.Inlines.Add(displayText);

                return hyperlink;
            }
            catch (UriFormatException)
            {
                return null;
            }
        }

        private void HyperlinkTextBlockInitialized(object sender, System.EventArgs e)
        {
            InitializeText();
        }
    }
}
