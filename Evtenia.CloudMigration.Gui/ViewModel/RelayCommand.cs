/*
 * Wraps a parameterless action as a command whose availability is a settable flag. CanExecute
 * returns IsEnabled and ignores its parameter. Changing IsEnabled raises CanExecuteChanged so that
 * bound controls ask again.
 */
using System;
using System.Windows.Input;
using Evtenia.CloudMigration.Gui.ViewModel.Interfaces;

namespace Evtenia.CloudMigration.Gui.ViewModel
{
    public class RelayCommand : ICommand, IRelayCommand
    {
        private readonly Action action;

        private bool isEnabled;

        public RelayCommand(Action action, bool isEnabled)
        {
            this.action = action;
            this.isEnabled = isEnabled;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }

            set
            {
                // An unchanged value raises no event.
                if (value == isEnabled)
                {
                    return;
                }

                isEnabled = value;
                if (CanExecuteChanged != null)
                {
                    CanExecuteChanged(this, EventArgs.Empty);
                }
            }
        }

        public bool CanExecute(object parameter)
        {
            return IsEnabled;
        }

        public void Execute(object parameter)
        {
            // Runs the action without checking IsEnabled, and ignores the parameter.
            action();
        }
    }
}
