/*
 * Turns an integer binding value into a bool: 0 gives false, any other number gives true, and null
 * passes through as null. ConvertBack returns the incoming value unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zenlelio.Micro.Controls
{
    public class IndexToDrawBorderPointsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // The unboxing cast needs a boxed int; a boxed long or double raises
            // InvalidCastException.
            int val = (int) value;

            if (val == 0)
                return false;
            else
                return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
