namespace Evtenia.CloudMigration.Gui.CustomAttributes
{
    using System;
    using Evtenia.CloudMigration.Gui.Properties;
    using Evtenia.CloudMigration.Gui.ViewModel;

    /// <summary>
    /// Defines the <see cref="DetailedViewAttribute" />.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DetailedViewAttribute : AttributeBase
    {
        #region Fields

        /// <summary>
        /// Group and Position place the text on the detail pane. Their values are stored as given,
        /// with no range check.
        /// </summary>
        private int group;
        private int position;
        private bool convertMarkup;
        private string alternativeText;
        private EndpointStateFilter hideInFilter;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DetailedViewAttribute"/> class.
        /// </summary>
        /// <param name="group">The group the text is situated in.</param>
        /// <param name="position">The position on pane of the group.</param>
        /// <param name="convertMarkup">Specify if the markup is to be converted into flowdocument based markup.</param>
        /// <param name="resourceTextNameForEmptyContent">The alternative ResX name in case the content is empty.</param>
        /// <param name="hideInFilter">Specify in which filter it shall be hidden.</param>
        public DetailedViewAttribute(int group, int position, bool convertMarkup, string resourceTextNameForEmptyContent = "", EndpointStateFilter hideInFilter = EndpointStateFilter.Null)
        {
            // The order matters here: Initializing must be set before the private setters run, and
            // Initialized must be set after them.
            this.Initializing = true;
            this.Group = group;
            this.Position = position;
            this.ConvertMarkup = convertMarkup;
            // A key with no resource entry gives an empty string rather than null, so readers of
            // AlternativeText do not need a null check.
            this.AlternativeText = Resources.ResourceManager.GetString(resourceTextNameForEmptyContent) ?? string.Empty;
            // The default EndpointStateFilter.Null is a member of the enum like any other. No
            // special case is made for it here.
            this.HideInFilter = hideInFilter;
            this.Initialized = true;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="DetailedViewAttribute"/> class from being created.
        /// </summary>
        /// <exception cref="InvalidOperationException">Will only be returned when this class is not initialized.</exception>
        internal DetailedViewAttribute()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the group the text is situated in.
        /// </summary>
        public int Group
        {
            get
            {
                // Throws for an instance made by the internal parameterless constructor.
                this.CheckForInitialization();
                return this.group;
            }

            private set => this.group = value;
        }

        /// <summary>
        /// Gets The position on pane of the group.
        /// </summary>
        public int Position
        {
            get
            {
                this.CheckForInitialization();
                return this.position;
            }

            private set => this.position = value;
        }

        /// <summary>
        /// Gets a value indicating whether simple markup is to be converted.
        /// </summary>
        public bool ConvertMarkup
        {
            get
            {
                this.CheckForInitialization();
                return this.convertMarkup;
            }

            private set => this.convertMarkup = value;
        }

        /// <summary>
        /// Gets the ResX name of alternative text to be displayed when no text was found.
        /// </summary>
        public string AlternativeText
        {
            get
            {
                this.CheckForInitialization();
                return this.alternativeText;
            }

            private set => this.alternativeText = value;
        }

        /// <summary>
        /// Gets a value from the <see cref="EndpointStateFilter"/>.
        /// </summary>
        public EndpointStateFilter HideInFilter
        {
            get
            {
                this.CheckForInitialization();
                return this.hideInFilter;
            }

            private set => this.hideInFilter = value;
        }

        #endregion
    }
}
