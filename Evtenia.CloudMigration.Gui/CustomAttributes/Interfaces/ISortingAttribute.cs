namespace Evtenia.CloudMigration.Gui.CustomAttributes.Interfaces
{
    /// <summary>
    /// Defines the custom sorting attribute.
    /// </summary>
    public interface ISortingAttribute
    {
        /// <summary>
        /// Gets a value indicating whether initialized.
        /// </summary>
        bool Initialized { get; }

        /// <summary>
        /// Gets a value indicating whether the information may be used as secondary sorting.
        /// <para>
        /// Thus the information this is applied to must be sorted AFTER the primary sorting attribute.
        /// </para>
        /// </summary>
        bool SecondarySorting { get; }

        /// <summary>
        /// Gets a value indicating whether the information may be used for sorting when the items source has been initialized
        /// for the first time.
        /// <para>Otherwise sorting will have to occur when a actual list appears using <see cref="object.Equals(object)"/>-operator.</para>
        /// </summary>
        bool AutoSortOnFirstInitialize { get; }
    }
}
