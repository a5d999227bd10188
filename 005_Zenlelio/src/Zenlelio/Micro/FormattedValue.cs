/*
 * Holds a number together with its formatted value text and unit text, all set once in the
 * constructor; Text joins the two texts with a space. The static helpers build the matching unit
 * item and run its GetFormattedValue with the current culture, so the output follows the thread's
 * culture settings.
 */
using Zenlelio.Micro.SharedPatterns;

namespace Zenlelio.Micro
{
    public class FormattedValue
    {
        private string unitText;
        private string valueText;
        private double value;

        public FormattedValue(double value, string valueText, string unitText)
        {
            this.value = value;
            this.unitText = unitText;
            this.valueText = valueText;
        }

        public string UnitText
        {
            get { return unitText; }
        }

        public string ValueText
        {
            get { return valueText; }
        }

        public double Value
        {
            get { return value; }
        }

        public string Text
        {
            // With an empty unit text the result ends in a trailing space, e.g. "5 ".
            get { return valueText + " " + unitText; }
        }

        /// <summary>
        /// Calls the constructor directly because it is the form that takes the reciprocal flag.
        /// </summary>
        public static FormattedValue FromMeters(double meters, bool isReciprocal)
        {
            return new DistanceUnitItem(meters, isReciprocal).GetFormattedValue(provider: System.Globalization.CultureInfo.CurrentCulture);
        }

        public static FormattedValue FromInches(double inches)
        {
            return DistanceUnitItem.FromInches(inches).GetFormattedValue(provider: System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// unitName is passed to GetFormattedValue as the unit format, e.g. "mm".
        /// </summary>
        public static FormattedValue FromMeters(double meters, string unitName)
        {
            return DistanceUnitItem.FromMeters(meters).GetFormattedValue(unitName, provider: System.Globalization.CultureInfo.CurrentCulture);
        }

        public static FormattedValue FromSeconds(double seconds)
        {
            return TimeSpanUnitItem.FromSeconds(seconds).GetFormattedValue(provider: System.Globalization.CultureInfo.CurrentCulture);
        }
        
        public static FormattedValue FromPixels(double pixels)
        {
            return new PixelUnitItem(pixels).GetFormattedValue(provider: System.Globalization.CultureInfo.CurrentCulture);
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
