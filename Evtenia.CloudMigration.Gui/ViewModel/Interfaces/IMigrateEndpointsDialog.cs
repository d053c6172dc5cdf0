namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Defines the <see cref="IMigrateEndpointsDialog" />.
    /// </summary>
    public interface IMigrateEndpointsDialog
    {
        #region Properties

        /// <summary>
        /// Gets the ConfirmMigrateEndpointsCommand.
        /// </summary>
        ICommand ConfirmMigrateEndpointsCommand { get; }

        /// <summary>
        /// Gets the CancelMigrateEndpointsCommand.
        /// </summary>
        ICommand CancelMigrateEndpointsCommand { get; }

        /// <summary>
        /// Gets the RepairPackagesCommand.
        /// </summary>
        ICommand RepairPackagesCommand { get; }

        /// <summary>
        /// Gets the EndpointsThatWillMigrateText.
        /// </summary>
        string EndpointsThatWillMigrateText { get; }

        /// <summary>
        /// Gets the MigrationPatchMigratingText.
        /// </summary>
        string MigrationPatchMigratingText { get; }

        /// <summary>
        /// Gets the MigrationFirewallMigratingText.
        /// </summary>
        string MigrationFirewallMigratingText { get; }

        /// <summary>
        /// Gets the MigrationFirewallAndPatchMigratingText.
        /// </summary>
        string MigrationFirewallAndPatchMigratingText { get; }

        /// <summary>
        /// Gets the visibility of the Patch Migration label.
        /// </summary>
        Visibility MigrationPatchVisibility { get; }

        /// <summary>
        /// Gets the visibility of the Firewall Migration Label.
        /// </summary>
        Visibility MigrationFirewallVisibility { get; }

        /// <summary>
        /// Gets the visibility of the Patch and Firewall Migration Label.
        /// </summary>
        Visibility MigrationFirewallAndPatchVisibility { get; }

        #endregion
    }
    }
