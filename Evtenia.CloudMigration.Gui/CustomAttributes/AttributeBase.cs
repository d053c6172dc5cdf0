namespace Evtenia.CloudMigration.Gui.CustomAttributes
{
    using System;

    /// <summary>
    /// Defines the AttributeBase.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AttributeBase : Attribute
    {
        #region Fields

        /// <summary>
        /// The two flags are kept mutually exclusive by the setters below, so an instance is in one
        /// of three states: untouched, initializing or initialized.
        /// </summary>
        private bool initialized;
        private bool initializing;

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether initialized.
        /// </summary>
        public bool Initialized
        {
            get => this.initialized;

            // Marking the instance initialized also ends the initializing phase.
            protected set
            {
                this.initialized = value;
                this.initializing = false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether initializing.
        /// </summary>
        protected bool Initializing
        {
            get => this.initializing;

            // Entering the initializing phase clears any earlier initialized state.
            set
            {
                this.initializing = value;
                this.initialized = false;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Checks for consistency on looking for initialization.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the object is not initializing and not initialized.</exception>
        protected void CheckForInitialization()
        {
            // Passes while a constructor is still assigning values, so getters may be read during
            // initialization. It throws only for an instance that never entered either state, such
            // as one made by an internal parameterless constructor.
            if (!this.Initializing && !this.Initialized)
            {
                throw new InvalidOperationException("object was instantiated with default constructor or encountered an error and has not been initialized");
            }
        }

        #endregion
    }
}
