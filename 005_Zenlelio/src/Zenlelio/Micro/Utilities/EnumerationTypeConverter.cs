/*
 * Turns a bound enum value into the array of every value of its enum type, working one way only.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Zenlelio.Micro.Utilities
{
    public class EnumerationTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a non-null enum; only its type matters, not which member it holds.
            return Enum.GetValues(value.GetType());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
