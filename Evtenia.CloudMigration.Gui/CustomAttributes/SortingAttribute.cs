namespace Evtenia.CloudMigration.Gui.CustomAttributes
{
    using System;
    using Evtenia.CloudMigration.Gui.CustomAttributes.Interfaces;

    /// <summary>
    /// Defines the <see cref="SortingAttribute" />.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class SortingAttribute : AttributeBase, ISortingAttribute
    {
        #region Fields

        private bool secondarySorting;
        private bool autoSortOnFirstInitialize;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SortingAttribute"/> class.
        /// </summary>
        /// <param name="performAutoSort">Defines if the data needs to be sorted on first initialize.</param>
        /// <param name="isSecondary">Defines if this information needs to be sorted 2nd.</param>
        public SortingAttribute(bool performAutoSort, bool isSecondary = false)
        {
            // Both flags are stored as given. Setting Initialized last marks the attribute usable
            // only after both values are assigned.
            this.Initializing = true;
            this.SecondarySorting = isSecondary;
            this.AutoSortOnFirstInitialize = performAutoSort;
            this.Initialized = true;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="SortingAttribute"/> class from being created.
        /// </summary>
        /// <exception cref="InvalidOperationException">Will only be returned when this class is not initialized.</exception>
        internal SortingAttribute()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the information may be used as secondary sorting.
        /// <para>
        /// Thus the information this is applied to must be sorted AFTER the primary sorting attribute.
        /// </para>
        /// </summary>
        public bool SecondarySorting
        {
            // Read through ISortingAttribute by the grid. Callers should check Initialized first,
            // because the getter throws on an instance that was never initialized.
            get
            {
                this.CheckForInitialization();
                return this.secondarySorting;
            }

            private set => this.secondarySorting = value;
        }

        /// <summary>
        /// Gets a value indicating whether the information may be used for sorting when the items source has been initialized
        /// for the first time.
        /// <para>Otherwise sorting will have to occur when a actual list appears using <see cref="object.Equals(object)"/>-operator.</para>
        /// </summary>
        public bool AutoSortOnFirstInitialize
        {
            // This getter throws only for an instance built with the internal parameterless
            // constructor.
            get
            {
                this.CheckForInitialization();
                return this.autoSortOnFirstInitialize;
            }

            private set => this.autoSortOnFirstInitialize = value;
        }

        #endregion
    }
}
