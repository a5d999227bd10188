/*
 * Shows a control only when the bound value matches the converter parameter. This lets several
 * controls bound to one state value each show for a different value, such as separate start and
 * stop buttons. Both sides are compared as text, and a single shared instance is used from XAML.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Visibilities converter to toggle visibible controls.
    /// </summary>
    public class TimeSeriesStartStopVisibilitiesConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// The converter
        /// </summary>
        private static TimeSeriesStartStopVisibilitiesConverter converter;

        /// <summary>
        /// Provides the converter.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns>A converter.</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Lazily created once and then shared, so each XAML use gets the same converter
            // object.
            if (converter == null)
            {
                converter = new TimeSeriesStartStopVisibilitiesConverter();
            }

            return converter;
        }

        /// <summary>
        /// Converts values for visibilities.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// Visibility.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string valueString = string.Empty;
            string parameterString = string.Empty;

            // Convert the values to strings first
            if (value != null)
            {
                // Any value type is turned into its ToString text, so an enum value compares by
                // its name.
                valueString = value.ToString();
            }

            if (parameter != null)
            {
                // A null parameter becomes the empty string. A null value with no parameter
                // therefore counts as a match, and the control is shown.
                parameterString = parameter.ToString();
            }

            // Switch for making a control visible
            if (parameterString == valueString)
            {
                return Visibility.Visible;
            }

            // Any mismatch gives Collapsed rather than Hidden, so the control takes up no layout
            // space.
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Converts back values for visibilities - not supported.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Not supported.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way use is supported; binding back to the source throws at once.
            throw new NotSupportedException("ConvertBack is not supported!");
        }
    }
}
