/*
 * Stores a length as one double in meters, or as a per-meter amount when the base reciprocal flag
 * is set, and converts it to metric and imperial units. Static helpers map unit strings to
 * meters-per-unit factors, to display text and to ScalingMeasuredUnit values.
 * GetReasonableUnitFactor picks a scale, a number of decimals and a label from a micrometer
 * magnitude. The factory methods multiply the given amount into meters, while the Total* getters,
 * GetValue and formatting divide it back out, inverting the direction when the item is reciprocal.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using Zenlelio.Micro.SharedPatterns;

namespace Zenlelio.Micro
{
    [DataContract]
    [DebuggerDisplay("{Id}: {GetType().Name} {Text}")]
    public class DistanceUnitItem : UnitItem
    {
        /// <summary>
        /// Equals 1000 × InchesPerMeter, because a mil is a thousandth of an inch; both constants
        /// come from 1 / 0.0254 m.
        /// </summary>
        public const double MilsPerMeter = 39370.078740157485;
        public const double InchesPerMeter = 39.37007874015748;

        /// <summary>
        /// For reciprocal items this holds the per-meter amount, e.g. FromPerMillimeters(2) stores
        /// 2000.
        /// </summary>
        [DataMember]
        private double meters;

        public DistanceUnitItem()
        {
            // The default length is one meter.
            this.meters = 1.0;
        }

        public DistanceUnitItem(double meters)
        {
            this.meters = meters;
        }

        public DistanceUnitItem(double meters, bool isReciprocal):base(isReciprocal)
        {
            this.meters = meters;
        }

        public double TotalCentimeters
        {
            get
            {
                // Per-meter to per-centimeter divides by 100, e.g. 500 per meter is 5 per
                // centimeter.
                if (IsReciprocal)
                    return meters * 0.01;
                else
                    return meters * 1e2;
            }
        }

        public double TotalMillimeters
        {
            get
            {
                if (IsReciprocal)
                    return meters * 0.001;
                else
                    return meters * 1e3;
            }
        }

        public double TotalMicrometers
        {
            get
            {
                if (IsReciprocal)
                    return meters * 0.000001;
                else
                    return meters * 1e6;
            }
        }

        public double TotalNanometers
        {
            get
            {
                if (IsReciprocal)
                    return meters * 1E-9;
                else
                    return meters * 1E+9;
            }
        }

        public double TotalPicometers
        {
            get
            {
                if (IsReciprocal)
                    return meters * 1E-12;
                else
                    return meters * 1E+12;
            }
        }

        public double TotalInches
        {
            get
            {
                // Goes through millimeters with 25.4 mm per inch: 0.0254 m → 25.4 mm → 1 inch. The
                // factor flips for reciprocal items because TotalMillimeters already returned a
                // per-millimeter value.
                double unitFactor = IsReciprocal? 25.4: 1.0 / 25.4;
                return TotalMillimeters * unitFactor;
            }
        }

        public double TotalMils
        {
            get
            {
                // A mil is 25.4 µm, so 25.4 µm → 1 mil, with the same reciprocal flip as
                // TotalInches.
                double unitFactor = IsReciprocal ? 25.4 : 1.0 / 25.4;
                return TotalMicrometers * unitFactor;
            }
        }

        public double TotalMeters
        {
            get { return meters; }
            set { meters = value; }
        }

        /// <summary>
        /// ScalingFactor turns micrometers into the returned unit. Inches or mils select the
        /// imperial branch; anything else takes the metric branch, including unknown strings, which
        /// GetScalingMeasuredUnit maps to Micrometers.
        /// </summary>
        public static (double ScalingFactor, int DecimalPlaces, string UnitText) GetReasonableUnitFactor(double totalMicrometers, string defaultUnitString)
        {            
            ScalingMeasuredUnit unit = DistanceUnitItem.GetScalingMeasuredUnit(defaultUnitString);
            if (unit == ScalingMeasuredUnit.Inches || unit == ScalingMeasuredUnit.Mils)
            {
                // One micrometer is 1/1000 mm and an inch is 25.4 mm, which gives about 3.937e-5
                // inch per µm.
                double microMetersToInches = 1 / 1000d / 25.4;
                double valueInches = totalMicrometers * microMetersToInches;

                // Below one inch the value is shown in mils, with more decimals the smaller it
                // gets. For example, 500 µm ≈ 0.0197 inch falls in the < 0.1 branch and shows as
                // about 19.69 mil with 2 decimals.
                if (valueInches < 0.0001)
                    return (microMetersToInches * 1000d, 5, "mil");
                else if (valueInches < 0.001)
                    return (microMetersToInches * 1000d, 4, "mil");
                else if (valueInches < 0.01)
                    return (microMetersToInches * 1000d, 3, "mil");
                else if (valueInches < 0.1)
                    return (microMetersToInches * 1000d, 2, "mil");
                else if (valueInches < 1)
                    return (microMetersToInches * 1000d, 1, "mil");
                else if (valueInches >= 100)
                    return (microMetersToInches, 1, "inch");
                else if (valueInches >= 10)
                    return (microMetersToInches, 2, "inch");
                else
                    return (microMetersToInches, 3, "inch");
            }
            else
            {
                // Thresholds are in micrometers: 1e7 µm (10 m) and up → m with 2 decimals, 1e6 → m
                // with 3, 1e5 → cm, 1e4 → mm with 2, 1e3 → mm with 3, and below that µm. For
                // example, 25 000 µm × 1e-3 = 25 mm with 2 decimals.
                if (totalMicrometers >= 1e7)
                    return (1e-6, 2, "m");
                else if (totalMicrometers >= 1e6)
                    return (1e-6, 3, "m");
                else if (totalMicrometers >= 1e5)
                    return (1e-4, 2, "cm");
                else if (totalMicrometers >= 1e4)
                    return (1e-3, 2, "mm");
                else if (totalMicrometers >= 1e3)
                    return (1e-3, 3, "mm");
                else if (totalMicrometers >= 100)
                    return (1.0, 1, "µm");
                else if (totalMicrometers >= 10)
                    return (1.0, 2, "µm");
                else
                    return (1.0, 3, "µm");
            }
        }

        /// <summary>
        /// Returns meters per one of the named unit, so value × factor gives meters. Several
        /// spellings of micro are accepted: plain u, the micro sign and Greek mu. A null or unknown
        /// string hits the default branch and throws.
        /// </summary>
        public static double GetUnitFactor(string unit)
        {
            switch (unit)
            {
                case "m":
                    return 1.0;

                case "cm":
                    return 0.01;
                case "mm":
                    return 0.001;
                case "um":
                case "µm":
                case "μm":
                case "u":
                case "µ":
                case "μ":
                    return 0.000001;
                case "nm":
                    return 0.000000001;
                case "A":
                case "Å":
                    return 0.0000000001;
                case "pm":
                    return 0.000000000001;

                case "in":
                case "inch":
                case "i":
                    // The inch and mil factors are derived from the per-meter constants, so they
                    // match FromInches and FromMils.
                    return 1.0 / InchesPerMeter;
                case "mil":
                    return 1.0 / MilsPerMeter;

                default:
                    throw new ArgumentException("Not a valid distance unit", "unit");
            }
        }

        /// <summary>
        /// For example, FromSpecified(5, "mm") stores 0.005 m. The result is never reciprocal, and
        /// an unknown unit throws through GetUnitFactor.
        /// </summary>
        public static DistanceUnitItem FromSpecified(double value, string unit)
        {           
            return new DistanceUnitItem(value * GetUnitFactor(unit));
        }

        public static DistanceUnitItem FromMeters(double meters)
        {
            return new DistanceUnitItem(meters);
        }

        /// <summary>
        /// The per-meter amount is stored unchanged; only the reciprocal flag marks it as an
        /// inverse length.
        /// </summary>
        public static DistanceUnitItem FromPerMeters(double perMeters)
        {
            return new DistanceUnitItem(perMeters, true);
        }

        public static DistanceUnitItem FromCentimeters(double centimeters)
        {
            return new DistanceUnitItem(centimeters * 0.01);
        }

        public static DistanceUnitItem FromMillimeters(double millimeters)
        {
            return new DistanceUnitItem(millimeters * 0.001);
        }

        public static DistanceUnitItem FromPerMillimeters(double perMillimeters)
        {
            // Per-millimeter to per-meter multiplies by 1000, e.g. 2 per mm is stored as 2000 per
            // m.
            return new DistanceUnitItem(perMillimeters * 1000.0, true);
        }

        public static DistanceUnitItem FromMicrometers(double micrometers)
        {
            return new DistanceUnitItem(micrometers * 0.000001);
        }

        public static DistanceUnitItem FromPerMicrometers(double perMicrometers)
        {
            return new DistanceUnitItem(perMicrometers * 1000000.0, true);
        }

        public static DistanceUnitItem FromNanometers(double nanometers)
        {
            return new DistanceUnitItem(nanometers * 1E-9);
        }

        public static DistanceUnitItem FromPicometers(double picometers)
        {
            return new DistanceUnitItem(picometers * 1E-12);
        }

        public static DistanceUnitItem FromPerNanometers(double perNanometers)
        {
            return new DistanceUnitItem(perNanometers * 1E+9, true);
        }

        public static DistanceUnitItem FromInches(double inches)
        {
            return new DistanceUnitItem(inches / InchesPerMeter);
        }

        public static DistanceUnitItem FromMils(double mils)
        {
            return new DistanceUnitItem(mils / MilsPerMeter);
        }

        /// <summary>
        /// Micro spellings collapse to "µm" and inch spellings to "inch". "A", "Å", null and
        /// unknown strings get empty text, so a reciprocal unknown unit yields only "-¹".
        /// </summary>
        public static string GetUnitText(string unitFormat, bool isReciprocal)
        {
            string unitText = string.Empty;
            switch (unitFormat)
            {
                case "cm":
                case "mm":
                case "nm":
                case "pm":
                case "mil":
                case "m":
                    unitText = unitFormat;
                    break;
                case "um":
                case "µm":
                case "μm":
                case "u":
                case "µ":
                case "μ":
                    unitText = "µm";
                    break;
                case "in":
                case "inch":
                case "i":
                    unitText = "inch";
                    break;
            }
            // The suffix is appended after the lookup, e.g. "mm" becomes "mm-¹".
            if (isReciprocal)
                unitText += "-¹";

            return unitText;
        }

        /// <summary>
        /// Unlike GetUnitFactor this never throws: null, "A", "Å" and unknown strings all fall back
        /// to Micrometers.
        /// </summary>
        public static ScalingMeasuredUnit GetScalingMeasuredUnit(string unitFormat)
        {
            switch (unitFormat)
            {
                case "m":
                    return ScalingMeasuredUnit.Meters;
                case "cm":
                    return ScalingMeasuredUnit.Centimeters;
                case "mm":
                    return ScalingMeasuredUnit.Millimeters;
                case "nm":
                    return ScalingMeasuredUnit.Nanometers;
                case "pm":
                    return ScalingMeasuredUnit.Picometers;
                case "mil":
                    return ScalingMeasuredUnit.Mils;
                case "um":
                case "µm":
                case "μm":
                case "u":
                case "µ":
                case "μ":
                    return ScalingMeasuredUnit.Micrometers;
                case "in":
                case "inch":
                case "i":
                    return ScalingMeasuredUnit.Inches;
                default:
                    return ScalingMeasuredUnit.Micrometers;
            }
        }

        /// <summary>
        /// Takes the member name as text, such as "Inches", rather than the enum value;
        /// unrecognised names fall back to "µm".
        /// </summary>
        public static string ScalingMeasuredUnitToUnitFormat(string measuredUnit)
        {
            switch (measuredUnit)
            {
                case "Meters":
                    return "m";
                case "Centimeters":
                    return "cm";
                case "Millimeters":
                    return "mm";
                case "Micrometers":
                    return "µm";
                case "Nanometers":
                    return "nm";
                case "Picometers":
                    return "pm";
                case "Inches":
                    return "in";
                case "Mils":
                    return "mil";
                default:
                    return "µm";
            }
        }

        public override string ToString()
        {
            return GetFormattedValue(provider: System.Globalization.CultureInfo.CurrentCulture).Text;
        }

        /// <summary>
        /// A normal item divides by meters-per-unit, e.g. 0.005 m / 0.001 = 5 mm. A reciprocal item
        /// multiplies, e.g. 2000 per m × 0.001 = 2 per mm. An unknown unit throws.
        /// </summary>
        public double GetValue(string unit)
        {
            double unitFactor = GetUnitFactor(unit);
            return IsReciprocal ? meters * unitFactor : meters / unitFactor;
        }

        #region UnitItem overrides

        protected override UnitItem CloneCore()
        {
            return new DistanceUnitItem(meters);
        }

        protected override void MergeCore(UnitItem other)
        {
            DistanceUnitItem distanceUnit = other as DistanceUnitItem;
            if (distanceUnit != null)
            {
                meters = distanceUnit.meters;
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
        }

        /// <summary>
        /// A missing attribute leaves meters untouched, so a freshly constructed item keeps its
        /// one-meter default.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Distance is always metric, so no conversion occurs
            // Be sure to keep backwards compatible naming scheme

            if (st.HasAttribute("Meters"))
                meters = st.GetAttributeValue("Meters", 1e-6);
        }

        protected override double GetValueCore()
        {
            return this.meters;
        }

        protected override void SetValueCore(double value)
        {
            this.meters = value;
        }

        protected override string GetUnitCore()
        {
            return "m";
        }

        /// <summary>
        /// The factor converts meters into the requested unit, the inverse of GetUnitFactor. A null
        /// or unmatched format keeps the factor at 1, so the number is printed in meters while
        /// GetUnitText returns empty text. For a reciprocal item the factor is inverted: 2000 per m
        /// as "mm" → 2000 × 1/1000 = 2 with "mm-¹".
        /// </summary>
        protected override FormattedValue GetFormattedValueCore(string? unitFormat, string? valueFormat, IFormatProvider provider)
        {
            double unitFactor = 1.0;
            string unitText = string.Empty;
            switch (unitFormat)
            {
                case "m":
                    unitFactor = 1.0;
                    break;
                case "cm":
                    unitFactor = 100;
                    break;
                case "mm":
                    unitFactor = 1000;
                    break;
                case "um":
                case "µm":
                case "μm":
                case "u":
                case "µ":
                case "μ":
                    unitFactor = 1000000;
                    break;
                case "nm":
                    unitFactor = 1000000000;
                    break;
                case "pm":
                    unitFactor = 1000000000000;
                    break;
                case "in":
                case "inch":
                case "i":
                    unitFactor = InchesPerMeter;
                    break;
                case "mil":
                    unitFactor = MilsPerMeter;
                    break;
            }
            if (IsReciprocal)
                unitFactor = 1.0 / unitFactor;

            // The default format gives up to three decimals, e.g. 0.0254 m as "mm" prints 25.4.
            valueFormat = valueFormat ?? "0.###";
            double distance = meters * unitFactor;
            string distanceText = distance.ToString(valueFormat, provider);

            unitText = GetUnitText(unitFormat!, IsReciprocal);

            return new FormattedValue(distance, distanceText, unitText);
        }

        /// <summary>
        /// Picks the largest listed unit in which the magnitude is at least 1, using the absolute
        /// value so negatives match positives. For example, 0.0005 m gives "µm" and reciprocal 2000
        /// per m gives "mm". "cm" is never suggested, and zero gives "pm" for normal items and "m"
        /// for reciprocal ones.
        /// </summary>
        protected override string GetSuggestedUnitFormatCore()
        {
            string suggested;
            var m = Math.Abs(this.meters);
            if (IsReciprocal)
            {
                if (m >= 1000000000)
                    suggested = "nm";
                else if (m >= 1000000)
                    suggested = "µm";
                else if (m >= 1000)
                    suggested = "mm";
                else
                    suggested = "m";
            }
            else
            {
                if (m >= 1)
                    suggested = "m";
                else if (m >= 0.001)
                    suggested = "mm";
                else if (m >= 0.000001)
                    suggested = "µm";
                else if (m >= 0.000000001)
                    suggested = "nm";
                else
                    suggested = "pm";
            }
            return suggested;
        }

        /// <summary>
        /// Inch is listed under the key "i" and micro under the micro sign; both spellings are
        /// handled by the formatting and unit-text switches.
        /// </summary>
        protected override MetadataListItemCollection GetAvailableUnitFormatsCore()
        {
            MetadataListItemCollection list = new MetadataListItemCollection();
            list.Add(new MetadataListItem("m", "Meter", "S_Meter"));
            list.Add(new MetadataListItem("cm", "Centimeter", "S_Centimeter"));
            list.Add(new MetadataListItem("mm", "Millimeter", "S_Millimeter"));
            list.Add(new MetadataListItem("µm", "Micrometer", "S_Micrometer"));
            list.Add(new MetadataListItem("nm", "Nanometer", "S_Nanometer"));
            list.Add(new MetadataListItem("pm", "Picometer", "S_Picometer"));
            list.Add(new MetadataListItem("i", "Inch", "S_Inch"));
            list.Add(new MetadataListItem("mil", "Mil", "S_Mil"));

            return list;
        }
        #endregion UnitItem overrides
    }
}
