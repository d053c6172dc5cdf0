namespace Evtenia.CloudMigration.Gui.ViewModel
{
    using System;
    using System.Windows.Input;

    using Evtenia.CloudMigration.Gui.ViewModel.Interfaces;

    /// <summary>
    /// Command whose availability is only the IsEnabled flag; the parameter is ignored by
    /// CanExecute.
    /// </summary>
    public class RelayCommand<T> : ICommand, IRelayCommand
    {
        private readonly Action<T> action;
        private bool isEnabled;

        public RelayCommand(Action<T> action, bool isEnabled)
        {
            this.action = action;
            this.isEnabled = isEnabled;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }

            set
            {
                // No event is raised when the value does not change, which avoids re-querying
                // bound controls for nothing.
                if (value == this.isEnabled) return;

                this.isEnabled = value;
                if (this.CanExecuteChanged != null)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    this.CanExecuteChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// execution function
        /// </summary>
        /// <param name="parameter">arguemnt to command handlers</param>
        /// <returns>bool that command can execute</returns>
        public bool CanExecute(object parameter)
        {
            return this.IsEnabled;
        }

        /// <summary>
        /// execution function
        /// </summary>
        /// <param name="parameter">command is passed which is to be executed</param>
        public void Execute(object parameter)
        {
            // The cast throws InvalidCastException if the parameter is not a T; a null parameter
            // throws when T is a value type.
            action((T)parameter);
        }
    }
}
