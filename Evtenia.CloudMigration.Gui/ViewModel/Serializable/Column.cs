/*
 * Serializable record of one grid column's name, display position and width.
 */
namespace Evtenia.CloudMigration.Gui.ViewModel.Serializable
{
    [System.Serializable]
    public class Column
    {
        public string Name { get; set; }

        public int DisplayIndex { get; set; }

        public double Width { get; set; }
    }
}
