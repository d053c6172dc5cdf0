/*
 * Maps a deployment status enum value to a WPF image for data binding. Bitmaps are loaded from
 * resources once per type and turned into GDI icons in static fields. Each Convert call picks an
 * icon through GetIconInstanceFromEnum and builds a fresh BitmapSource from its handle.
 * GetIconInstanceFromEnum is internal and static, so code outside a binding can get the same
 * shared Icon objects.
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
    /// Converts <see cref="PackageDeploymentStatus" /> to <see cref="Icon" />.
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    internal class DeploymentStatusConverter : IValueConverter
    {
        /// <summary>
        /// Static initializers run once per type and in textual order, so these bitmaps exist
        /// before the icon fields below read them; every converter instance shares them.
        /// </summary>
        static private readonly Bitmap BitmapSuccess = new Bitmap(Resources.ico_20_ready_migrate);
        static private readonly Bitmap BitmapNotRunning = new Bitmap(Resources.ico_20_remeadiation);
        static private readonly Bitmap BitmapError = new Bitmap(Resources.ico_20_bootstrp_error_reattempt);
        static private readonly Bitmap BitmapPending = new Bitmap(Resources.ico_20_initiated);

        /// <summary>
        /// Each icon wraps the handle that GetHicon returns for the bitmap of the same name, so the
        /// two groups of fields must stay paired one to one.
        /// </summary>
        static private readonly Icon IconSuccess = Icon.FromHandle(BitmapSuccess.GetHicon());
        static private readonly Icon IconNotRunning = Icon.FromHandle(BitmapNotRunning.GetHicon());
        static private readonly Icon IconError = Icon.FromHandle(BitmapError.GetHicon());
        static private readonly Icon IconPending = Icon.FromHandle(BitmapPending.GetHicon());

        /// <summary>
        /// Converts <code>PackageDeploymentStatus</code> to <code>Bitmap</code>.
        /// </summary>
        /// <param name="value">PackageDeploymentStatus.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast expects a boxed PackageDeploymentStatus: a null value throws
            // NullReferenceException and a value of another type throws InvalidCastException,
            // before any lookup happens.
            var icon = GetIconInstanceFromEnum((PackageDeploymentStatus) value);
            if (icon == null)
                return null;

            // Int32Rect.Empty takes the whole icon with no cropping, and a new BitmapSource is
            // built on each call from the shared handle.
            return Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way, so a value sent back from the target becomes null.
            return null;
        }

        internal static Icon GetIconInstanceFromEnum(PackageDeploymentStatus packageDeploymentStatus)
        {
            // OutOfDate shares the pending icon, and Error and UnknownError share one icon; any
            // value not listed reaches default and yields null, which Convert passes on as a null
            // image.
            switch (packageDeploymentStatus)
            {
                case PackageDeploymentStatus.NotRunning:
                    return IconNotRunning;
                case PackageDeploymentStatus.Success:
                    return IconSuccess;
                case PackageDeploymentStatus.OutOfDate:
                    return IconPending;
                case PackageDeploymentStatus.Error:
                    return IconError;
                case PackageDeploymentStatus.UnknownError:
                    return IconError;
                default:
                    return null;
            }
        }
    }
}
