using System.Windows.Interactivity;
using Evtenia.CloudMigration.Gui.ViewModel;

namespace Evtenia.CloudMigration.Gui.View.Windows
{
    /// <summary>
    /// Asks for a reason and confirms excluding the highlighted computers from migration.
    /// </summary>
    public partial class ExcludeEndpointsWindow
    {
        public ExcludeEndpointsWindow()
        {
            InitializeComponent();

            // Closing hides the dialog, so the view model can close it again safely.
            Interaction.GetBehaviors(this).Add(new WindowClosingBehavior());
        }
    }
}
