/*
 * Maps a DataItem's StringValue, or a plain string, to a scan-area mode by comparing it without
 * regard to case against the names spot and line. Anything else, including null or other value
 * types, becomes frame. ConvertBack returns the incoming value's ToString text.
 */
namespace Zenlelio.Micro.Controls.Util {
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    using Zenlelio.Micro.Controls;
    using Zenlelio.Micro.UI.Service;

    public class StringToScanAreaModeConverter : IValueConverter {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            try {
                string str = null;
                if (value is DataItem) str = ( (DataItem)value ).StringValue;
                else if (value is string) str = (string)value;
                if (string.Compare(str, ZisScanArea.ZisScanAreaMode.spot.ToString(), true) == 0) return ZisScanArea.ZisScanAreaMode.spot;
                if (string.Compare(str, ZisScanArea.ZisScanAreaMode.line.ToString(), true) == 0) return ZisScanArea.ZisScanAreaMode.line;
                return ZisScanArea.ZisScanAreaMode.frame;
            } catch { }
            return ZisScanArea.ZisScanAreaMode.frame;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return value.ToString();
        }

        #endregion
    }
}
