/*
 * Converts an IO port mode into a boolean for one-way bindings, such as a radio button that should
 * be checked when the port is an output. Used as a markup extension, it hands every XAML use the
 * same lazily created static instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// IO port mode converter e.g. for combination with radio buttons.
    /// </summary>
    public class IOPortModeToBoolConverter : MarkupExtension, IValueConverter
    {
        private static IOPortModeToBoolConverter converter;

        /// <summary>
        /// Provides the converter.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns>A converter.</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The instance is created on first use and then reused, so every binding that uses
            // this converter shares one object.
            if (converter == null)
            {
                converter = new IOPortModeToBoolConverter();
            }

            return converter;
        }

        /// <summary>
        /// Converts an IO port mode to true if it is an output.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// True or false.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed PortMode is read. For any other type, and for null, the result is
            // false.
            if (value != null && value is PortMode)
            {
                // True only for Output; every other mode gives false.
                return ((PortMode)value) == PortMode.Output;
            }
            return false;
        }

        /// <summary>
        /// Convert back not implemented.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// Not implemented.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding back from the target to the port mode is not supported.
            return new System.NotImplementedException();
        }
    }
}
