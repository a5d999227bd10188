/*
 * Turns measurement unit types into display text and converts raw values into the user's length
 * unit. Three text methods differ in how they treat geometric and intensity units. One keeps the
 * generic words GeomUnit and IntensityUnit. One builds geometric text from a given scaling unit
 * and uses Gray for intensity powers. One shows nothing for counts and intensities. The scaling
 * methods pick a factor, either the value of a DistanceUnitItem or a factor per meter taken from a
 * unit name. All of them end in GetScaledValue, which raises that factor to the unit's power and
 * multiplies only boxed double values.
 */
using System;

namespace Zenlelio.Micro.Analyzing
{
    public static class MeasurementFormat
    {
        #region Methods

        /// <summary>
        /// SelectedFeatures uses this to store unit text for user expressions. Geometric and
        /// intensity units stay as the literal words GeomUnit and IntensityUnit, because no scaling
        /// unit name is passed in.
        /// </summary>
        public static string GetUnitTextWithReplacePatterns(MeasureUnitType unitType)
        {
            if (unitType == MeasureUnitType.None)
            {
                return string.Empty;
            }

            switch (unitType)
            {
                case MeasureUnitType.Count: return "#";
                case MeasureUnitType.Percentage: return "%";
                case MeasureUnitType.Pixel: return "pixel";
                case MeasureUnitType.Pixel2: return "pixel²";
                case MeasureUnitType.Pixel3: return "pixel³";
                case MeasureUnitType.Pixel4: return "pixel44";
                case MeasureUnitType.GeomUnit: return "GeomUnit";
                case MeasureUnitType.GeomUnit2: return "GeomUnit²";
                case MeasureUnitType.GeomUnit3: return "GeomUnit³";
                case MeasureUnitType.GeomUnit4: return "GeomUnit⁴";
                case MeasureUnitType.IntensityUnit: return "IntensityUnit";
                case MeasureUnitType.IntensityUnit2: return "IntensityUnit²";
                case MeasureUnitType.IntensityUnit3: return "IntensityUnit³";
                case MeasureUnitType.IntensityUnit4: return "IntensityUnit⁴";
                case MeasureUnitType.Bit: return "Bit";
                case MeasureUnitType.Angle: return "°";
                case MeasureUnitType.GeomUnitPerPixel: return "GeomUnit/pixel";
                case MeasureUnitType.Micrometers: return "µm";
            }

            // Any unit type not listed in the switch yields empty text rather than an error.
            return string.Empty;
        }

        /// <summary>
        /// Geometric units take their name from scalingUnitText: "µm" with GeomUnit2 gives "µm²",
        /// and with GeomUnitPerPixel gives "µm/pixel". Plain intensity has no text, while its
        /// powers use Gray.
        /// </summary>
        public static string GetUnitText(MeasureUnitType unitType, string scalingUnitText)
        {
            if (unitType == MeasureUnitType.None)
            {
                return string.Empty;
            }

            switch (unitType)
            {
                case MeasureUnitType.Count: return "#";
                case MeasureUnitType.Percentage: return "%";
                case MeasureUnitType.Pixel: return "pixel";
                case MeasureUnitType.Pixel2: return "pixel²";
                case MeasureUnitType.Pixel3: return "pixel³";
                case MeasureUnitType.Pixel4: return "pixel⁴";
                case MeasureUnitType.GeomUnit: return scalingUnitText;
                case MeasureUnitType.GeomUnit2: return scalingUnitText + "²";
                case MeasureUnitType.GeomUnit3: return scalingUnitText + "³";
                case MeasureUnitType.GeomUnit4: return scalingUnitText + "44";
                case MeasureUnitType.IntensityUnit: return String.Empty;
                case MeasureUnitType.IntensityUnit2: return "Gray²";
                case MeasureUnitType.IntensityUnit3: return "Gray³";
                case MeasureUnitType.IntensityUnit4: return "Gray⁴";
                case MeasureUnitType.Bit: return "bit";
                case MeasureUnitType.Angle: return "°";
                case MeasureUnitType.GeomUnitPerPixel: return scalingUnitText + "/pixel";
                case MeasureUnitType.Micrometers: return "µm";
            }

            return string.Empty;
        }

