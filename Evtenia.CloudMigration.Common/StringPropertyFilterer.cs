using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Class for filtering lists of IFilterable objects against criteria
    /// </summary>
    /// <typeparam name="T">Type of IFilterable to filter.</typeparam>
    public class StringPropertyFilterer<T> where T : IFilterable, new()
    {
        /// <summary>
        /// Collects the names of every instance string property, public or not, once per filterer;
        /// criteria may name only these properties.
        /// </summary>
        public StringPropertyFilterer()
        {
            this.ValidCriteriaKeys = new List<string>();
            // The new() constraint lets a throwaway instance be built just to read its runtime
            // type, which may be more derived than T.
            var instance = new T();
            this.InstanceType = instance.GetType();

            foreach (PropertyInfo property in instance.GetType().GetProperties(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if (property.PropertyType.Equals(typeof(string)))
                {
                    this.ValidCriteriaKeys.Add(property.Name);
                }
            }
        }

        internal Type InstanceType { get; }

        /// <summary>
        /// Returns whether an IFilterable object has values in line with filter criteria.
        /// </summary>
        /// <param name="instance">Object implementing IFilterable.</param>
        /// <param name="filterCriteria">Filter criteria to check against instance.</param>
        /// <returns>true if instance matches all filterCriteria references.</returns>
        public bool ObjectMeetsFilterCriteria(T instance, IFilterCriteria filterCriteria)
        {
            // Show and Hide from the instance win over the criteria, but only when criteria exist;
            // with null or empty criteria everything passes, even items marked Hide.
            if (filterCriteria == null
                || !filterCriteria.FilterNames.Any()
                || instance.GetFilterBehaviour() == FilterBehaviour.Show)
            {
               // No criteria or object must be shown regardless.
                return true;
            }
            
            if(instance.GetFilterBehaviour() == FilterBehaviour.Hide)
            {
                return false;
            }

            // Every FilterName, including ones on criteria that are not applied, must be a known
            // string property, otherwise the whole call throws rather than returning false.
            if (filterCriteria.FilterNames.Intersect(this.ValidCriteriaKeys).Count() != filterCriteria.FilterNames.Count())
            {
                throw new ArgumentException($"{nameof(filterCriteria)} FilterName values must all be valid string properties for instance type.");
            }

            // Criteria are ANDed: the first applied criterion that fails rejects the item, and
            // with none applied the item passes.
            foreach (var filterCriterion in filterCriteria)
            {
                if(!filterCriterion.IsApplied)
                {
                    continue;
                }

                // The lookup uses the instance's runtime type, so property names resolve against
                // the same type that supplied ValidCriteriaKeys.
                var compareValue = InstanceType.
                    GetProperty(filterCriterion.FilterName, 
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .GetValue(instance) as string;
                if (!StringContainsValue(compareValue, filterCriterion.FilterValue, filterCriterion.ExactMatch))
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Returns true if the string to check contains or is equal to the test value.
        /// </summary>
        /// <param name="stringToEvaluate">the string value from the source which could contain the value to search.</param>
        /// <param name="valueToFind">the value being searched for.</param>
        /// <param name="exactMatch">true to find an exact value match, false to find a value contained.</param>
        /// <returns>true of false depending if the string contains or not the value to text.</returns>
        private static bool StringContainsValue(string stringToEvaluate, string valueToFind, bool exactMatch)
        {
            if (exactMatch)
            {
                // Exact matching is ordinal and case-sensitive, while the Contains path lowercases
                // both sides; a null property value matches on neither path.
                return stringToEvaluate?.Equals(valueToFind) == true;
            }
            else
            {
                return stringToEvaluate?.ToLower().Contains(valueToFind.ToLower()) == true;
            }
        }

        internal List<string> ValidCriteriaKeys { get; }

    }
}
