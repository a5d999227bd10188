/*
 * Converts a bound double into a Visibility, so an element collapses when its value is the "no
 * value" marker and stays shown for any other number.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Zenlelio.Micro.Analyzing.Controls
{
    [ValueConversion(typeof(double), typeof(bool))]
    public class DoubleToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The unboxing cast needs a boxed double; null or any other type throws here.
            double lRes = (double)value;
            bool lIsVisible = true;
            // Exact equality is used, so only exactly 1e+100 and -1e+100 collapse; 1e+99 or NaN
            // stays Visible.
            if (lRes == 1e+100 || lRes == -1e+100)
            {
                lIsVisible = false;
            }
            return lIsVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return 0;
        }

        #endregion
    }
}