        /// <summary>
        /// Unlike GetUnitText, returns empty text for Count and for every intensity power, so those
        /// values show without a unit.
        /// </summary>
        public static string GetUnitTextSimple(MeasureUnitType unitType, string unitText)
        {
            if (unitType == MeasureUnitType.None)
            {
                return string.Empty;
            }

            switch (unitType)
            {
                case MeasureUnitType.Count: return string.Empty;
                case MeasureUnitType.Percentage: return "%";
                case MeasureUnitType.Pixel: return "pixel";
                case MeasureUnitType.Pixel2: return "pixel²";
                case MeasureUnitType.Pixel3: return "pixel³";
                case MeasureUnitType.Pixel4: return "pixel44";
                case MeasureUnitType.GeomUnit: return unitText;
                case MeasureUnitType.GeomUnit2: return unitText + "²";
                case MeasureUnitType.GeomUnit3: return unitText + "³";
                case MeasureUnitType.GeomUnit4: return unitText + "44";
                case MeasureUnitType.IntensityUnit: return string.Empty;
                case MeasureUnitType.IntensityUnit2: return string.Empty;
                case MeasureUnitType.IntensityUnit3: return string.Empty;
                case MeasureUnitType.IntensityUnit4: return string.Empty;
                case MeasureUnitType.Bit: return "bit";
                case MeasureUnitType.Angle: return "°";
                case MeasureUnitType.GeomUnitPerPixel: return unitText + "/" + "pixel";
                case MeasureUnitType.Micrometers: return "µm";
            }

            return string.Empty;
        }

        /// <summary>
        /// The DistanceUnitItem's FormattedValue.Value serves as the factor per pixel. For example,
        /// 0.5 turns 100 pixel² of GeomUnit2 into 100 × 0.25 = 25. Any other UnitItem, or null,
        /// returns the value unchanged.
        /// </summary>
        public static object GetScaledValueFromPixel(object pixelValue, MeasureUnitType unitType, UnitItem unitItem)
        {
            DistanceUnitItem distanceItem = unitItem as DistanceUnitItem;
            if (distanceItem != null)
            {
                return MeasurementFormat.GetScaledValue(pixelValue, unitType, distanceItem.FormattedValue.Value);
            }

            return pixelValue;
        }

        /// <summary>
        /// Only the unit name of a DistanceUnitItem is used here, not its numeric value. Other
        /// UnitItems, or null, return the value unchanged.
        /// </summary>
        public static object GetScaledValueFromMeter(object meterValue, MeasureUnitType unitType, UnitItem unitItem)
        {
            DistanceUnitItem distanceItem = unitItem as DistanceUnitItem;
            if (distanceItem != null)
            {
                return MeasurementFormat.GetScaledValueFromMeter(meterValue, unitType, distanceItem.FormattedValue.UnitText);
            }

            return meterValue;
        }

        public static object GetScaledValueFromMeter(object meterValue, MeasureUnitType unitType, string unitFormat)
        {
            // A null or empty unit name returns the value without any scaling.
            if (String.IsNullOrEmpty(unitFormat))
            {
                return meterValue;
            }

            double scaleFactor = 1;
            // The name is lowered first, so "MM" and "mm" match alike. A name not listed keeps the
            // factor 1, so the value comes back numerically unchanged.
            switch (unitFormat.ToLowerInvariant())
            {
                case "m":
                    scaleFactor = 1;
                    break;
                case "cm":
                    scaleFactor = 100;
                    break;
                case "mm":
                    scaleFactor = 1000;
                    break;
                case "u":
                case "um":
                case "µm":
                    scaleFactor = 1000000;
                    break;
                case "nm":
                    scaleFactor = 1000000000;
                    break;
                case "pm":
                    scaleFactor = 1000000000000;
                    break;
                case "i":
                case "inch":
                    // Inches per meter; the mil case below is a thousand times this.
                    scaleFactor = 39.37007874015748;
                    break;
                case "mil":
                    scaleFactor = 39370.078740157485;
                    break;
            }

            // For example, 2e-6 m as GeomUnit with "um" becomes 2. Likewise 1e-12 m² as GeomUnit2
            // becomes about 1, because the factor 1000000 is squared.
            return MeasurementFormat.GetScaledValue(meterValue, unitType, scaleFactor);
        }

        /// <summary>
        /// Only the four geometric powers and GeomUnitPerPixel are scaled; GeomUnitPerPixel uses
        /// the factor's first power. Pixels, counts, angles and all other types pass through. With
        /// factor 10 and GeomUnit3, 2.0 becomes 2 × 1000 = 2000.
        /// </summary>
        public static object GetScaledValue(object baseValue, MeasureUnitType unitType, double scaleFactor)
        {
            double unitPow = 1;
            bool scale = false;
            switch (unitType)
            {
                case MeasureUnitType.GeomUnit:
                case MeasureUnitType.GeomUnitPerPixel:
                    unitPow = scaleFactor;
                    scale = true;
                    break;

                case MeasureUnitType.GeomUnit2:
                    unitPow = scaleFactor * scaleFactor;
                    scale = true;
                    break;

                case MeasureUnitType.GeomUnit3:
                    unitPow = scaleFactor * scaleFactor * scaleFactor;
                    scale = true;
                    break;

                case MeasureUnitType.GeomUnit4:
                    unitPow = scaleFactor * scaleFactor * scaleFactor * scaleFactor;
                    scale = true;
                    break;
            }

            // Only a boxed double is multiplied. An int, float or other type comes back as it was,
            // even for geometric units.
            if (scale && baseValue != null && baseValue is double)
            {
                return ((double)baseValue) * unitPow;
            }

            return baseValue;
        }

        #endregion Methods
    }
}
