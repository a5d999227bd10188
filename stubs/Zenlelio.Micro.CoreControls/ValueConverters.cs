// Stand-in for ValueConverters of the absent control library Zenlelio.Micro.CoreControls: shared instances of the common value converters.
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Zenlelio.Micro.CoreControls
{
    /// <summary>
    /// Ready-made converters for bindings made in code.
    /// </summary>
    public static class ValueConverters
    {
        /// <summary>true: Visible, otherwise Collapsed.</summary>
        public static readonly IValueConverter BoolToVisibilityCollapsed =
            new Converter(v => Equals(v, true) ? Visibility.Visible : Visibility.Collapsed, v => Equals(v, Visibility.Visible));

        /// <summary>true: Visible, otherwise Hidden.</summary>
        public static readonly IValueConverter BoolToVisibilityHidden =
            new Converter(v => Equals(v, true) ? Visibility.Visible : Visibility.Hidden, v => Equals(v, Visibility.Visible));

        /// <summary>Negates a bool, both ways.</summary>
        public static readonly IValueConverter InvertBool =
            new Converter(v => !Equals(v, true), v => !Equals(v, true));

        /// <summary>null: Collapsed, otherwise Visible.</summary>
        public static readonly IValueConverter ObjectToVisibilityCollapsed =
            new Converter(v => v == null ? Visibility.Collapsed : Visibility.Visible, null);

        /// <summary>A Color becomes a SolidColorBrush.</summary>
        public static readonly IValueConverter ColorToBrush =
            new Converter(v => v is Color ? new SolidColorBrush((Color)v) : null, v => v is SolidColorBrush ? ((SolidColorBrush)v).Color : null);

        /// <summary>A wavelength in nm becomes the brush of its spectral colour (grey outside 380-780 nm).</summary>
        public static readonly IValueConverter WavelengthToBrush =
            new Converter(v => new SolidColorBrush(WavelengthToColor(System.Convert.ToDouble(v, CultureInfo.InvariantCulture))), null);

        /// <summary>true when the value's text equals the converter parameter.</summary>
        public static readonly IValueConverter StringMatchToBoolean = new StringMatchConverter(true);

        /// <summary>Visible when the value's text equals the converter parameter, otherwise Hidden.</summary>
        public static readonly IValueConverter StringMatchToHidden = new StringMatchConverter(false);

        /// <summary>true when all values are true.</summary>
        public static readonly IMultiValueConverter MultiBoolsToBool = new MultiBoolsConverter(false);

        /// <summary>Visible when all values are true, otherwise Collapsed.</summary>
        public static readonly IMultiValueConverter MultiBoolsToVisibilityCollapsed = new MultiBoolsConverter(true);

        /// <summary>A Size becomes "width x height unit".</summary>
        public static readonly SizeToUnitStringConverter SizeToUnitString = new SizeToUnitStringConverter();

        /// <summary>An objective's magnification becomes the brush of its colour ring (ISO 8578 code).</summary>
        public static readonly IValueConverter MagnificationToBrush =
            new Converter(v => v == null ? null : new SolidColorBrush(MagnificationToColor(System.Convert.ToDouble(v, CultureInfo.InvariantCulture))), null);

        /// <summary>An objective's immersion media become the brush of its immersion ring (ISO 8578 code); none: no brush.</summary>
        public static readonly IValueConverter ImmersionTypeToBrush =
            new Converter(v => ImmersionToBrush(System.Convert.ToString(v, CultureInfo.InvariantCulture)), null);

        /// <summary>An objective's contrast methods carry no colour code: no brush.</summary>
        public static readonly IValueConverter ContrastMethodToBrush =
            new Converter(v => null, null);

        private static Color MagnificationToColor(double magnification)
        {
            if (magnification < 1.5) { return Colors.Black; }
            if (magnification < 3) { return Colors.Brown; }
            if (magnification < 6) { return Colors.Red; }
            if (magnification < 12) { return Colors.Yellow; }
            if (magnification < 23) { return Colors.Green; }
            if (magnification < 36) { return Colors.Turquoise; }
            if (magnification < 56) { return Colors.LightSkyBlue; }
            if (magnification < 80) { return Colors.DarkBlue; }
            return Colors.White;
        }

        private static Brush ImmersionToBrush(string immersions)
        {
            if (string.IsNullOrEmpty(immersions)) { return null; }
            bool oil = immersions.IndexOf("Oil", StringComparison.OrdinalIgnoreCase) >= 0;
            bool water = immersions.IndexOf("Water", StringComparison.OrdinalIgnoreCase) >= 0;
            bool glycerin = immersions.IndexOf("Glyc", StringComparison.OrdinalIgnoreCase) >= 0;
            int media = (oil ? 1 : 0) + (water ? 1 : 0) + (glycerin ? 1 : 0);
            if (media > 1) { return Brushes.Red; }
            if (oil) { return Brushes.Black; }
            if (water) { return Brushes.White; }
            if (glycerin) { return Brushes.Orange; }
            return null;
        }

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

        private sealed class Converter : IValueConverter
        {
            private readonly Func<object, object> convert;
            private readonly Func<object, object> convertBack;

            public Converter(Func<object, object> convert, Func<object, object> convertBack)
            {
                this.convert = convert;
                this.convertBack = convertBack;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return convert(value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (convertBack == null)
                {
                    throw new NotSupportedException();
                }

                return convertBack(value);
            }
        }

        private sealed class StringMatchConverter : IValueConverter
        {
            private readonly bool toBoolean;

            public StringMatchConverter(bool toBoolean)
            {
                this.toBoolean = toBoolean;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                bool match = string.Equals(System.Convert.ToString(value, culture), System.Convert.ToString(parameter, culture));
                return toBoolean ? match : (match ? Visibility.Visible : Visibility.Hidden);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                bool selected = toBoolean ? Equals(value, true) : Equals(value, Visibility.Visible);
                return selected ? parameter : Binding.DoNothing;
            }
        }

        private sealed class MultiBoolsConverter : IMultiValueConverter
        {
            private readonly bool toVisibility;

            public MultiBoolsConverter(bool toVisibility)
            {
                this.toVisibility = toVisibility;
            }

            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                bool all = values != null && values.All(v => Equals(v, true));
                return toVisibility ? (all ? Visibility.Visible : Visibility.Collapsed) : all;
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
