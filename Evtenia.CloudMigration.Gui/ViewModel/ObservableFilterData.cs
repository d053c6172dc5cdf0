/*
 * A filter criterion that UI controls can bind to: each setter stores its value and then raises a
 * property-changed notification under the property's name, so bound controls refresh. Clear resets
 * the applied state, exact matching and the value, but keeps the name, display name and prompt
 * text.
 */
namespace Evtenia.CloudMigration.Gui.ViewModel
{
    using System.Diagnostics.CodeAnalysis;
    using Evtenia.CloudMigration.Common;

    public class ObservableFilterData : AppViewModelBase, IFilterCriterion
    {
        public string FilterName
        {
            get
            {
                return this.filterName;
            }

            set
            {
                this.filterName = value;
                // These names are string literals and must match the property names exactly, or
                // bindings to the property get no notification.
                this.OnPropertyChanged("FilterName");
            }
        }

        public string FilterValue
        {
            get
            {
                return this.filterValue;
            }

            set
            {
                this.filterValue = value;
                this.OnPropertyChanged("FilterValue");
            }
        }

        public bool ExactMatch
        {
            get
            {
                return this.exactMatch;
            }

            set
            {
                this.exactMatch = value;
                this.OnPropertyChanged("ExactMatch");
            }
        }

        public string FilterDisplayName
        {
            get
            {
                return this.filterDisplayName;
            }

            set
            {
                this.filterDisplayName = value;
                this.OnPropertyChanged("FilterDisplayName");
            }
        }

        public bool IsApplied
        {
            get
            {
                return this.isApplied;
            }

            set
            {
                this.isApplied = value;
                this.OnPropertyChanged("IsApplied");
            }
        }

        public string UserPromptText
        {
            get
            {
                return this.userPromptText;
            }

            set
            {
                this.userPromptText = value;
                this.OnPropertyChanged(nameof(this.UserPromptText));
            }
        }

        /// <summary>
        /// Each assignment raises its own notification, three in all, and IsApplied turns false
        /// before the value is emptied.
        /// </summary>
        public void Clear()
        {
            this.IsApplied = false;
            this.ExactMatch = false;
            // After Clear, FilterValue is an empty string, not null.
            this.FilterValue = string.Empty;
        }

        /// <summary>
        /// Until a setter runs, the string fields are null and the flags are false, unlike the
        /// empty FilterValue that Clear leaves.
        /// </summary>
        private string filterName;
        private string filterValue;
        private bool exactMatch;
        private bool isApplied;
        private string filterDisplayName;
        private string userPromptText;
    }
}
