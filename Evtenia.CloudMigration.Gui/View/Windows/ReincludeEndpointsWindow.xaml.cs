using System.Windows.Interactivity;
using Evtenia.CloudMigration.Gui.ViewModel;

namespace Evtenia.CloudMigration.Gui.View.Windows
{
    /// <summary>
    /// Confirms including the highlighted excluded computers in migration again.
    /// </summary>
    public partial class ReincludeEndpointsWindow
    {
        public ReincludeEndpointsWindow()
        {
            InitializeComponent();

            // The view model hides this dialog rather than closing it; the title-bar close does
            // the same.
            Interaction.GetBehaviors(this).Add(new WindowClosingBehavior());
        }
    }
}
