namespace Evtenia.CloudMigration.Gui.ViewModel
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using System.ComponentModel;
    using CustomAttributes;
    using Evtenia.CloudMigration.Common;
    using Evtenia.CloudMigration.Gui.ViewModel.Serializable;

    /// <summary>
    /// Represents a helper class for Observable collections
    /// </summary>
    /// <typeparam name="T">Specifies the type of View Model</typeparam>
    public class ObservableCollectionHelper<T> : CollectionHelper<T, ObservableCollection<T>> where T : INotifyPropertyChanged
    {
        #region Protected Methods

        /// <summary>
        /// Method to check for eligible properties for updation
        /// </summary>
        /// <param name="propertyInfo">Information about the property</param>
        /// <returns>true if property is allowed to update, false otherwise</returns>
        protected override bool CanUpdateProperty(PropertyInfo propertyInfo)
        {
            /* Ensure this property can be updated */
            var allowUpdate = propertyInfo.GetCustomAttributes(typeof(DynamicUpdatingAttribute), false).FirstOrDefault()
                as DynamicUpdatingAttribute;
            // Properties with no DynamicUpdatingAttribute may be updated; marked ones only if
            // IsAllowed is true.
            return ((allowUpdate == null) || allowUpdate.IsAllowed);
        }

        #endregion
    }
}
