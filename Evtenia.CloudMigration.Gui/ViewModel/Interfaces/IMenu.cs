namespace Evtenia.CloudMigration.Gui.ViewModel.Interfaces
{
    /// <summary>
    /// Defines the <see cref="IMenu" />.
    /// </summary>
    public interface IMenu
    {
        #region Properties

        /// <summary>
        /// Gets the localized text for the File menu.
        /// </summary>
        string MenuFile { get; }

        /// <summary>
        /// Gets the ResX string for launching the sub estates view.
        /// </summary>
        string MenuViewSubEstatesLaunch { get; }

        /// <summary>
        /// Gets the MenuCloudCreateCloudAccountText.
        /// </summary>
        string MenuCloudCreateCloudAccountText { get; }

        /// <summary>
        /// Gets the MenuCloudGoToCentralText.
        /// </summary>
        string MenuCloudGoToCentralText { get; }

        /// <summary>
        /// Gets the MenuCloudLoginText.
        /// </summary>
        string MenuCloudLoginText { get; }

        /// <summary>
        /// Gets the MenuCloud.
        /// </summary>
        string MenuCloud { get; }

        /// <summary>
        /// Gets the MenuFileExitText.
        /// </summary>
        string MenuFileExitText { get; }

        /// <summary>
        /// Gets the localized text for the Action menu.
        /// </summary>
        string MenuAction { get; }

        /// <summary>
        /// Gets the MenuActionMigrateText.
        /// </summary>
        string MenuActionMigrateText { get; }

        /// <summary>
        /// Gets the ResX string for "Export...".
        /// </summary>
        string MenuActionReportText { get; }

        /// <summary>
        /// Gets the ResX string for "Exclude Endpoints...".
        /// </summary>
        string MenuActionAddToExclusionText { get; }

        /// <summary>
        /// Gets the ResX string for "Reinclude Endpoints...".
        /// </summary>
        string MenuActionRemoveFromExclusionText { get; }

        /// <summary>
        /// Gets the localized text for the "Refresh" menu item.
        /// </summary>
        string MenuActionRefreshText { get; }

        /// <summary>
        /// Gets the localized text for the View menu.
        /// </summary>
        string MenuView { get; }

        /// <summary>
        /// Gets the localized text for the Filters menu.
        /// </summary>
        string MenuViewFilters { get; }

        /// <summary>
        /// Gets the MenuViewFiltersMigratingText.
        /// </summary>
        string MenuViewFiltersMigratingText { get; }

        /// <summary>
        /// Gets the MenuViewFiltersClearAll.
        /// </summary>
        string MenuViewFiltersClearAll { get; }

        /// <summary>
        /// Gets the ResX name for the localized text for the Status menu.
        /// </summary>
        string MenuViewStatus { get; }

        /// <summary>
        /// Gets the ResX name for the localized text for the Filters by "All" menu item.
        /// </summary>
        string MenuViewFiltersAllText { get; }

        /// <summary>
        /// Gets the MenuViewFiltersNotReadyText.
        /// </summary>
        string MenuViewFiltersNotReadyText { get; }

        /// <summary>
        /// Gets the MenuViewFiltersReadyText.
        /// </summary>
        string MenuViewFiltersReadyText { get; }

        /// <summary>
        /// Gets the ResX name for the localized text for the Filters by "Selected" menu item.
        /// </summary>
        string MenuViewFiltersSelectedText { get; }

        /// <summary>
        /// Gets the MenuViewFiltersErrorText: ResX name for the localized text for the Filters by "Error" menu item.
        /// </summary>
        string MenuViewFiltersErrorText { get; }

        /// <summary>
        /// Gets the ResX name for the localized text for the Filters by "In Cloud" menu item.
        /// </summary>
        string MenuViewFiltersInCloudText { get; }

        /// <summary>
        /// Gets the ResX name for the localized text for the Columns menu.
        /// </summary>
        string MenuViewColumnsText { get; }

        /// <summary>
        /// Gets the localized text for the "Help" menu.
        /// </summary>
        string MenuHelpText { get; }

        /// <summary>
        /// Gets the localized text for the "Help" menu item.
        /// </summary>
        string MenuHelpHelpText { get; }

        /// <summary>
        /// Gets the MenuHelpCloudLicenseInfoText.
        /// </summary>
        string MenuHelpCloudLicenseInfoText { get; }

        /// <summary>
        /// Gets the localized text for the "About" menu item.
        /// </summary>
        string MenuHelpAboutText { get; }

        /// <summary>
        /// Gets the ResX string for "Select All".
        /// </summary>
        string MenuActionSelectAll { get; }

        /// <summary>
        /// Gets the ResX string for "Options".
        /// </summary>
        string MenuFileOptions { get; }

        /// <summary>
        /// Gets the ResX string for the "Options" title.
        /// </summary>
        string MenuFileOptionsTitle { get; }

        /// <summary>
        /// Gets the ResX string for "Deselect All".
        /// </summary>
        string MenuActionDeselectAll { get; }

        /// <summary>
        /// Gets the ResX string for "Mark/Unmark highlighted".
        /// </summary>
        string MenuActionToggleHighlighted { get; }

        /// <summary>
        /// Gets the ResX string for "Space".
        /// </summary>
        string MenuActionGestureTextSpace { get; }

        #endregion
    }
}
