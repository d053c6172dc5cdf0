namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Defines the <see cref="IToken" />.
    /// </summary>
    public interface IToken
    {
        #region Properties

        /// <summary>
        /// Gets the MaxTokenTextLength.
        /// </summary>
        int MaxTokenTextLength { get; }

        /// <summary>
        /// Gets the localized token link text for hyperlink to create a central token.
        /// </summary>
        string CentralCreateTokenLink { get; }

        /// <summary>
        /// Gets or sets the text entered by the user in the token dialog text box.
        /// </summary>
        string UserTokenText { get; set; }

        /// <summary>
        /// Gets or sets the visibilty state of the token dialog password warning text.
        /// </summary>
        Visibility PassphraseWarningVisibility { get; set; }

        /// <summary>
        /// Gets or sets the visibilty state of the token dialog check mark beside the link to create a token.
        /// </summary>
        Visibility UserHasClickedCentralLink { get; set; }

        /// <summary>
        /// Gets or sets the visibilty state of the token dialog check mark beside the token text box.
        /// </summary>
        Visibility UserHasEnteredTokenText { get; set; }

        /// <summary>
        /// Gets command for clicking "continue" when authenticating.
        /// </summary>
        ICommand TokenDialogStepCompleteCommand { get; }

        #endregion
    }
}
