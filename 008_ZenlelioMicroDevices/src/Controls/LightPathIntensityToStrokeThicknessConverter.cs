/*
 * Turns the intensity of the light on a light path segment (percent) into the stroke thickness
 * of its arrow: no light gives a hairline of 1, full intensity a shaft of 5, in proportion
 * between. As a MarkupExtension it can be written inline in XAML, and every such use gets the same
 * lazily created instance.
 */
namespace Zenlelio.Micro.Devices.Controls {
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Markup;

    public class LightPathIntensityToStrokeThicknessConverter : MarkupExtension, IValueConverter
    {
        private const double MinimumThickness = 1.0;
        private const double MaximumThickness = 5.0;

        private static LightPathIntensityToStrokeThicknessConverter converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (converter == null)
            {
                converter = new LightPathIntensityToStrokeThicknessConverter();
            }

            return converter;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double intensity;
            if (value == null || !double.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out intensity))
            {
                return MinimumThickness;
            }

            intensity = Math.Max(0.0, Math.Min(100.0, intensity));
            return MinimumThickness + (MaximumThickness - MinimumThickness) * intensity / 100.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
