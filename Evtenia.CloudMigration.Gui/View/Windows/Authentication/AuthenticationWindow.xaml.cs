using System.Windows.Data;
using System.Windows.Input;
using Evtenia.CloudMigration.Gui.ViewModel.Interfaces;

namespace Evtenia.CloudMigration.Gui.View.Windows.Authentication
{
    /// <summary>
    /// The Central connection dialog. The view model swaps the FirstTime, Token and SecondTime
    /// screens into AuthenticationDialogContent; closing from the title bar runs the same exit
    /// command as the Exit/Cancel button.
    /// </summary>
    public partial class AuthenticationWindow
    {
        public AuthenticationWindow()
        {
            InitializeComponent();

            // The continue command takes whether the Enter key triggered it: the button passes
            // false, Enter anywhere in the dialog passes true.
            ContinueButton.CommandParameter = false;
            var enterKeyBinding = new KeyBinding { Key = Key.Enter, CommandParameter = true };
            BindingOperations.SetBinding(enterKeyBinding, InputBinding.CommandProperty, new Binding("AuthenticationDialogContinueCommand"));
            InputBindings.Add(enterKeyBinding);

            SystemCloseRedirect.Attach(this, () => (DataContext as IAuthentication)?.AuthenticationDialogExitCommand);
        }
    }
}
