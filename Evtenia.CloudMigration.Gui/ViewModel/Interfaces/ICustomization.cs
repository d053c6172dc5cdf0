namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Input;

    /// <summary>
    /// Defines the <see cref="ICustomization" />.
    /// </summary>
    public interface ICustomization
    {
        #region Properties

        /// <summary>
        /// Gets the DataGridInitializedCommand.
        /// </summary>
        ICommand DataGridInitializedCommand { get; }

        /// <summary>
        /// Gets the ColumnsMenuItemClickedCommand.
        /// </summary>
        ICommand ColumnsMenuItemClickedCommand { get; }

        /// <summary>
        /// Gets the LayoutRootUpdatedCommand.
        /// </summary>
        ICommand LayoutRootUpdatedCommand { get; }

        /// <summary>
        /// Gets the LayoutRootLoadedCommand.
        /// </summary>
        ICommand LayoutRootLoadedCommand { get; }

        /// <summary>
        /// Gets the ColumnMenuItems.
        /// </summary>
        IEnumerable ColumnMenuItems { get; }

        /// <summary>
        /// Gets or sets the collection of <see cref="IColumnMetaData"/>.
        /// </summary>
        List<IColumnMetaData> ColumnMetaData { get; set; }

        /// <summary>
        /// Gets the ColumnContextMenuItems.
        /// </summary>
        IEnumerable ColumnContextMenuItems { get; }

        #endregion
    }
}
