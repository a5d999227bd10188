/*
 * Converts any bound value to a Visibility, Visible when it is non-null and Collapsed when it is
 * null, ignoring the target type, parameter and culture.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using System.Globalization;

namespace Zenlelio.Micro.Controls
{
    public class ObjectToVisibleCollapsedConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An empty string or 0 is still non-null and shows as Visible.
            return value != null ? Visibility.Visible : Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
        #endregion

    }
}
