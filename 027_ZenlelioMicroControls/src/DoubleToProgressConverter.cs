/*
 * Turns a double into a bool: true when the value is at most 0.000001 (zero or negative included),
 * otherwise false. ConvertBack hands its input back unchanged.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using Zenlelio.Micro.App;

namespace Zenlelio.Micro.Controls
{
    public class DoubleToProgressConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast unboxes, so a value that is not a boxed double, null included, throws.
            // Example: 0.5 gives false and 0.0000005 gives true.
            if (((double)value) > 0.000001)
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}
