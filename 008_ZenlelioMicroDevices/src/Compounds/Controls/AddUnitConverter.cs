/*
 * Formats a bound double as its number, a space and the unit passed as the converter parameter. A
 * null value gives null. Any non-double value gives empty text.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace Zenlelio.Micro.Devices.Compounds.Controls
{
    /// <summary>
    /// Represents a <see cref="IValueConverter"/> for converting a double to a formated double with unit.
    /// </summary>
    public class AddUnitConverter : IValueConverter
    {
        #region IValueConverter Methods

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null passes straight through, so the target shows nothing.
            if (value == null)
            {
                return null;
            }

            // unit from xaml view like micrometer
            var unitString = string.Empty;
            if (parameter != null)
            {
                unitString = parameter.ToString();
            }

            var valueWithUnit = new StringBuilder();
            // Example: 12.5 with parameter "µm" gives "12.5 µm"; with no parameter it gives "12.5
            // " with a trailing space. The number is formatted by the double's own ToString, not
            // with the culture argument.
            if (value is double)
            {
                // double value like position of magcomponent
                valueWithUnit.Append(value);
                valueWithUnit.Append(" ");
                valueWithUnit.Append(unitString);
            }
            return valueWithUnit.ToString();
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new NotImplementedException();
        }
        #endregion
    }
}
