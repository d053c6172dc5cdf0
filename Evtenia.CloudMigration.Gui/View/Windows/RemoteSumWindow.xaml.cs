using System.Windows.Navigation;
using Evtenia.CloudMigration.Gui.ViewModel.Interfaces;

namespace Evtenia.CloudMigration.Gui.View.Windows
{
    /// <summary>
    /// Alerts that remote update managers need action before their computers can migrate. The
    /// dialog is closed from the title bar, which runs RemoteSumDialogClosedCommand to keep the
    /// "do not show again" choice and close it.
    /// </summary>
    public partial class RemoteSumWindow
    {
        public RemoteSumWindow()
        {
            InitializeComponent();
            SystemCloseRedirect.Attach(this, () => (DataContext as IRemoteSumWindow)?.RemoteSumDialogClosedCommand);
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Browser.Launch(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
