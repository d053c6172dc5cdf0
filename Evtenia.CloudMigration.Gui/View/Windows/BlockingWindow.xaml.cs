using System.Windows;

namespace Evtenia.CloudMigration.Gui.View.Windows
{
    /// <summary>
    /// A modal notice that must be acknowledged before the user can go on.
    /// </summary>
    public partial class BlockingWindow
    {
        public static readonly DependencyProperty BlockingWindowTextProperty = DependencyProperty.Register(nameof(BlockingWindowText), typeof(string), typeof(BlockingWindow));

        public BlockingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The notice shown.
        /// </summary>
        public string BlockingWindowText
        {
            get { return (string)GetValue(BlockingWindowTextProperty); }
            set { SetValue(BlockingWindowTextProperty, value); }
        }
    }
}
