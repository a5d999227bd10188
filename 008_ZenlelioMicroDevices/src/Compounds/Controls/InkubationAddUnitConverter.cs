/*
 * Formats a bound double as its number with the unit parameter appended directly, with no space
 * between them. A null value gives null. A non-double value gives empty text.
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
    public class InkubationAddUnitConverter : IValueConverter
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
            if (value == null)
            {
                return null;
            }

            // unit from xaml view like Celsius
            var unitString = string.Empty;
            // A null parameter leaves the unit empty, so only the number is shown.
            if (parameter != null)
            {
                unitString = parameter.ToString();
            }

            var valueWithUnit = new StringBuilder();
            // Example: 37.5 with parameter "°C" gives "37.5°C", unlike AddUnitConverter, which
            // inserts a space. A boxed int such as 37 fails the double test and produces empty
            // text.
            if (value is double)
            {
                valueWithUnit.Append(value);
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
