namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    using System.Collections.Generic;
    using System.Windows.Input;

    /// <summary>
    /// Defines the <see cref="ISelectSubEstateDialog" />.
    /// </summary>
    public interface ISelectSubEstateDialog
    {
        #region Properties

        /// <summary>
        /// Gets the SelectSubEstateCommand.
        /// </summary>
        ICommand SelectSubEstateCommand { get; }

        /// <summary>
        /// Gets or sets the SubEstates.
        /// </summary>
        IList<string> SubEstates { get; set; }

        /// <summary>
        /// Gets or sets the SelectedSubEstate.
        /// </summary>
        string SelectedSubEstate { get; set; }

        /// <summary>
        /// Gets or sets the UserSelectedSubEstate.
        /// </summary>
        string UserSelectedSubEstate { get; set; }

        /// <summary>
        /// Gets the CancelSubEstateSelectionCommand.
        /// </summary>
        ICommand CancelSubEstateSelectionCommand { get; }

        /// <summary>
        /// Gets the resource message from the localized resource file.
        /// </summary>
        string ResourceMessageSelectSubEstate { get; }

        /// <summary>
        /// Gets the resource message from the localized resource file.
        /// </summary>
        string ResourceTitleSelectSubEstate { get; }

        #endregion
    }
}
