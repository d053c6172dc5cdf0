namespace Evtenia.CloudMigration.Gui.ViewModel
{
    using System.ComponentModel;

    /// <summary>
    /// Base of the view models and observable rows: raises PropertyChanged for the named property.
    /// </summary>
    public abstract class AppViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tells bindings that the named property has a new value.
        /// </summary>
        /// <param name="propertyName">Name of the property that changed.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
