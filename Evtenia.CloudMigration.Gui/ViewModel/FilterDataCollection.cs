/*
 * Holds one filter entry per filterable grid column, keyed by the column's property name. It
 * exposes these entries both by name and as an enumerable set of filter criteria. The constructor
 * builds the dictionary from column metadata, skipping columns without filtering and starting
 * every entry empty, inexact and not applied. The named accessors look up fixed keys in that
 * dictionary, so each works only when a filterable column with that property name was supplied.
 * AreAnyApplied and both enumerators walk the same dictionary.
 */
namespace Evtenia.CloudMigration.Gui.ViewModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using Evtenia.CloudMigration.Common;
    using Evtenia.CloudMigration.Gui.Properties;
    using Evtenia.CloudMigration.Gui.ViewModel.Interfaces;

    /// <summary>
    /// Implements IFilterCriteria by yielding the ObservableFilterData entries, and gets change
    /// notification from AppViewModelBase.
    /// </summary>
    public class FilterDataCollection : AppViewModelBase, IFilterCriteria
    {
        /// <summary>
        /// The column metadata is enumerated once, in the order given.
        /// </summary>
        public FilterDataCollection(IEnumerable<IColumnMetaData> columnData)
        {
            Filters = new Dictionary<string, ObservableFilterData>();
            foreach (var metadata in columnData)
            {
                if (!metadata.HasFiltering)
                {
                    continue;
                }

                // The prompt is built by formatting the filterUserPrompt resource with the
                // localized header, which also serves as the display name.
                var filter = new ObservableFilterData
                {
                    FilterName = metadata.PropertyName,
                    UserPromptText = String.Format(Evtenia.CloudMigration.Gui.Properties.Resources.filterUserPrompt, metadata.LocalizedHeader.ResourceValue),
                    FilterDisplayName = metadata.LocalizedHeader.ResourceValue,
                    FilterValue = string.Empty,
                    ExactMatch = false,
                    IsApplied = false,
                };
                // Dictionary.Add throws ArgumentException if two filterable columns share a
                // PropertyName.
                Filters.Add(metadata.PropertyName, filter);
            }
        }

        #region Field Accessors

        /// <summary>
        /// Name is the only accessor with a setter. The indexer assignment replaces the existing
        /// entry, or adds one if it is missing, and then raises change notification for "Name".
        /// </summary>
        public ObservableFilterData Name
        {
            get
            {
                return Filters["Name"];
            }

            set
            {
                Filters["Name"] = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Like the other getters, this indexer throws KeyNotFoundException when no filterable
        /// column had this property name.
        /// </summary>
        public ObservableFilterData DomainName
        {
            get
            {
                return Filters["DomainName"];
            }
        }

        public ObservableFilterData NotCloudReadyReasons
        {
            get
            {
                return Filters["NotCloudReadyReasons"];
            }
        }

        public ObservableFilterData Errors
        {
            get
            {
                return Filters["Errors"];

            }
        }

        public ObservableFilterData SeverityAsString
        {
            get
            {
                return Filters["SeverityAsString"];
            }
        }

        public ObservableFilterData GroupPath
        {
            get
            {
                return Filters["GroupPath"];

            }
        }

        public ObservableFilterData Description
        {
            get
            {
                return Filters["Description"];
            }
        }

        public ObservableFilterData DnsName
        {
            get
            {
                return Filters["DnsName"];
            }
        }

        public ObservableFilterData OperatingSystem
        {
            get
            {
                return Filters["OperatingSystem"];

            }
        }

        public ObservableFilterData ServicePack
        {
            get
            {
                return Filters["ServicePack"];

            }
        }

        public ObservableFilterData LastMessageTimeAsString
        {
            get
            {
                return Filters["LastMessageTimeAsString"];

            }
        }

        public ObservableFilterData ExcludedByAdministratorAsString
        {
            get
            {
                return Filters["ExcludedByAdministratorAsString"];
            }
        }

        public ObservableFilterData ExclusionReason
        {
            get
            {
                return Filters["ExclusionReason"];
            }
        }

        public ObservableFilterData LastLoggedOnUser
        {
            get
            {
                return Filters["LastLoggedOnUser"];
            }
        }

        public ObservableFilterData SavVersion
        {
            get
            {
                return Filters["SavVersion"];
            }
        }

        public ObservableFilterData IsAdSyncAutoProtectedAsString
        {
            get
            {
                return Filters["IsAdSyncAutoProtectedAsString"];
            }
        }

        public ObservableFilterData ActiveFeaturesAsString
        {
            get
            {
                return Filters["ActiveFeaturesAsString"];
            }
        }

        public ObservableFilterData InactiveFeaturesAsString
        {
            get
            {
                return Filters["InactiveFeaturesAsString"];
            }
        }

        public ObservableFilterData ServerRolesAsString
        {
            get
            {
                return Filters["ServerRolesAsString"];

            }
        }

        public ObservableFilterData PrimaryUpdateLocationIsUncPathAsString
        {
            get
            {
                return Filters["PrimaryUpdateLocationIsUncPathAsString"];

            }
        }

        public ObservableFilterData PrimaryUpdateLocation
        {
            get
            {
                return Filters["PrimaryUpdateLocation"];

            }
        }

        public ObservableFilterData Ip4Address
        {
            get
            {
                return Filters["Ip4Address"];
            }
        }

        #endregion

        /// <summary>
        /// Gets a collection of the known filter names
        /// </summary>
        public IEnumerable<string> FilterNames
        {
            get
            {
                // Returns the dictionary's live key collection, so it reflects any entry later
                // added through the Name setter.
                return Filters.Keys;
            }
        }

        /// <summary>
        /// Gets the filters.
        /// </summary>
        internal Dictionary<string, ObservableFilterData> Filters { get; private set; }

        /// <summary>
        /// Gets a value indicating whether any of the filters are applied
        /// </summary>
        internal bool AreAnyApplied
        {
            get
            {
                // Stops at the first applied filter, and an empty collection gives false.
                foreach (var filter in Filters)
                {
                    if (filter.Value.IsApplied)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        #region IFilterCriteria

        /// <summary>
        /// Gets the collection of filters
        /// </summary>
        /// <returns>A collection of filters</returns>
        public IEnumerator GetEnumerator()
        {
            // Yields each filter by looking it up by key, in the same order as FilterNames.
            foreach (var name in Filters.Keys)
            {
                yield return Filters[name];
            }
        }

        /// <summary>
        /// Yields the same entries typed as IFilterCriterion, which requires ObservableFilterData
        /// to be usable as that interface.
        /// </summary>
        IEnumerator<IFilterCriterion> IEnumerable<IFilterCriterion>.GetEnumerator()
        {
            foreach (var name in Filters.Keys)
            {
                yield return Filters[name];
            }
        }

        #endregion
    }
}
