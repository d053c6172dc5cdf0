namespace Evtenia.CloudMigration.Gui.View.Windows
{
    /// <summary>
    /// The migration options: whether the group hierarchy is kept in Central.
    /// </summary>
    public partial class RebootOptionsDialog
    {
        public RebootOptionsDialog()
        {
            InitializeComponent();
        }
    }
}
