namespace Evtenia.CloudMigration.InstallBootstrapper
{
    /// <summary>
    /// Enum used to describe the the 8 use cases that require our attention
    /// </summary>    
    internal enum InstallScenario
    {
        /// <summary>The user wants to clean install the product. No existing Evtenia Central Migration installation detected.</summary>
        CleanInstall,

        /// <summary>The user wants to clean install the product, but we have detected an old SFC console installation.</summary>
        UnsupportedPreviousVersionInstalled,

        /// <summary>The user wants to minor upgrade the product. An existing Evtenia Central Migration installation detected.</summary>
        MinorUpgrade,

        /// <summary>The user wants to major upgrade the product.</summary>
        MajorUpgrade,

        /// <summary>The user wants to repair the product. An existing Evtenia Central Migration installation detected.</summary>
        Repair,

        /// <summary>The user wants to downgrade the product.</summary>
        NewerVersionInstalled,

        /// <summary>The user wants to uninstall the product.</summary>
        Uninstall,

        /// <summary>The user wants to change something about the product. An existing Evtenia Central Migration installation detected.</summary>
        Change
    }
}
