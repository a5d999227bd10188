/*
 * Collapses a bound element unless its integer value exceeds 1; converting back passes the value
 * through untouched.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Zenlelio.Micro.Controls
{
    public class IntToVisibilityCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility vv = Visibility.Visible;
            int i = 1;
            // The value must be a boxed int; 2 gives Visible, while 1, 0 or any negative gives
            // Collapsed.
            bool bb = (int)value > i;
            if (bb)
            {
                vv = Visibility.Visible;
            }
            else
            {
                vv = Visibility.Collapsed;
            }
            return vv;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
