/*
 * Joins a value and its unit into one display string for a two-part multi-binding, and splits
 * edited text back into a number and a unit. A single shared instance is exposed through Instance.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Converts two-dimensional EXEML properties (i.e. value and unit) from and to string representation.
    /// </summary>
    public sealed class ExemlPropertyUnitAndValueToStringConverter : IMultiValueConverter
    {
        private ExemlPropertyUnitAndValueToStringConverter()
        {
        }

        /// <summary>
        /// An instance of <see cref="ExemlPropertyUnitAndValueToStringConverter"/>.
        /// </summary>
        public static ExemlPropertyUnitAndValueToStringConverter Instance
        {
            get { return instance; }
        }

        private static readonly ExemlPropertyUnitAndValueToStringConverter instance = new ExemlPropertyUnitAndValueToStringConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object convertedValue = null;
            // Any other number of bound values gives null.
            if (values.Length == 2)
            {
                string value = values[0] == null || values[0] == DependencyProperty.UnsetValue ? string.Empty : values[0].ToString().Trim();
                string unit = values[1] == null || values[1] == DependencyProperty.UnsetValue ? null : values[1].ToString().Trim();

                // The unit "1" is what ConvertBack writes for text without a unit, so it is hidden
                // here. For example, ("5.2", "nm") gives "5.2 nm", while ("0.8", "1") gives "0.8".
                convertedValue = string.IsNullOrEmpty(unit) || unit == "1" ? value : value + ' ' + unit;
            }

            return convertedValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            string text = value as string;

            object[] convertedValues = new object[targetTypes.Length];
            // Unless the text is a string and exactly two targets are bound, every slot stays
            // null.
            if (text != null && convertedValues.Length == 2)
            {
                text = text.Trim();

                // Example: " 12.50  mW/cm2 " is trimmed, and its first token parses as 12.5. The
                // value becomes "12.5", re-formatted in the invariant culture, and the unit
                // becomes "mW/cm2". NumberStyles.Float rejects thousands separators, so "1,000 nm"
                // is not read as a number.
                string[] tokens = System.Text.RegularExpressions.Regex.Split(text, @"\s+");

                double valueAsDouble;
                bool isParsed = double.TryParse(tokens[0], System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out valueAsDouble);

                // a valid floating-point number needs to be at the begining of the property value
                if (isParsed)
                {
                    convertedValues[0] = valueAsDouble.ToString(CultureInfo.InvariantCulture);
                    // A lone number gets the unit "1", which Convert hides. Otherwise the unit is
                    // everything after the first token, with its inner spaces kept.
                    convertedValues[1] = tokens.Length == 1 ? "1" : text.Substring(tokens[0].Length).TrimStart();
                }
                else
                {
                    // Text that does not start with a number is stored whole as the value, and the
                    // unit slot stays null.
                    convertedValues[0] = text;
                }
            }
            return convertedValues;
        }
    }
}
