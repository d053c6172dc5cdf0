namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    using System.Windows.Input;

    /// <summary>
    /// Defines the <see cref="IExcludeEndpointsDialog" />.
    /// </summary>
    public interface IExcludeEndpointsDialog
    {
        #region Properties

        /// <summary>
        /// Gets the ExcludeEndpointsCommand.
        /// </summary>
        ICommand ExcludeEndpointsCommand { get; }

        /// <summary>
        /// Gets the resource message from the localized resource file.
        /// </summary>
        string ResourcesMessageExcludeEndpoints { get; }

        /// <summary>
        /// Gets the resource message from the localized resource file.
        /// </summary>
        string ResourcesMessageCannotExcludeEndpoints { get; }

        /// <summary>
        /// Gets the CancelExcludeEndpointsCommand.
        /// </summary>
        ICommand CancelExcludeEndpointsCommand { get; }

        /// <summary>
        /// Sets the reason text box text.
        /// </summary>
        string ReasonTextBoxText { set; }

        /// <summary>
        /// Gets the ResourcesMessageMaxChars.
        /// </summary>
        string ResourcesMessageMaxChars { get; }

        #endregion
        }
    }
