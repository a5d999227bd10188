// Stand-in for WPF's System.Windows.Media.Color under Mono (runtime only): an ARGB colour of four bytes, with its scRGB (linear, 0..1) view, equality and the "#AARRGGBB" text form.
using System;
using System.ComponentModel;
using System.Globalization;

namespace System.Windows.Media
{
    [TypeConverter(typeof(ColorConverter))]
    public struct Color : IFormattable, IEquatable<Color>
    {
        private byte a;
        private byte r;
        private byte g;
        private byte b;

        public byte A { get { return a; } set { a = value; } }

        public byte R { get { return r; } set { r = value; } }

        public byte G { get { return g; } set { g = value; } }

        public byte B { get { return b; } set { b = value; } }

        /// <summary>
        /// Only the four bytes are stored, so a scRGB value set here is clamped to 0..1 and rounded
        /// to a byte, unlike WPF, whose Color also keeps the float as given.
        /// </summary>
        public float ScA { get { return a / 255f; } set { a = ToByte(value); } }

        public float ScR { get { return ToLinear(r); } set { r = ToByte(FromLinear(value)); } }

        public float ScG { get { return ToLinear(g); } set { g = ToByte(FromLinear(value)); } }

        public float ScB { get { return ToLinear(b); } set { b = ToByte(FromLinear(value)); } }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { a = a, r = r, g = g, b = b };
        }

        public static Color FromRgb(byte r, byte g, byte b)
        {
            return FromArgb(255, r, g, b);
        }

        public static Color FromScRgb(float a, float r, float g, float b)
        {
            return new Color { ScA = a, ScR = r, ScG = g, ScB = b };
        }

        public static bool operator ==(Color color1, Color color2)
        {
            return color1.Equals(color2);
        }

        public static bool operator !=(Color color1, Color color2)
        {
            return !color1.Equals(color2);
        }

        public bool Equals(Color color)
        {
            return a == color.a && r == color.r && g == color.g && b == color.b;
        }

        public override bool Equals(object o)
        {
            return o is Color && Equals((Color)o);
        }

        public override int GetHashCode()
        {
            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        public override string ToString()
        {
            return ToString(null, null);
        }

        public string ToString(IFormatProvider provider)
        {
            return ToString(null, provider);
        }

        /// <summary>
        /// Format and provider are ignored, unlike WPF, which writes a colour made from scRGB
        /// values as sc# text.
        /// </summary>
        public string ToString(string format, IFormatProvider provider)
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", a, r, g, b);
        }

        // sRGB transfer curve: the gamma-encoded byte to linear light and back.
        private static float ToLinear(byte value)
        {
            double c = value / 255.0;
            return (float)(c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4));
        }

        private static float FromLinear(float value)
        {
            double l = value;
            return (float)(l <= 0.0031308 ? l * 12.92 : 1.055 * Math.Pow(l, 1 / 2.4) - 0.055);
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255f);
        }
    }
}
