using System.Windows.Interactivity;
using System.Windows.Navigation;
using Evtenia.CloudMigration.Gui.ViewModel;

namespace Evtenia.CloudMigration.Gui.View.Windows
{
    /// <summary>
    /// Confirms the migration of the computers marked for migration.
    /// </summary>
    public partial class MigrateEndpointsWindow
    {
        public MigrateEndpointsWindow()
        {
            InitializeComponent();

            // Closing hides the dialog: the view model closes it on confirm and again when a
            // repair runs, so a real close would leave it closing twice.
            Interaction.GetBehaviors(this).Add(new WindowClosingBehavior());
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Browser.Launch(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
