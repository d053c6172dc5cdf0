using System.Windows.Navigation;
using Evtenia.CloudMigration.Gui.ViewModel.Interfaces;

namespace Evtenia.CloudMigration.Gui.View.Windows
{
    /// <summary>
    /// Warns that the token belongs to another Central account, whose switch cleans up the
    /// previous account's data. Closing from the title bar declines.
    /// </summary>
    public partial class WarningWindowAccountSwitch
    {
        public WarningWindowAccountSwitch()
        {
            InitializeComponent();
            SystemCloseRedirect.Attach(this, () => (DataContext as IWarningWindow)?.WarningWindowCancelCommand);
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Browser.Launch(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
