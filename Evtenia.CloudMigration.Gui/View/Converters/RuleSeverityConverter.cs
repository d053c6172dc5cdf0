/*
 * Maps a rule severity enum value to a WPF image for data binding. The same approach as the
 * deployment status converter is used. Eleven resource bitmaps load once into static fields and
 * become GDI icons. Convert looks one up through GetIconInstanceFromEnum and builds a new
 * BitmapSource from its handle. The lookup is internal and static, so other code can fetch the
 * shared Icon without a binding.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Evtenia.CloudMigration.Gui.Properties;
using Evtenia.CloudMigration.Gui.ViewModel;

namespace Evtenia.CloudMigration.Gui.View.Converters
{
    /// <summary>
    /// Converts <see cref="RuleSeverityIcon" /> to <see cref="Icon" />.
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    internal class RuleSeverityConverter : IValueConverter
    {
        /// <summary>
        /// These static bitmaps are created once per type and shared by all instances; they are
        /// declared above the icon fields because static initializers run in textual order.
        /// </summary>
        static private readonly Bitmap BitmapReadySelected = new Bitmap(Resources.ico_20_ready_selected);
        static private readonly Bitmap BitmapReady = new Bitmap(Resources.ico_20_ready_migrate);
        static private readonly Bitmap BitmapFixable = new Bitmap(Resources.ico_20_remeadiation);
        static private readonly Bitmap BitmapExcluded = new Bitmap(Resources.ico_20_user_excluded);
        static private readonly Bitmap BitmapBlocked = new Bitmap(Resources.ico_20_cannot_migrate);
        static private readonly Bitmap BitmapPending = new Bitmap(Resources.ico_20_initiated);
        static private readonly Bitmap BitmapMigrating = new Bitmap(Resources.ico_20_processing);
        static private readonly Bitmap BitmapError = new Bitmap(Resources.ico_20_bootstrp_error_reattempt);
        static private readonly Bitmap BitmapInCloud = new Bitmap(Resources.ico_20_incloud);
        static private readonly Bitmap BitmapCloudCriticalError = new Bitmap(Resources.ico_20_incloud_esclated_error);
        static private readonly Bitmap BitmapCloudError = new Bitmap(Resources.ico_20_incloud_recent_error);

        /// <summary>
        /// Each icon wraps the GetHicon handle of its matching bitmap, and adding a severity means
        /// adding both a bitmap field and an icon field.
        /// </summary>
        static private readonly Icon IconReadySelected = Icon.FromHandle(BitmapReadySelected.GetHicon());
        static private readonly Icon IconReady = Icon.FromHandle(BitmapReady.GetHicon());
        static private readonly Icon IconFixable = Icon.FromHandle(BitmapFixable.GetHicon());
        static private readonly Icon IconExcluded = Icon.FromHandle(BitmapExcluded.GetHicon());
        static private readonly Icon IconBlocked = Icon.FromHandle(BitmapBlocked.GetHicon());
        static private readonly Icon IconPending = Icon.FromHandle(BitmapPending.GetHicon());
        static private readonly Icon IconMigrating = Icon.FromHandle(BitmapMigrating.GetHicon());
        static private readonly Icon IconError = Icon.FromHandle(BitmapError.GetHicon());
        static private readonly Icon IconInCloud = Icon.FromHandle(BitmapInCloud.GetHicon());
        static private readonly Icon IconCloudError = Icon.FromHandle(BitmapCloudError.GetHicon());
        static private readonly Icon IconCloudCriticalError = Icon.FromHandle(BitmapCloudCriticalError.GetHicon());

        /// <summary>
        /// Converts <code>RuleSeverityIcon</code> to <code>Bitmap</code>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast expects a boxed RuleSeverityIcon: null throws
            // NullReferenceException and any other type throws InvalidCastException.
            var icon = GetIconInstanceFromEnum((RuleSeverityIcon) value);
            // A null icon, from Null or an unlisted value, leaves the bound image empty.
            if (icon == null)
                return null;

            // Int32Rect.Empty uses the full icon, and each call returns a new BitmapSource over
            // the shared handle.
            return Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way; any value coming back from the target becomes null.
            return null;
        }

        internal static Icon GetIconInstanceFromEnum(RuleSeverityIcon ruleSeverityIcon)
        {
            // Each listed value gets its own icon, and Migrated maps to the in-cloud icon. The
            // CloudError and CloudCriticalError values use separate icons. RuleSeverityIcon.Null
            // and any value not listed both return null.
            switch (ruleSeverityIcon)
            {
                case RuleSeverityIcon.Selected:
                    return IconReadySelected;
                case RuleSeverityIcon.Ready:
                    return IconReady;
                case RuleSeverityIcon.Fixable:
                    return IconFixable;
                case RuleSeverityIcon.Excluded:
                    return IconExcluded;
                case RuleSeverityIcon.Blocked:
                    return IconBlocked;
                case RuleSeverityIcon.Pending:
                    return IconPending;
                case RuleSeverityIcon.Migrating:
                    return IconMigrating;
                case RuleSeverityIcon.Error:
                    return IconError;
                case RuleSeverityIcon.CloudError:
                    return IconCloudError;
                case RuleSeverityIcon.Migrated:
                    return IconInCloud;
                case RuleSeverityIcon.CloudCriticalError:
                    return IconCloudCriticalError;

                // Null is matched explicitly, but it gives the same result as default.
                case RuleSeverityIcon.Null:
                    return null;
                default:
                    return null;
            }
        }
    }
}
