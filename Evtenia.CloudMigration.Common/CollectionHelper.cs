using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Updates a collection from a newer list of the same items. Items are matched by Equals;
    /// a matched item keeps its instance and gets the settable property values (public or internal)
    /// of its newer counterpart.
    /// </summary>
    /// <typeparam name="T">Type of the items</typeparam>
    /// <typeparam name="TCollection">Type of the collection kept up to date</typeparam>
    public class CollectionHelper<T, TCollection> where TCollection : ICollection<T>
    {
        /// <summary>
        /// Updates the items of a collection in place from a list of newer items.
        /// </summary>
        /// <param name="currentItems">Collection to update</param>
        /// <param name="updatedItems">Newer items</param>
        /// <param name="addNewItems">true to add the newer items that have no match in the collection</param>
        /// <param name="removeMissingItems">true to remove the items that have no match among the newer items</param>
        public void UpdateCollection(IList<T> currentItems, IList<T> updatedItems, bool addNewItems, bool removeMissingItems)
        {
            PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetSetMethod(true) != null && p.GetIndexParameters().Length == 0 && this.CanUpdateProperty(p))
                .ToArray();

            foreach (T updatedItem in updatedItems)
            {
                int index = currentItems.IndexOf(updatedItem);
                if (index < 0)
                {
                    if (addNewItems)
                    {
                        currentItems.Add(updatedItem);
                    }

                    continue;
                }

                T currentItem = currentItems[index];
                foreach (PropertyInfo property in properties)
                {
                    property.SetValue(currentItem, property.GetValue(updatedItem));
                }
            }

            if (removeMissingItems)
            {
                foreach (T missingItem in currentItems.Where(item => !updatedItems.Contains(item)).ToList())
                {
                    currentItems.Remove(missingItem);
                }
            }
        }

        /// <summary>
        /// Method to check for eligible properties for updation
        /// </summary>
        /// <param name="propertyInfo">Information about the property</param>
        /// <returns>true if property is allowed to update, false otherwise</returns>
        protected virtual bool CanUpdateProperty(PropertyInfo propertyInfo)
        {
            return true;
        }
    }
}
