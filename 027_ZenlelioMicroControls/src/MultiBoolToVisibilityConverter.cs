/*
 * Folds the values of a MultiBinding into one Visibility: the first true found gives Visible.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Visible when at least one of the bound values is true, collapsed otherwise.
    /// </summary>
    public class MultiBoolToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            foreach (object value in values)
            {
                // Values that are not bool, such as DependencyProperty.UnsetValue from an
                // unresolved binding, are skipped rather than cast.
                if (value is bool && (bool)value)
                    return Visibility.Visible;
            }
            // An empty values array also ends here, as Collapsed.
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter works one way only.
            throw new NotSupportedException();
        }
    }
}
