/*
 * Keeps a window alive by turning close requests into hides. OnAttached subscribes to the window's
 * Closing event and OnDetaching removes that handler.
 */
namespace Evtenia.CloudMigration.Gui.ViewModel
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Interactivity;

    public class WindowClosingBehavior : Behavior<Window>
    {
        #region Protected Members

        protected override void OnAttached()
        {
            AssociatedObject.Closing += AssociatedObjectClosing;
            base.OnAttached();
        }

        /// <summary>
        /// Removing the handler lets the window close normally again once the behaviour is
        /// detached.
        /// </summary>
        protected override void OnDetaching()
        {
            AssociatedObject.Closing -= AssociatedObjectClosing;
            base.OnDetaching();
        }
        #endregion

        #region Private Member

        /// <summary>
        /// Method to be implemented on close operation
        /// </summary>
        /// <param name="sender">Object which raised the event</param>
        /// <param name="eventArgs">Required Information</param>
        private void AssociatedObjectClosing(object sender, CancelEventArgs eventArgs)
        {
            // The window is hidden first and the close is then cancelled, so the same instance can
            // be shown again later.
            AssociatedObject.Hide();
            eventArgs.Cancel = true;
        }

        #endregion
    }
}
