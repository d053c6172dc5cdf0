namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    using Evtenia.CloudMigration.Gui.CustomAttributes;
    using Evtenia.CloudMigration.Gui.CustomAttributes.Interfaces;

    /// <summary>
    /// Defines the <see cref="IColumnMetaData" />.
    /// </summary>
    public interface IColumnMetaData
    {
        #region Properties

        /// <summary>
        /// Gets a value indicating whether initialized.
        /// </summary>
        bool Initialized { get; }

        /// <summary>
        /// Gets or sets the property name.
        /// </summary>
        string PropertyName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user has selected this property to be displayed.
        /// </summary>
        bool IsUserSelected { get; set; }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        int Index { get; set; }

        /// <summary>
        /// Gets or sets the display index.
        /// </summary>
        int DisplayIndex { get; set; }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        double? Width { get; set; }

        /// <summary>
        /// Gets a value indicating whether this information exposes styles.
        /// </summary>
        bool HasStyle { get; }

        /// <summary>
        /// Gets a value indicating whether this information exposes sorting.
        /// </summary>
        bool HasSorting { get; }

        /// <summary>
        /// Gets a value indicating whether this information exposes filtering.
        /// </summary>
        bool HasFiltering { get; }

        /// <summary>
        /// Gets a value indicating whether this information exposes localized headers.
        /// </summary>
        bool HasLocalizedHeader { get; }

        /// <summary>
        /// Gets a value indicating whether this information exposes value converters.
        /// </summary>
        bool HasConverter { get; }

        /// <summary>
        /// Gets the Style.
        /// </summary>
        IStyleAttribute Style { get; }

        /// <summary>
        /// Gets the Sorting.
        /// </summary>
        ISortingAttribute Sorting { get; }

        /// <summary>
        /// Gets the LocalizedHeader.
        /// </summary>
        LocalizedHeaderAttribute LocalizedHeader { get; }

        /// <summary>
        /// Gets the Converter.
        /// </summary>
        ConverterAttribute Converter { get; }

        #endregion
    }
}
