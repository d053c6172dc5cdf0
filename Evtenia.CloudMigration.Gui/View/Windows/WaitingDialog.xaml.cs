namespace Evtenia.CloudMigration.Gui.View.Windows
{
    /// <summary>
    /// Shown on its own thread while the migration is being prepared.
    /// </summary>
    public partial class WaitingDialog
    {
        public WaitingDialog()
        {
            InitializeComponent();
        }
    }
}
