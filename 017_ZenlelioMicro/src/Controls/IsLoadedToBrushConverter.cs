/*
 * Colours the tray button that matches the tray currently loaded in the scanner. The bound tray
 * number is compared with ScanManager.Instance.LoadedTray, giving dark orange on a match and gray
 * for every other tray.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.CoreControls.Converters;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// A <see cref="ForwardOnlyConverterBase"/> to convert a tray number to a brush highlighting the loaded tray.
    /// </summary>
    public sealed class IsLoadedToBrushConverter : ForwardOnlyConverterBase
    {
        #region IValueConverter Members

        /// <summary>
        /// Convert tray number to Brush.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a boxed int.
            int trayShownInDetailView = (int)value;

            if (trayShownInDetailView == ScanManager.Instance.LoadedTray)
            {
                return Brushes.DarkOrange;
            }

            return Brushes.Gray;
        }
        #endregion
    }
}
