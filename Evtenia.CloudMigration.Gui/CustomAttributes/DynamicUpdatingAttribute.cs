namespace Evtenia.CloudMigration.Gui.CustomAttributes
{
    using System;

    /// <summary>
    /// Defines the <see cref="DynamicUpdatingAttribute" />.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DynamicUpdatingAttribute : AttributeBase
    {
        #region Fields

        private bool isAllowed;
        private bool updateLast;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicUpdatingAttribute"/> class.
        /// </summary>
        /// <param name="allow">The allow<see cref="bool" />.</param>
        /// <param name="updateLast">The updateLast<see cref="bool" />.</param>
        public DynamicUpdatingAttribute(bool allow, bool updateLast = false)
        {
            // Setting Initializing first lets the private setters run without the getter check
            // throwing. Initialized is set last, so a constructor that stops early leaves the
            // instance in the initializing state.
            this.Initializing = true;
            this.IsAllowed = allow;
            this.UpdateLast = updateLast;
            this.Initialized = true;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="DynamicUpdatingAttribute"/> class from being created.
        /// </summary>
        /// <exception cref="InvalidOperationException">Will only be returned when this class is not initialized.</exception>
        internal DynamicUpdatingAttribute()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether dynamic updating is allowed.
        /// </summary>
        public bool IsAllowed
        {
            get
            {
                // Throws only when the instance was made by the internal parameterless
                // constructor.
                this.CheckForInitialization();
                return this.isAllowed;
            }

            private set => this.isAllowed = value;
        }

        /// <summary>
        /// Gets a value indicating whether to update the endpoint view list last.
        /// </summary>
        public bool UpdateLast
        {
            get
            {
                this.CheckForInitialization();
                return this.updateLast;
            }

            private set => this.updateLast = value;
        }

        #endregion
    }
}
