/*
 * Serializable record of a window's size, a grid proportion and its column layouts, kept as Column
 * entries.
 */
using System.Collections.Generic;

namespace Evtenia.CloudMigration.Gui.ViewModel.Serializable
{
    [System.Serializable]
    public class Window
    {
        public double Width { get; set; }

        public double Height { get; set; }

        public double GridPortion { get; set; }

        public List<Column> Columns { get; set; }
    }
}
