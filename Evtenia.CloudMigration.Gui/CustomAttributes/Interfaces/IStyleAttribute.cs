namespace Evtenia.CloudMigration.Gui.CustomAttributes.Interfaces
{
    using System.Windows;

    /// <summary>
    /// An interface that allows implementing classes to customize styles in the <see cref="ViewModel.EndpointsDataGridViewModel"/> data grid.
    /// </summary>
    public interface IStyleAttribute
    {
        /// <summary>
        /// Gets a value indicating whether initialized.
        /// </summary>
        bool Initialized { get; }

        /// <summary>
        /// Gets or sets a value indicating whether column has width set by actual length.
        /// </summary>
        bool OverrideWidthWithStringLength { get; set; }

        /// <summary>
        /// Gets or sets the default width for the column.
        /// </summary>
        double? DefaultWidth { get; set; }

        /// <summary>
        /// Gets a value indicating whether the column width may be changed by the user or not.
        /// </summary>
        bool IsFixedWidth { get; }

        /// <summary>
        /// Gets or sets the default visibility for the column. Defines if the column should be displayed or collapsed in the data grid.
        /// </summary>
        Visibility Visibility { get; set; }

        /// <summary>
        /// Gets a value indicating whether the column is an add-on column compared to the older GUIs.
        /// </summary>
        bool IsAdditionalColumn { get; }
    }
}
