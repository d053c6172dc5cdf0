namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    using System;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Input;
    using Evtenia.CloudMigration.Coordinator;

    /// <summary>
    /// Defines the <see cref="IMainWindow" />.
    /// </summary>
    internal interface IMainWindow
    {
        #region Properties

        /// <summary>
        /// Gets or sets the SelectedEndpointDetails.
        /// </summary>
        FlowDocument SelectedEndpointDetails { get; set; }

        /// <summary>
        /// Gets the RefreshCommand.
        /// </summary>
        ICommand RefreshCommand { get; }

        /// <summary>
        /// Gets the AgentDialogExitCommand.
        /// </summary>
        ICommand AgentDialogExitCommand { get; }

        /// <summary>
        /// Gets the ExportCommand.
        /// </summary>
        ICommand ExportCommand { get; }

        /// <summary>
        /// Gets the ExcludeEndpointsCommand.
        /// </summary>
        ICommand ExcludeEndpointsCommand { get; }

        /// <summary>
        /// Gets the UserMigrateEndpointsCommand.
        /// </summary>
        ICommand UserMigrateEndpointsCommand { get; }

        /// <summary>
        /// Gets the LaunchRebootDialogCommand.
        /// </summary>
        ICommand LaunchRebootDialogCommand { get; }

        /// <summary>
        /// Gets the SelectExcludeEndpointsCommand.
        /// </summary>
        ICommand SelectExcludeEndpointsCommand { get; }

        /// <summary>
        /// Gets the SelectReincludeEndpointsCommand.
        /// </summary>
        ICommand SelectReincludeEndpointsCommand { get; }

        /// <summary>
        /// Gets the LaunchSubEstatesDialogCommand.
        /// </summary>
        ICommand LaunchSubEstatesDialogCommand { get; }

        /// <summary>
        /// Gets the OnExitCommand.
        /// </summary>
        ICommand OnExitCommand { get; }

        /// <summary>
        /// Gets the DisplayHelpCommand.
        /// </summary>
        ICommand DisplayHelpCommand { get; }

        /// <summary>
        /// Gets the CreateCloudAccountCommand.
        /// </summary>
        ICommand CreateCloudAccountCommand { get; }

        /// <summary>
        /// Gets the GoToCentralCommand.
        /// </summary>
        ICommand GoToCentralCommand { get; }

        /// <summary>
        /// Gets the DisplayAboutDialogCommand.
        /// </summary>
        ICommand DisplayAboutDialogCommand { get; }

        /// <summary>
        /// Gets the visibility of elements to be hidden when the app is in basic mode.
        /// </summary>
        Visibility HideInBasicMode { get; }

        /// <summary>
        /// Gets the visibility of elements to be collapsed when the app is in basic mode.
        /// </summary>
        Visibility CollapseInBasicMode { get; }

        /// <summary>
        /// Gets the visibility of elements to be hidden when the app is in authenticated mode.
        /// </summary>
        Visibility HideInAuthenticatedMode { get; }

        /// <summary>
        /// Gets the visibility of elements to be collapsed when the app is in authenticated mode.
        /// </summary>
        Visibility CollapseInAuthenticatedMode { get; }

        /// <summary>
        /// Gets the visibility of AgentMigrationNotCommunicatingSummary.
        /// </summary>
        Visibility AgentSummaryVisibility { get; }

        /// <summary>
        /// Gets the AuthenticationDialogSwitchModeCommand.
        /// </summary>
        ICommand AuthenticationDialogSwitchModeCommand { get; }

        /// <summary>
        /// Gets the LaunchAuthenticationDialogCommand.
        /// </summary>
        ICommand LaunchAuthenticationDialogCommand { get; }

        /// <summary>
        /// Gets a value indicating whether the SelectButtonEnabled state.
        /// </summary>
        bool SelectButtonEnabled { get; }

        /// <summary>
        /// Gets or sets the Title.
        /// </summary>
        string ResourcesTitle { get; set; }

        /// <summary>
        /// Gets the localized button NO text.
        /// </summary>
        string ResourcesButtonNo { get; }

        /// <summary>
        /// Gets the localized button YES text.
        /// </summary>
        string ResourcesButtonYes { get; }

        /// <summary>
        /// Gets the localized button agent status text.
        /// </summary>
        string ResourcesButtonAgentStatus { get; }

        /// <summary>
        /// Gets the localized button toggle select text.
        /// </summary>
        string ResourcesButtonToggleSelect { get; }

        /// <summary>
        /// Gets the localized Login text.
        /// </summary>
        string ResourcesButtonLogin { get; }

        /// <summary>
        /// Gets the localized Refresh link button text.
        /// </summary>
        string RefreshText { get; }

        /// <summary>
        /// Gets the localized Export link button text.
        /// </summary>
        string ExportText { get; }

        /// <summary>
        /// Gets the localized Session hyperlink Text
        /// if the user has not logged in this will be the center link.
        /// </summary>
        string SessionText { get; }

        /// <summary>
        /// Gets the localized Warning text.
        /// </summary>
        string WarningText { get; }

        /// <summary>
        /// Gets the code for launching WarningWindow dialog.
        /// </summary>
        int WarningCode { get; }

        /// <summary>
        /// Gets the localized Selection hyperlink text.
        /// </summary>
        string SelectionText { get; }

        /// <summary>
        /// Gets the localized hyperlink text formatted with the new migration app link.
        /// </summary>
        string NewVersionAvailableLink { get; }

        /// <summary>
        /// Gets the localized New Version Available Hyperlink Text.
        /// </summary>
        string NewVersionAvailableText { get; }

        /// <summary>
        /// Gets the localized "Agents Not Migrating" Hyperlink Text.
        /// </summary>
        string AgentsNotMigratingComputersText { get; }

        /// <summary>
        /// Gets or sets the EnableGroupHierarchyMigration.
        /// </summary>
        Visibility EnableGroupHierarchyMigration { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// The event handler that occurs when the version status of the app is determined.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="eventArgs">The <see cref="VersionEventArgs"/> that contains the Version information.</param>
        void VersionStatusEventHandler(object sender, VersionEventArgs eventArgs);

        #endregion
    }
}
