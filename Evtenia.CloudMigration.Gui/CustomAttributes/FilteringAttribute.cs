namespace Evtenia.CloudMigration.Gui.CustomAttributes
{
    using System;

    /// <summary>
    /// Defines the <see cref="FilteringAttribute" />.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class FilteringAttribute : AttributeBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FilteringAttribute"/> class.
        /// </summary>
        public FilteringAttribute()
        {
            // Has no values of its own. The attribute only marks a member, and the initialized
            // state keeps the base-class check from throwing for it.
            this.Initializing = true;
            this.Initialized = true;
        }

        #endregion
    }
}
