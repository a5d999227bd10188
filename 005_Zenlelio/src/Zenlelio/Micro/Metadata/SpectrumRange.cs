using System;
using System.Globalization;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// One range of wavelengths of a spectrum, written "start-end" (nm).
    /// </summary>
    public class SpectrumRange
    {
        private const char Separator = '-';

        public SpectrumRange(double start, double end)
        {
            this.Start = start;
            this.End = end;
        }

        public double Start { get; set; }

        public double End { get; set; }

        /// <summary>
        /// Reads a range written by <see cref="ToString()"/>; a single value gives a range of
        /// that one value.
        /// </summary>
        public static SpectrumRange Parse(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            text = text.Trim();
            // The separator is searched after the first character, so that a leading sign is not
            // taken for it.
            int position = text.IndexOf(Separator, 1);
            if (position < 0)
            {
                double value = double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                return new SpectrumRange(value, value);
            }

            return new SpectrumRange(
                double.Parse(text.Substring(0, position), NumberStyles.Float, CultureInfo.InvariantCulture),
                double.Parse(text.Substring(position + 1), NumberStyles.Float, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes the range with its values rounded to whole numbers.
        /// </summary>
        public string RoundedValuesToString(IFormatProvider provider)
        {
            return Math.Round(this.Start, MidpointRounding.AwayFromZero).ToString(provider) + Separator + Math.Round(this.End, MidpointRounding.AwayFromZero).ToString(provider);
        }

        public override string ToString()
        {
            return this.Start.ToString("R", CultureInfo.InvariantCulture) + Separator + this.End.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
