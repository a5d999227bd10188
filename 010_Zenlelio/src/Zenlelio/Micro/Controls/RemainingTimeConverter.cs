/*
 * Turns a remaining time in milliseconds into short text such as "1d 2h 3m 4s", or into a
 * Visibility for a countdown. A single shared instance serves every place the markup extension is
 * used. Which output Convert gives depends on the converter parameter. With "Visibility" it reads
 * the time and a flag, and otherwise it formats only the time. Conversion works one way only.
 */
namespace Zenlelio.Micro.Controls
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    /// <summary>
    /// Converters class.
    /// </summary>
    public class RemainingTimeConverter : MarkupExtension, IMultiValueConverter
    {
        /// <summary>
        /// Holds the converter object.
        /// </summary>
        private static RemainingTimeConverter converter;

        /// <summary>
        /// When implemented in a derived class, returns an object that is provided as the value of the target property for this markup extension.
        /// </summary>
        /// <param name="serviceProvider">A service provider helper that can provide services for the markup extension.</param>
        /// <returns>
        /// The object value to set on the property where the extension is applied.
        /// </returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The instance is created on first use and kept in the static field, so every later
            // use gets the same object.
            if (converter == null)
            {
                converter = new RemainingTimeConverter();
            }

            return converter;
        }

        /// <summary>
        /// Converts source values to a value for the binding target. The data binding engine calls this method when it propagates the values from source bindings to the binding target.
        /// </summary>
        /// <param name="values">The source data being passed to the target.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {           
            // With no values, the visibility mode hides the countdown and the text mode shows
            // empty text.
            if (values == null)
            {
                if (parameter != null && parameter.ToString() == "Visibility")
                {
                     return Visibility.Collapsed;
                }
               
                return string.Empty;
            }

            // The parameter is compared through ToString, so a string or any object whose text is
            // "Visibility" selects this mode.
            if (parameter != null && parameter.ToString() == "Visibility")
            {
                if (values.Length >= 2)
                {
                    // The cast needs a boxed long in values[0] and a boxed bool in values[1];
                    // other types throw. The countdown is visible only when time is left and the
                    // flag is true. For example, 5000 and true give Visible, while 0 and true give
                    // Collapsed.
                    return ((long)values[0] > 0) && (bool)values[1] ? Visibility.Visible : Visibility.Collapsed;
                } 
            }
            else if (values.Length >= 1)
            {
                // Parts below one second are dropped, so 1999 ms shows as "1s" and 0 ms as "0s".
                TimeSpan remainingTime = TimeSpan.FromMilliseconds((long)values[0]);
                if (remainingTime.Days > 0)
                {
                    // For example, 93784000 ms is 1 day, 2 h, 3 m and 4 s, which gives "1d 2h 3m
                    // 4s". Zero parts are still shown as "0h" or "0m".
                    return remainingTime.Days.ToString("##0d ") + remainingTime.Hours.ToString("#0h ") + remainingTime.Minutes.ToString("#0m ") + remainingTime.Seconds.ToString("#0s");
                }
                if (remainingTime.Hours > 0)
                {
                    // For example, 3725000 ms gives "1h 2m 5s".
                    return remainingTime.Hours.ToString("#0h ") + remainingTime.Minutes.ToString("#0m ") + remainingTime.Seconds.ToString("#0s");
                }

                if (remainingTime.Minutes > 0)
                {
                    // This branch runs only when minutes are above zero, so the "##" pattern never
                    // meets a zero minute. For example, 125000 ms gives "2m 5s".
                    return remainingTime.Minutes.ToString("##m ") + remainingTime.Seconds.ToString("#0s");
                }

                return remainingTime.Seconds.ToString("#0s");
            }

            // In visibility mode with fewer than two values, or with an empty array, the target
            // keeps its current value.
            return Binding.DoNothing;
        }

        /// <summary>
        /// Converts a binding target value to the source binding values.
        /// </summary>
        /// <param name="value">The value that the binding target produces.</param>
        /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// An array of values that have been converted from the target value back to the source values.
        /// </returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only source-to-target bindings are supported; any two-way use throws here.
            throw new NotSupportedException("ConvertBack is not supported!");
        }
    }
}
