namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Defines the <see cref="IAgentStatusWindow" />.
    /// </summary>
    public interface IAgentStatusWindow
    {
        #region Properties

        /// <summary>
        /// Gets the AgentStatusDataGridItemSource.
        /// </summary>
        ObservableCollection<PackageDeploymentStatusRecord> AgentStatusDataGridItemSource { get; }

        /// <summary>
        /// Gets the LaunchAgentStatusWindowCommandAlwaysEnabled.
        /// </summary>
        ICommand LaunchAgentStatusWindowCommandAlwaysEnabled { get; }

        /// <summary>
        /// Gets the LaunchAgentStatusWindowCommand.
        /// </summary>
        ICommand LaunchAgentStatusWindowCommand { get; }

        /// <summary>
        /// Gets the menu item name for agentstatus.
        /// </summary>
        string MenuItemAgentDeploymentStatus { get; }

        /// <summary>
        /// Gets the localized button close text.
        /// </summary>
        string ResourcesCloseButtonText { get; }

        /// <summary>
        /// Gets the localized AgentStatusWindow title.
        /// </summary>
        string AgentStatusWindowTitle { get; }

        /// <summary>
        /// Gets the list of agents and their ip addresses that are not communicating.
        /// </summary>
        string MessageAgentStatus { get; }

        /// <summary>
        /// Gets the SeverestPackageDeploymentStatus.
        /// </summary>
        PackageDeploymentStatus SeverestPackageDeploymentStatus { get; }

        /// <summary>
        /// Gets the Visibility of an icon in the title bar to indicate PackageDeploymentStatus.
        /// </summary>
        Visibility DeploymentStatusIconVisibility { get; }

        /// <summary>
        /// Gets the cursor based on the package deployment status.
        /// </summary>
        Cursor DeploymentStatusCursor { get; }

        /// <summary>
        /// Gets the NameHeader.
        /// </summary>
        string NameHeader { get; }

        /// <summary>
        /// Gets the DomainHeader.
        /// </summary>
        string DomainHeader { get; }

        /// <summary>
        /// Gets the StatusHeader.
        /// </summary>
        string StatusHeader { get; }

        /// <summary>
        /// Gets the DetailsHeader.
        /// </summary>
        string DetailsHeader { get; }

        #endregion
    }
}
