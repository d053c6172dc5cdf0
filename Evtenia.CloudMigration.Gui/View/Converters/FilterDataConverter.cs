/*
 * Multi-value converters that turn bound filter state into values a column header can show. The
 * abstract FilterDataConverter takes two inputs, a FilterDataCollection and a property name, reads
 * that property by reflection and returns the ObservableFilterData it holds, or Binding.DoNothing.
 * Each subclass calls base.Convert and keeps one piece of that result: prompt text, exact-match
 * flag, filter value, display name, or one of two filter icons. FilterModeConverter and
 * FilterValueConverter stand apart and pack their two inputs into a tuple. Every ConvertBack here
 * throws NotImplementedException, so these bindings work in one direction only.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Evtenia.CloudMigration.Gui.ViewModel;

namespace Evtenia.CloudMigration.Gui.View.Converters
{
    public class FilterDataUserPromptConverter : FilterDataConverter, IMultiValueConverter
    {
        /// <inheritdoc cref="IMultiValueConverter.Convert(object[],Type,object,CultureInfo)" />
        public override object Convert(
            object[] values,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // When the base returns Binding.DoNothing, the as cast gives null and the ?. operator
            // yields null, so a failed lookup clears the target instead of leaving its value
            // unchanged.
            return (base.Convert(values, targetType, parameter, culture) as ObservableFilterData)?.UserPromptText;
        }

        /// <inheritdoc cref="IMultiValueConverter.ConvertBack(object,Type[],object,CultureInfo)" />
        public override object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException(string.Format("{0} dows not support TwoWay bindings.", typeof(FilterDataUserPromptConverter)));
        }
    }

    public class FilterDataExactMatchConverter : FilterDataConverter, IMultiValueConverter
    {
        /// <inheritdoc cref="IMultiValueConverter.Convert(object[],Type,object,CultureInfo)" />
        public override object Convert(
            object[] values,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // ExactMatch is read the same way; with no filter data found, the result is null
            // rather than Binding.DoNothing.
            return (base.Convert(values, targetType, parameter, culture) as ObservableFilterData)?.ExactMatch;
        }

        /// <inheritdoc cref="IMultiValueConverter.ConvertBack(object,Type[],object,CultureInfo)" />
        public override object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException(string.Format("{0} dows not support TwoWay bindings.", typeof(FilterDataTextBoxConverter)));
        }
    }

    public class FilterDataTextBoxConverter : FilterDataConverter, IMultiValueConverter
    {
        /// <inheritdoc cref="IMultiValueConverter.Convert(object[],Type,object,CultureInfo)" />
        public override object Convert(
            object[] values,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // FilterValue is the value to show in the filter's text box; a failed lookup yields
            // null.
            return (base.Convert(values, targetType, parameter, culture) as ObservableFilterData)?.FilterValue;
        }

        /// <inheritdoc cref="IMultiValueConverter.ConvertBack(object,Type[],object,CultureInfo)" />
        public override object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException(string.Format("{0} dows not support TwoWay bindings.", typeof(FilterDataTextBoxConverter)));
        }
    }

    public class FilterDataHeaderConverter : FilterDataConverter, IMultiValueConverter
    {
        /// <inheritdoc cref="IMultiValueConverter.Convert(object[],Type,object,CultureInfo)" />
        public override object Convert(
            object[] values,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // FilterDisplayName is the text for the header; a failed lookup yields null.
            return (base.Convert(values, targetType, parameter, culture) as ObservableFilterData)?.FilterDisplayName;
        }

        /// <inheritdoc cref="IMultiValueConverter.ConvertBack(object,Type[],object,CultureInfo)" />
        public override object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException(string.Format("{0} dows not support TwoWay bindings.", typeof(FilterDataHeaderConverter)));
        }
    }

    public class FilterDataIconConverter : FilterDataConverter, IMultiValueConverter
    {
        /// <inheritdoc cref="IMultiValueConverter.Convert(object[],Type,object,CultureInfo)" />
        public override object Convert(
            object[] values,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Comparing with true treats a missing lookup as not applied. Applied data returns the
            // on image, while unapplied data, or Binding.DoNothing from the base, returns the add
            // image.
            return ((base.Convert(values, targetType, parameter, culture) as ObservableFilterData)?.IsApplied == true)
                ? imageSourceFilterOn
                : imageSourceFilterAdd;
        }

        /// <inheritdoc cref="IMultiValueConverter.ConvertBack(object,Type[],object,CultureInfo)" />
        public override object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException(string.Format("{0} dows not support TwoWay bindings.", typeof(FilterDataIconConverter)));
        }

        /// <summary>
        /// Bitmaps and icons are static and built once per type, and the icon fields come after the
        /// bitmaps so the handles exist when they are read.
        /// </summary>
        static private readonly Bitmap BitmapFilterOn = new Bitmap(Properties.Resources.ico_filter_black_16);
        static private readonly Bitmap BitmapFilterAdd = new Bitmap(Properties.Resources.ico_filter_grey_plus_16);
        static private readonly Icon IconFilterOn = Icon.FromHandle(BitmapFilterOn.GetHicon());
        static private readonly Icon IconFilterAdd = Icon.FromHandle(BitmapFilterAdd.GetHicon());

        /// <summary>
        /// Per-instance images are built once in the constructor, and every Convert call on this
        /// instance returns one of these same two objects.
        /// </summary>
        private readonly BitmapSource imageSourceFilterOn;
        private readonly BitmapSource imageSourceFilterAdd;

        public FilterDataIconConverter()
        {
            imageSourceFilterOn = Imaging.CreateBitmapSourceFromHIcon(IconFilterOn.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            imageSourceFilterAdd = Imaging.CreateBitmapSourceFromHIcon(IconFilterAdd.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }

    /// <summary>
    /// Base for the single-field converters above. Subclasses override Convert, call this
    /// implementation first, and then pick one member of the ObservableFilterData it returns.
    /// </summary>
    public abstract class FilterDataConverter : IMultiValueConverter
    {
        /// <summary>
        /// values[0] must be the FilterDataCollection and values[1] the name of one of its
        /// properties.
        /// </summary>
        protected const int ValuesCount = 2;

        /// <inheritdoc cref="IMultiValueConverter.Convert(object[],Type,object,CultureInfo)" />
        public virtual object Convert(
            object[] values,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // A null array or a wrong count throws ArgumentException. A binding with the wrong
            // number of inputs fails at once rather than quietly showing nothing.
            if ((values == null) || (values.Length != ValuesCount))
                throw new ArgumentException(string.Format("{0} requires {1} values to convert.", nameof(FilterDataConverter), ValuesCount));

            // Any first input that is not a FilterDataCollection, null included, gives
            // Binding.DoNothing, which leaves the target's current value in place.
            FilterDataCollection observableFilterCollection = values[0] as FilterDataCollection;
            if (observableFilterCollection == null)
                return Binding.DoNothing;

            string filterDataName = values[1] as string;
            if (string.IsNullOrEmpty(filterDataName))
                return Binding.DoNothing;

            // Type.GetProperty matches a public property name with case sensitivity. If values[1]
            // names no such property on FilterDataCollection, propInfo is null.
            PropertyInfo propInfo = typeof(FilterDataCollection).GetProperty(filterDataName);
            // Each failure path leads to Binding.DoNothing: a missing property, a property holding
            // null, or a property holding something other than ObservableFilterData. On success
            // the result is always an ObservableFilterData.
            return (propInfo?.GetValue(observableFilterCollection, null) ?? Binding.DoNothing) as ObservableFilterData ?? Binding.DoNothing;
        }

        /// <inheritdoc cref="IMultiValueConverter.ConvertBack(object,Type[],object,CultureInfo)" />
        public virtual object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException(string.Format("{0} dows not support TwoWay bindings.", typeof(FilterDataConverter)));
        }
    }

    public class FilterModeConverter : IMultiValueConverter
    {
        /// <summary>
        /// values[0] is the current filter name and values[1] is a flag that says whether it is
        /// applied.
        /// </summary>
        protected const int ValuesCount = 2;

        /// <inheritdoc cref="IMultiValueConverter.Convert(object[],Type,object,CultureInfo)" />
        public object Convert(
            object[] values,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            if ((values == null) || (values.Length != ValuesCount))
                throw new ArgumentException(string.Format("{0} expects {1} values to convert.", nameof(FilterModeConverter), ValuesCount));

            string currentFilter = values[0] as string;
            // A null, empty or non-string filter name gives Binding.DoNothing, so no tuple is
            // produced.
            if (string.IsNullOrEmpty(currentFilter))
                return Binding.DoNothing;

            // Null counts as false, and a non-null value that is not a bool throws
            // InvalidCastException. For example, inputs ("Status", true) give Tuple("Status",
            // true), and ("Status", null) give Tuple("Status", false).
            bool isFilterApplied = values[1] != null && (bool)values[1];
            return new Tuple<string, bool>(currentFilter, isFilterApplied);
        }

        /// <inheritdoc cref="IMultiValueConverter.ConvertBack(object,Type[],object,CultureInfo)" />
        public object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException(string.Format("{0} only supports Default bindings.", typeof(FilterModeConverter)));
        }
    }

    public class FilterValueConverter : IMultiValueConverter
    {
        /// <summary>
        /// values[0] is the column name and values[1] is the filter text.
        /// </summary>
        protected const int ValuesCount = 2;
        /// <inheritdoc cref="IMultiValueConverter.Convert" />
        public virtual object Convert(
            object[] values,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            if ((values == null) || (values.Length != ValuesCount))
                throw new ArgumentException(string.Format("{0} expects {1} values to convert.", nameof(FilterValueConverter), ValuesCount));

            string currentColumnName = values[0] as string;
            // Unlike FilterModeConverter, a missing column name returns null rather than
            // Binding.DoNothing, so the target receives null.
            if (string.IsNullOrEmpty(currentColumnName))
                return null;

            // A second input that is not a string becomes null inside the tuple. For example,
            // ("Name", 5) gives Tuple("Name", null).
            string filterString = values[1] as string;
            return new Tuple<string, string>(currentColumnName, filterString);
        }

        /// <inheritdoc cref="IMultiValueConverter.ConvertBack" />
        public object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException(string.Format("{0} only supports Default bindings.", typeof(FilterValueConverter)));
        }
    }
}
