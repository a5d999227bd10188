/*
 * Formats an image's size with its border as text for bindings, in single-value and multi-value
 * forms. Both produce the same string and only convert one way.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Controls
{
    [ValueConversion(typeof (Image2d), typeof (string))]
    public class ImageSize2StringConverter : IValueConverter
    {
        public object Convert(
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Image2d img;

            img = value as Image2d;
            // Any value that is not an Image2d, including null, shows "?".
            if (img == null)
                return "?";

            // The order is border, width, height, border: BorderSize 8 on a 512x256 image gives
            // "[8+512x256+8]".
            return string.Format("[{0}+{1}x{2}+{3}]", img.BorderSize, img.Width, img.Height, img.BorderSize);
        }

        public object ConvertBack(
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; nothing is converted back.
            return null;
        }
    }

    [ValueConversion(typeof (Image2d), typeof (string))]
    public class ImageSize2StringConverterM : IMultiValueConverter
    {
        public object Convert(
            object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Image2d img;

            // Only the first bound value is formatted; any others are ignored.
            img = values[0] as Image2d;
            if (img == null)
                return "?";

            return string.Format("[{0}+{1}x{2}+{3}]", img.BorderSize, img.Width, img.Height, img.BorderSize);
        }

        public object[] ConvertBack(
            object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
