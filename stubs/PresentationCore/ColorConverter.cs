// Stand-in for WPF's System.Windows.Media.ColorConverter under Mono (runtime only): reads "#RGB", "#ARGB", "#RRGGBB", "#AARRGGBB" and the names of Colors, and writes a Color as "#AARRGGBB".
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace System.Windows.Media
{
    public sealed class ColorConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext td, Type t)
        {
            return t == typeof(string);
        }

        /// <summary>
        /// Only string is offered, unlike WPF, which also converts a Color to an
        /// InstanceDescriptor.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }

        public static new object ConvertFromString(string value)
        {
            if (value == null)
            {
                return null;
            }

            return Parse(value);
        }

        public override object ConvertFrom(ITypeDescriptorContext td, CultureInfo ci, object value)
        {
            string text = value as string;
            if (text == null)
            {
                throw GetConvertFromException(value);
            }

            return Parse(text);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Color)
            {
                return ((Color)value).ToString(culture);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        private static Color Parse(string value)
        {
            string text = value.Trim();
            if (text.StartsWith("#", StringComparison.Ordinal))
            {
                string digits = text.Substring(1);
                uint argb;
                if (!uint.TryParse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out argb))
                {
                    throw new FormatException("Token is not valid.");
                }

                switch (digits.Length)
                {
                    case 3:
                        return Color.FromRgb(Twice(argb >> 8), Twice(argb >> 4), Twice(argb));
                    case 4:
                        return Color.FromArgb(Twice(argb >> 12), Twice(argb >> 8), Twice(argb >> 4), Twice(argb));
                    case 6:
                        return Color.FromRgb((byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
                    case 8:
                        return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
                    default:
                        throw new FormatException("Token is not valid.");
                }
            }

            // Names resolve only against the few colours of this stub's Colors, and sc# scRGB text
            // also ends here and throws, while WPF knows every named colour and reads sc# text.
            PropertyInfo named = typeof(Colors).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named == null)
            {
                throw new FormatException("Token is not valid.");
            }

            return (Color)named.GetValue(null, null);
        }

        // One hex digit of the short forms stands for the byte that repeats it (#F80 is #FF8800).
        private static byte Twice(uint digit)
        {
            return (byte)((digit & 0xF) * 17);
        }
    }
}
