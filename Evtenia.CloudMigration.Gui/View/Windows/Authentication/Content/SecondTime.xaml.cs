/*
 * Code-behind for a passphrase entry view that focuses the passphrase box once loaded and forwards
 * each password change to its data context through late-bound calls, setting SecurePassword before
 * calling HandlePasswordChanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace Evtenia.CloudMigration.Gui.View.Windows.Authentication.Content
{
    public partial class SecondTime : UserControl
    {
        public SecondTime()
        {
            InitializeComponent();
            Loaded += SecondTime_Loaded;
        }

        private void SecondTime_Loaded(object sender, RoutedEventArgs e)
        {
            PassphraseBox.Focus();
        }

        // Update password on change, as binding does not seem to work with securestring.

        private void PasswordBoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            // Changes raised before a data context is assigned are dropped, since the dynamic
            // calls below need an object to bind to.
            if (DataContext == null)
            {
                return;
            }

            ((dynamic)DataContext).SecurePassword = ((PasswordBox)sender).SecurePassword;
            ((dynamic)DataContext).HandlePasswordChanged();
        }
    }
}
