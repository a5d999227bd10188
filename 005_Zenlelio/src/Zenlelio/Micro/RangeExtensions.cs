/*
 * Converts Range<int> and Range<double> to and from the text form "min .. max", and intersects two
 * ranges of any comparable type. XmlConvert keeps the numbers independent of culture. Integer
 * parsing goes through the double parser and then casts, so fractional bounds are truncated toward
 * zero.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Zenlelio.Micro
{
    public static class RangeExtensions
    {
        private const string SerializableFormatStringSeparator = " .. ";
        private const string SerializableFormatString = "{0}" + SerializableFormatStringSeparator + "{1}";

        public static string ToSerializableString(this Range<int> range)
        {
            return FormatSerializableString(XmlConvert.ToString(range.Min), XmlConvert.ToString(range.Max));
        }

        public static string ToSerializableString(this Range<double> range)
        {
            return FormatSerializableString(XmlConvert.ToString(range.Min), XmlConvert.ToString(range.Max));
        }

        /// <summary>
        /// For example, "2.7 .. 5.9" becomes 2..5, and -1.5 becomes -1.
        /// </summary>
        public static Range<int> FromSerializableStringInt(string serializableString)
        {
            Range<double> doubleResult = FromSerializableStringDouble(serializableString);
            
            return new Range<int>((int)doubleResult.Min, (int)doubleResult.Max);
        }

        public static Range<double> FromSerializableStringDouble(string serializableString)
        {
            // An empty string yields a zero range instead of an error; a null string throws on the
            // Length access.
            if (serializableString.Length == 0)
                return Range.Zero<double>();

            // Splits on the full separator including its spaces, so "1..2" gives one part and "1
            // .. 2 .. 3" gives three, and both throw FormatException.
            string[] splitStrings = serializableString.Split(new string[] { SerializableFormatStringSeparator },StringSplitOptions.None);

            if (splitStrings.Length != 2)
                throw new FormatException("Invalid range string, expected string in form of: <min>" + SerializableFormatStringSeparator + "<max>");

            // XmlConvert throws for text that is not a valid XML double.
            double min = XmlConvert.ToDouble(splitStrings[0]);
            double max = XmlConvert.ToDouble(splitStrings[1]);
            return Range.Create(min, max);
        }

        public static Range<T> Intersect<T>(this Range<T> a, Range<T> b) where T : IComparable<T>
        {
            // Non-intersecting ranges give a zero range rather than an inverted one.
            if (!a.Intersects(b))
                return Range.Zero<T>();

            // Takes the larger minimum and the smaller maximum: [1,5] and [3,8] give [3,5].
            return Range.Create(a.Min.CompareTo(b.Min) > 0 ? a.Min : b.Min, a.Max.CompareTo(b.Max) < 0 ? a.Max : b.Max);
        }

        private static string FormatSerializableString(string min, string max)
        {
            // The numbers arrive already formatted by XmlConvert; the invariant culture only
            // governs composing the pattern.
            return string.Format(CultureInfo.InvariantCulture, SerializableFormatString, min, max);
        }
    }
}
