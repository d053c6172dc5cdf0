namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    using System.Windows;

    /// <summary>
    /// Defines the <see cref="IFirstTime" />.
    /// </summary>
    public interface IFirstTime
    {
        #region Properties

        /// <summary>
        /// Gets or sets the visibility of the text box which aks the user to enter a valid token.
        /// <para>Sets visibility of create license link via this property.</para>
        /// </summary>
        Visibility TokenPromptVisibility { get; set; }

        /// <summary>
        /// Gets localized hyperlink to create a central account dialog.
        /// </summary>
        string CreateCentralAccountLink { get; }

        #endregion
    }
}
