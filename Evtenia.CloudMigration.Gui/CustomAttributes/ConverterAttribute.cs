namespace Evtenia.CloudMigration.Gui.CustomAttributes
{
    using System;
    using System.Windows.Data;

    /// <summary>
    /// Defines the <see cref="ConverterAttribute" />.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class ConverterAttribute : AttributeBase
    {
        #region Fields

        private IValueConverter converter;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConverterAttribute"/> class.
        /// </summary>
        /// <param name="converterType">The type of value converter.</param>
        public ConverterAttribute(Type converterType)
        {
            // Activator.CreateInstance needs a public parameterless constructor on converterType
            // and throws if there is none. A null converterType also throws.
            this.Initializing = true;
            var valueConverter = Activator.CreateInstance(converterType) as IValueConverter;
            // If the created type does not implement IValueConverter, the constructor returns
            // early. The instance then stays in the initializing state: ValueConverter reads
            // return null without throwing, and Initialized remains false.
            if (valueConverter == null)
            {
                return;
            }

            this.ValueConverter = valueConverter;
            this.Initialized = true;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="ConverterAttribute"/> class from being created.
        /// </summary>
        /// <exception cref="InvalidOperationException">Will only be returned when this class is not initialized.</exception>
        internal ConverterAttribute()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the value converter.
        /// </summary>
        public IValueConverter ValueConverter
        {
            get
            {
                // Passes while the instance is still initializing, so it can return null, as
                // described in the constructor.
                this.CheckForInitialization();
                return this.converter;
            }

            private set => this.converter = value;
        }

        #endregion
    }
}
