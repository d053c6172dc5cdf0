namespace Evtenia.CloudMigration.Gui
{
    using System.Windows.Input;

    /// <summary>
    /// Holds information about the current mouse/keyboard activity
    /// </summary>
    public class UserInteraction
    {
        /// <summary>
        /// Gets a value indicating whether the mouse left index button is pressed
        /// </summary>
        public bool MouseLeftClick { get; internal set; }

        /// <summary>
        /// Gets the last key pressed
        /// </summary>
        public Key? LastKey { get; internal set; }
    }
}
