namespace Evtenia.CloudMigration.Gui.ViewModel
{
    #region using

    using System;
    using System.Collections;
    using System.ComponentModel;

    using Evtenia.CloudMigration.Gui.CustomAttributes;
    #endregion

    /// <summary>
    /// Column description read from a property's attributes; the parameterless constructor leaves
    /// it unusable until initialized.
    /// </summary>
    internal class ColumnMetaData : Interfaces.IColumnMetaData
    {
        private readonly bool initializing;

        private bool hasStyle;

        private bool hasSorting;

        private bool hasFiltering;

        private bool hasLocalizedHeader;

        private bool hasConverter;

        private CustomAttributes.Interfaces.IStyleAttribute style;

        private CustomAttributes.Interfaces.ISortingAttribute sorting;

        private FilteringAttribute filtering;

        private LocalizedHeaderAttribute localizedHeader;

        private ConverterAttribute converter;

        /// <summary>
        /// empty constructor
        /// </summary>
        /// <remarks>Client must subsequently call Initialize</remarks>
        internal ColumnMetaData()
        {
            // empty
        }

        /// <summary>
        /// Initializing constructor
        /// </summary>
        /// <param name="descriptor">descriptor whose attributes describe the column</param>
        internal ColumnMetaData(MemberDescriptor descriptor)
            : this(descriptor.Attributes)
        {
            // empty
        }

        /// <summary>
        /// Initializing constructor
        /// </summary>
        /// <param name="attributeCollection">attributes that describe the column</param>
        internal ColumnMetaData(IEnumerable attributeCollection)
        {
            // While this flag is set the property getters skip the initialization check, which
            // they would otherwise fail because Initialized is still false.
            this.initializing = true;

            foreach (var attribute in attributeCollection)
            {
                // The first attribute of each kind wins; later attributes of the same kind are
                // ignored.
                this.Style = this.Style ?? attribute as StyleAttribute;

                this.Sorting = this.Sorting ?? attribute as SortingAttribute;

                this.Filtering = this.Filtering ?? attribute as FilteringAttribute;

                this.LocalizedHeader = this.LocalizedHeader ?? attribute as LocalizedHeaderAttribute;

                this.Converter = this.Converter ?? attribute as ConverterAttribute;
            }

            this.HasStyle = this.Style != null;
            this.HasSorting = this.Sorting != null;
            this.HasFiltering = this.Filtering != null;
            this.HasLocalizedHeader = this.LocalizedHeader != null;
            this.HasConverter = this.Converter != null;

            // A missing attribute counts as initialized; only a present attribute that failed its
            // own setup makes the column uninitialized.
            bool styleInitialized = (this.Style == null) || this.Style.Initialized;
            bool sortingInitialized = (this.Sorting == null) || this.Sorting.Initialized;
            bool headerInitialized = (this.LocalizedHeader == null) || this.LocalizedHeader.Initialized;
            bool converterInitialized = (this.Converter == null) || this.Converter.Initialized;

            // -1 marks a column with no display position yet.
            this.DisplayIndex = -1;

            // Cleared before Initialized is set, so from here on getters throw if any attribute
            // failed to initialize.
            this.initializing = false;

            // Filtering is not part of this check because it exposes no Initialized flag here.
            this.Initialized = styleInitialized & sortingInitialized & headerInitialized & converterInitialized;
        }

        /// <summary>
        /// reports that the initialization procedure has completed without error
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// name of the facade class property that provides this column's values
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// indicates whether the column has been added to the datagrid
        /// </summary>
        public bool IsUserSelected { get; set; }

        /// <summary>
        /// zero-based index of the prototype object's property within its class
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// zero-based column index
        /// </summary>
        public int DisplayIndex { get; set; }

        /// <summary>
        /// column width
        /// </summary>
        public double? Width { get; set; }

        /// <summary>
        /// indicates whether the Style attribute is present on the property
        /// </summary>
        public bool HasStyle
        {
            get
            {
                this.CheckForInitialization();
                return this.hasStyle;
            }

            private set 
            {
                this.hasStyle = value;
            }
        }

        /// <summary>
        /// indicates whether the Sorting attribute is present on the property
        /// </summary>
        public bool HasSorting
        {
            get
            {
                this.CheckForInitialization();
                return this.hasSorting;
            }

            private set 
            {
                this.hasSorting = value;
            }
        }

        /// <summary>
        /// indicates whether the Filtering attribute is present on the property
        /// </summary>
        public bool HasFiltering
        {
            get
            {
                this.CheckForInitialization();
                return this.hasFiltering;
            }

            private set
            {
                this.hasFiltering = value;
            }
        }

        /// <summary>
        /// indicates whether the LocalizedHeader attribute is present on the property
        /// </summary>
        public bool HasLocalizedHeader
        {
            get
            {
                this.CheckForInitialization();
                return this.hasLocalizedHeader;
            }

            private set
            {
                this.hasLocalizedHeader = value;
            }
        }

        /// <summary>
        /// indicates whether a converter class has been applied to the property
        /// </summary>
        public bool HasConverter
        {
            get
            {
                this.CheckForInitialization();
                return this.hasConverter;
            }

            private set
            {
                this.hasConverter = value;
            }
        }

        /// <summary>
        /// collection of XAML style attributes to format the column
        /// </summary>
        public CustomAttributes.Interfaces.IStyleAttribute Style
        {
            get
            {
                this.CheckForInitialization();
                return this.style;
            }

            private set
            {
                this.style = value;
            }
        }

        /// <summary>
        /// attributes that dictate how the client can sort the data in the column
        /// </summary>
        public CustomAttributes.Interfaces.ISortingAttribute Sorting
        {
            get
            {
                this.CheckForInitialization();
                return this.sorting;
            }

            private set
            {
                this.sorting = value;
            }
        }

        /// <summary>
        /// Controls filtering of the column
        /// </summary>
        public FilteringAttribute Filtering
        {
            get
            {
                this.CheckForInitialization();
                return this.filtering;
            }

            private set
            {
                this.filtering = value;
            }
        }

        /// <summary>
        /// Controls text output of the column
        /// </summary>
        public LocalizedHeaderAttribute LocalizedHeader
        {
            get
            {
                this.CheckForInitialization();
                return this.localizedHeader;
            }

            private set
            {
                this.localizedHeader = value;
            }
        }

        /// <summary>
        /// provides converter-related information
        /// </summary>
        public ConverterAttribute Converter
        {
            get
            {
                this.CheckForInitialization();
                return this.converter;
            }

            private set
            {
                this.converter = value;
            }
        }

        /// <summary>
        /// Guards the attribute getters: they throw for an object built with the parameterless
        /// constructor or whose attributes did not all initialize.
        /// </summary>
        private void CheckForInitialization()
        {
            if (!this.initializing && !this.Initialized)
            {
                throw new InvalidOperationException("object was instantiated with parameter-less constructor and has not been initialized");
            }
        }
    }
}
