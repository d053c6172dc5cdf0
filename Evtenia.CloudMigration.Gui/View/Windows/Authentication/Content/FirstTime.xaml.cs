using System.Windows.Controls;
using System.Windows.Navigation;

namespace Evtenia.CloudMigration.Gui.View.Windows.Authentication.Content
{
    /// <summary>
    /// First screen of the Central connection dialog at start-up: choose between connecting to
    /// Central and basic assessment only.
    /// </summary>
    public partial class FirstTime : UserControl
    {
        public FirstTime()
        {
            InitializeComponent();

            // The switch-mode command takes whether the basic radio button was chosen.
            FullRadio.CommandParameter = false;
            BasicRadio.CommandParameter = true;
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Browser.Launch(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
