/*
 * Multi-value converter that returns true only when it gets exactly two values that are both
 * booleans and both true. Null input, a different count or any non-bool value gives false.
 * ConvertBack returns null and offers no reverse conversion.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Zenlelio.Micro.Controls
{
    public class ThumbnailCloseButtonConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // For example {true, "x"} and {true} both return false here.
            if (values == null || values.Length != 2 || values[0] == null || values[1] == null 
                || !typeof(bool).IsAssignableFrom(values[0].GetType()) || !typeof(bool).IsAssignableFrom(values[1].GetType()))
            {
                return false;
            }
            if ((bool)values[0] && (bool)values[1])
            {
                return true;
            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
