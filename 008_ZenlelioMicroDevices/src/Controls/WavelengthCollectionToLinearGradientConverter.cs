/*
 * Paints a light path arrow in the colours of the light it carries: one gradient stop per
 * wavelength (nm), spread evenly across the arrow and running along its heading; light without
 * wavelengths (white light) is white. The intensity (percent) sets the opacity, from 0.2 for no
 * light to 1 at full intensity. Inputs: the wavelength collection, the intensity and the heading.
 */
namespace Zenlelio.Micro.Devices.Controls {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;
    using Zenlelio.Micro.Devices.ViewModels;

    public class WavelengthCollectionToLinearGradientConverter : IMultiValueConverter
    {
        private const double MinimumOpacity = 0.2;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            List<Color> colors = new List<Color>();
            IEnumerable wavelengths = values != null && values.Length > 0 ? values[0] as IEnumerable : null;
            if (wavelengths != null)
            {
                foreach (object wavelength in wavelengths)
                {
                    double nm;
                    if (wavelength != null && double.TryParse(System.Convert.ToString(wavelength, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out nm) && nm > 0)
                    {
                        colors.Add(WavelengthToColor(nm));
                    }
                }
            }

            if (colors.Count == 0)
            {
                colors.Add(Colors.White);
            }

            double intensity = 100.0;
            if (values != null && values.Length > 1 && values[1] != null)
            {
                double.TryParse(System.Convert.ToString(values[1], CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out intensity);
            }

            LightPathHeading heading = values != null && values.Length > 2 && values[2] is LightPathHeading ? (LightPathHeading)values[2] : LightPathHeading.East;

            LinearGradientBrush brush = new LinearGradientBrush();
            brush.StartPoint = new Point(0, 0);
            brush.EndPoint = heading == LightPathHeading.North || heading == LightPathHeading.South ? new Point(0, 1) : new Point(1, 0);
            for (int i = 0; i < colors.Count; i++)
            {
                brush.GradientStops.Add(new GradientStop(colors[i], colors.Count == 1 ? 0.0 : (double)i / (colors.Count - 1)));
            }

            intensity = Math.Max(0.0, Math.Min(100.0, intensity));
            brush.Opacity = MinimumOpacity + (1.0 - MinimumOpacity) * intensity / 100.0;
            return brush;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The colour of visible light of a wavelength (nm); grey outside 380 to 780 nm.
        /// </summary>
        private static Color WavelengthToColor(double nm)
        {
            double r = 0, g = 0, b = 0;
            if (nm >= 380 && nm < 440) { r = (440 - nm) / 60; b = 1; }
            else if (nm >= 440 && nm < 490) { g = (nm - 440) / 50; b = 1; }
            else if (nm >= 490 && nm < 510) { g = 1; b = (510 - nm) / 20; }
            else if (nm >= 510 && nm < 580) { r = (nm - 510) / 70; g = 1; }
            else if (nm >= 580 && nm < 645) { r = 1; g = (645 - nm) / 65; }
            else if (nm >= 645 && nm <= 780) { r = 1; }
            else { return Colors.Gray; }

            return Color.FromRgb((byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }
    }
}
