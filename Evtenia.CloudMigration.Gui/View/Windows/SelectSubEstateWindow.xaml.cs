namespace Evtenia.CloudMigration.Gui.View.Windows
{
    /// <summary>
    /// Lets the user pick the sub-estate whose computers are shown and migrated.
    /// </summary>
    public partial class SelectSubEstateWindow
    {
        public SelectSubEstateWindow()
        {
            InitializeComponent();
        }
    }
}
