/*
 * Code-behind for a token entry view that focuses the token box once loaded and opens hyperlink
 * targets through Browser.Launch. It also fills the box from clipboard text, or from a resource
 * string when the clipboard holds no text.
 */
using System.Windows;
using Evtenia.CloudMigration.Gui.Properties;
using System.Windows.Navigation;

namespace Evtenia.CloudMigration.Gui.View.Windows.Authentication.Content
{
    public partial class Token
    {
        public Token()
        {
            InitializeComponent();
            Loaded += Token_Loaded;
        }

        private void Token_Loaded(object sender, RoutedEventArgs e)
        {
            TokenTextBox.Focus();
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // this is what the framework does i.e. launches in default web browser
            Browser.Launch(e.Uri.AbsoluteUri);
            TokenTextBox.Focus();
            // Marking the event handled stops any further handling of this navigation request
            // after the launch.
            e.Handled = true;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (!Clipboard.ContainsText())
            {
                TokenTextBox.Text = Properties.Resources.authenticationClipboard;
                return;
            }

            TokenTextBox.Text = Clipboard.GetText();
        }
    }
}
