namespace Evtenia.CloudMigration.Gui.CustomAttributes
{
    using System;
    using System.Windows;
    using Evtenia.CloudMigration.Gui.CustomAttributes.Interfaces;

    /// <summary>
    /// Provides an attribute that defines how a column shall be styled.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class StyleAttribute : AttributeBase, IStyleAttribute
    {
        #region Fields

        /// <summary>
        /// A null defaultWidth means no explicit width was given, which happens when the
        /// constructor receives 999 or more.
        /// </summary>
        private bool overrideWidthWithStringLength;
        private double? defaultWidth;
        private bool fixedWidth;
        private Visibility visibility;
        private bool isAdditionalColumn;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StyleAttribute"/> class.
        /// </summary>
        /// <param name="visibility"> Defines if the column should be displayed or collapsed in the data grid by default.</param>
        /// <param name="fixedWidth">Defines if the column width may be changed by the user.</param>
        /// <param name="overrideWidthWithStringLength">Defines whether to determine the width for a column by measuring actual string length, or default width (*).</param>
        /// <param name="isAdditionalColumn">Defines if the column is an additional one compared to the older versions of the GUI.</param>
        public StyleAttribute(Visibility visibility, bool fixedWidth = false, bool overrideWidthWithStringLength = false, bool isAdditionalColumn = false)
            : this(999d, fixedWidth, overrideWidthWithStringLength, visibility, isAdditionalColumn)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StyleAttribute"/> class.
        /// </summary>
        /// <param name="defaultWidth">Defines the default width for the column.</param>
        /// <param name="fixedWidth">Defines if the column width may be changed by the user.</param>
        /// <param name="overrideWidthWithStringLength">Defines whether to determine the width for a column by measuring actual string length, or default width (*).</param>
        /// <param name="visibility">Defines if the column should be displayed or collapsed in the data grid by default.</param>
        /// <param name="isAdditionalColumn">Defines if the column is an additional one compared to the older versions of the GUI.</param>
        public StyleAttribute(double defaultWidth, bool fixedWidth = false, bool overrideWidthWithStringLength = false, Visibility visibility = Visibility.Visible, bool isAdditionalColumn = false)
        {
            this.Initializing = true;
            this.overrideWidthWithStringLength = overrideWidthWithStringLength;
            // Only widths below 999 are stored. For example, 120 is kept, while 999 or 1500 leave
            // DefaultWidth null.
            if (defaultWidth < 999)
            {
                this.DefaultWidth = defaultWidth;
            }

            this.IsFixedWidth = fixedWidth;
            this.Visibility = this.defaultWidth <= 0 ? Visibility.Hidden : Visibility.Visible;
            // The visibility passed in by the caller is the value that remains after construction.
            this.Visibility = visibility;
            this.IsAdditionalColumn = isAdditionalColumn;
            this.Initialized = true;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="StyleAttribute"/> class from being created.
        /// </summary>
        /// <exception cref="InvalidOperationException">Will only be returned when this class is not initialized.</exception>
        internal StyleAttribute()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether column has width set by actual length.
        /// </summary>
        public bool OverrideWidthWithStringLength
        {
            get
            {
                this.CheckForInitialization();
                return this.overrideWidthWithStringLength;
            }

            // This setter is public and has no initialization check, so the value can change after
            // construction, for example through IStyleAttribute.
            set => this.overrideWidthWithStringLength = value;
        }

        /// <summary>
        /// Gets or sets the default width for the column.
        /// </summary>
        public double? DefaultWidth
        {
            get
            {
                this.CheckForInitialization();
                return this.defaultWidth;
            }

            // Accepts any value, including null or a value of 999 or more. The constructor's 999
            // filter does not apply here.
            set => this.defaultWidth = value;
        }

        /// <summary>
        /// Gets a value indicating whether the column width may be changed by the user or not.
        /// </summary>
        public bool IsFixedWidth
        {
            get
            {
                this.CheckForInitialization();
                return this.fixedWidth;
            }

            private set => this.fixedWidth = value;
        }

        /// <summary>
        /// Gets or sets the default visibility for the column. Defines if the column should be displayed or collapsed in the data grid.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                this.CheckForInitialization();
                return this.visibility;
            }

            set => this.visibility = value;
        }

        /// <summary>
        /// Gets a value indicating whether the column is an add-on column compared to the older GUIs.
        /// </summary>
        public bool IsAdditionalColumn
        {
            get
            {
                this.CheckForInitialization();
                return this.isAdditionalColumn;
            }

            private set => this.isAdditionalColumn = value;
        }

        #endregion
    }
}
