// Stand-in for SizeToUnitStringConverter of the absent control library Zenlelio.Micro.CoreControls: writes a size as "width x height unit".
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zenlelio.Micro.CoreControls
{
    /// <summary>
    /// Converts a Size to text. The parameter is "unit|precision": the unit written after the
    /// numbers, and the digits after the decimal point (default 2).
    /// </summary>
    public class SizeToUnitStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Size))
            {
                return string.Empty;
            }

            Size size = (Size)value;
            string[] parts = (parameter as string ?? string.Empty).Split('|');
            string unit = parts[0];
            int precision;
            if (parts.Length < 2 || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out precision))
            {
                precision = 2;
            }

            string format = "F" + precision.ToString(CultureInfo.InvariantCulture);
            string text = size.Width.ToString(format, culture) + " x " + size.Height.ToString(format, culture);
            return string.IsNullOrEmpty(unit) ? text : text + " " + unit;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
