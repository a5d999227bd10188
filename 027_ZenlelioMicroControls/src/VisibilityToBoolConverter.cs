/*
 * Converts Visibility to bool, where Visible gives true and Hidden or Collapsed give false.
 * ConvertBack maps true to Visible and false to Collapsed, so a Hidden value comes back as
 * Collapsed after a round trip.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Zenlelio.Micro.Controls
{
    public class VisibilityToBoolConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws if value is null or not a Visibility.
            Visibility visibility = (Visibility)value;
            if (visibility == Visibility.Collapsed || visibility == Visibility.Hidden)
            {
                return false;
            }
            return true;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The same holds here: the value must be a boxed bool.
            bool visi = (bool)value;
            if (visi)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
    }
}
