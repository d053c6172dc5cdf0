namespace Evtenia.CloudMigration.Gui.View.Windows
{
    /// <summary>
    /// A message with an optional help link, closed through CloseHyperlinkDialogCommand.
    /// </summary>
    public partial class HyperlinkDialog
    {
        public HyperlinkDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the message and the link. The link is placed after the text before the first '*'
        /// of the message; an empty address or display text leaves the message without a link.
        /// </summary>
        /// <param name="nonHyperlinkText">The message.</param>
        /// <param name="hyperlinkUriText">The address of the link.</param>
        /// <param name="hyperlinkUriDisplayText">The text shown for the link.</param>
        public void SetHyperlinkText(string nonHyperlinkText, string hyperlinkUriText, string hyperlinkUriDisplayText)
        {
            // The properties are set rather than passed, so the block rebuilds the same text when
            // it raises its own Initialized event.
            HyperlinkText.NonHyperlinkText = nonHyperlinkText ?? string.Empty;
            HyperlinkText.HyperlinkUriText = hyperlinkUriText ?? string.Empty;
            HyperlinkText.HyperlinkDisplayText = hyperlinkUriDisplayText ?? string.Empty;
            HyperlinkText.InitializeText();
        }
    }
}
