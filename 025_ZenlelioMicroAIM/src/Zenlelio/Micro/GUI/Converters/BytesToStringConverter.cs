/*
 * WPF value converter that formats a byte count as display text. Null yields "-" and a NaN double
 * yields "NaN"; any other value is converted to double, and size thresholds then pick the unit.
 * ConvertBack passes the value through unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;

using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.GUI.Converters
{
    public class BytesToStringConverter
            : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return "-";

            if (value is double && Double.IsNaN((double) value))
            {
                return "NaN";
            }

            //datatype containing size argument is not fixed.
            double size_Byte = ObjectToConverters.ObjectToDouble(value);
            string result;

            // Thresholds are powers of 1024, tested from largest down; for example, 1610612736
            // bytes reaches 1073741824 but not the TB limit, so it shows as "1.5 GB".
            if (size_Byte >= 1099511627776) result = (size_Byte / 1099511627776.0).ToString("N2") + " TB";
            else if (size_Byte >= 1073741824) result = (size_Byte / 1073741824.0).ToString("N1") + " GB";
            else if (size_Byte >= 1048576) result = (size_Byte / 1048576.0).ToString("N0") + " MB";
            else if (size_Byte >= 1024) result = (size_Byte / 1024.0).ToString("N0") + " kB";
            else if (size_Byte > 1) result = (size_Byte).ToString("N0") + "Bytes";
            else result = "-";

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
