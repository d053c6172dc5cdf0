namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    using System.Windows.Input;

    /// <summary>
    /// Defines the <see cref="IRebootOptions" />.
    /// </summary>
    public interface IRebootOptions
    {
        #region Properties

        /// <summary>
        /// Gets the RebootOptionsOkCommand.
        /// </summary>
        ICommand RebootOptionsOkCommand { get; }

        /// <summary>
        /// Gets the OptionsCancelCommand.
        /// </summary>
        ICommand OptionsCancelCommand { get; }

        /// <summary>
        /// Gets or sets the AttemptMigrateGroups.
        /// </summary>
        bool AttemptMigrateGroups { get; set; }

        #endregion
    }
}
