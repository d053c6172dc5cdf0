namespace Evtenia.CloudMigration.Gui.CustomAttributes
{
    using System;
    using Evtenia.CloudMigration.Gui.Properties;

    /// <summary>
    /// Defines the <see cref="LocalizedHeaderAttribute" />.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedHeaderAttribute : AttributeBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizedHeaderAttribute"/> class.
        /// </summary>
        /// <param name="resourceName">The name of the resource set by a .resx resource file.</param>
        public LocalizedHeaderAttribute(string resourceName)
        {
            // ResourceName keeps the key as given, even when no resource is found for it.
            this.Initializing = true;
            this.ResourceName = resourceName;
            var resource = Resources.ResourceManager.GetString(resourceName);
            // When the lookup gives null or an empty string, the key itself becomes the header
            // text, so a missing translation still shows a readable header.
            this.ResourceValue = string.IsNullOrEmpty(resource) ? resourceName : resource;
            this.Initialized = true;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="LocalizedHeaderAttribute"/> class from being created.
        /// </summary>
        /// <exception cref="InvalidOperationException">Will only be returned when this class is not initialized.</exception>
        internal LocalizedHeaderAttribute()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the resource name.
        /// </summary>
        public string ResourceName { get; private set; }

        /// <summary>
        /// Gets the resource value.
        /// </summary>
        public virtual string ResourceValue { get; private set; }

        #endregion
    }
}
