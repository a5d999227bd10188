/*
 * Value converters for WPF bindings that edit a color. One shows a byte channel as a double, one
 * combines three byte channels into a Color and splits it back, and one turns a Color into a
 * horizontal gradient brush. That brush sweeps one channel from 0 to 255 while holding the other
 * two fixed.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace Zenlelio.Micro.Controls
{
    public class ByteToDoubleConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing requires a boxed byte; any other type throws InvalidCastException.
            return (double)((byte)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast drops the fraction, so 127.9 becomes 127.
            return (byte)((double)value);
        }

        #endregion
    }



    /// <summary>
    /// Converter from byte to color
    /// </summary>
    public class ByteToColorMultiConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values must arrive in R, G, B order, and each must be a boxed byte.
            if (values.Length != 3)
                throw new ArgumentException("need three values");

            byte r = (byte)values[0];
            byte g = (byte)values[1];
            byte b = (byte)values[2];

            return Color.FromRgb(r, g, b);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            Color c = (Color)value;

            // Alpha is dropped, and the channels come back in the same R, G, B order that Convert
            // expects.
            return new object[] { c.R, c.G, c.B };
        }
        #endregion
    }

    /// <summary>
    /// Converter from color to gradient brush
    /// </summary>
    public class ColorToGradientConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter names the channel to sweep; anything other than the strings Red, Green
            // or Blue throws ArgumentException.
            string sparam = parameter as string;
            Color c = (Color)value;

            if (sparam != null)
            {
                switch (sparam)
                {
                    case "Red":
                        // Angle 0 gives a left-to-right gradient; for color (10,20,30) and Red it
                        // runs from (0,20,30) to (255,20,30).
                        return new LinearGradientBrush(Color.FromRgb(0, c.G, c.B), Color.FromRgb(255, c.G, c.B), 0);
                    case "Green":
                        return new LinearGradientBrush(Color.FromRgb(c.R, 0, c.B), Color.FromRgb(c.R, 255, c.B), 0);
                    case "Blue":
                        return new LinearGradientBrush(Color.FromRgb(c.R, c.G, 0), Color.FromRgb(c.R, c.G, 255), 0);
                    default:
                        throw new ArgumentException("not valid value", "parameter");
                }
            }
            else
                throw new ArgumentException("parameter not a string");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; a brush is never turned back into a color.
            throw new NotSupportedException();
        }

        #endregion
    }
}
