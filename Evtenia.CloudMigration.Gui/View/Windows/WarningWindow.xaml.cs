using Evtenia.CloudMigration.Gui.ViewModel.Interfaces;

namespace Evtenia.CloudMigration.Gui.View.Windows
{
    /// <summary>
    /// A warning the user accepts (Yes) or declines (No). Closing from the title bar declines.
    /// </summary>
    public partial class WarningWindow
    {
        public WarningWindow()
        {
            InitializeComponent();
            SystemCloseRedirect.Attach(this, () => (DataContext as IWarningWindow)?.WarningWindowCancelCommand);
        }
    }
}
