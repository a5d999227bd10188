/*
 * Multi-binding converter that picks the step size for an exposure control from the current
 * exposure time and the device's own increment. It returns the larger of the device increment and
 * a floor that grows tenfold with each exposure range, so longer exposures move in coarser steps.
 * As a markup extension it hands every XAML use the same static instance, which also shares the
 * two fields written on each Convert.
 */
using System;
using System.Windows.Data;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
    public class ExposureToIncrementConverter : System.Windows.Markup.MarkupExtension, IMultiValueConverter
    {
        private static ExposureToIncrementConverter converter = null;
        private double exposureIncrement;
        private double exposureTime;

        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            if (converter == null)
            {
                converter = new ExposureToIncrementConverter();
            }

            return converter;
        }

        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] is the exposure time and values[1] the increment. If fewer than two values
            // arrive, or either is not a double (for example an unset value while bindings are
            // pending), the converter returns 0.1.
            if (values.Length > 1 && values[0] is double && values[1] is double)
            {
                exposureIncrement = (double)values[1];
                exposureTime = (double)values[0];

                // Example: a time of 50 with increment 0.01 gives Math.Max(0.1, 0.01) = 0.1; a
                // time of 5000 with increment 20 gives 20.
                if (exposureTime <= 10)
                {
                    return Math.Max(0.01, exposureIncrement);
                }
                if (exposureTime <= 100)
                {
                    return Math.Max(0.1, exposureIncrement);
                }
                if (exposureTime <= 1000)
                {
                    return Math.Max(1, exposureIncrement);
                }
                if (exposureTime <= 10000)
                {
                    return Math.Max(10, exposureIncrement);
                }

                return Math.Max(100, exposureIncrement);
            }

            return 0.1;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter is one-way, so a binding that tries to write back gets
            // NotSupportedException.
            throw new NotSupportedException("ConvertBack is not supported!");
        }

    }
}
