/*
 * Works out "nice" numeric axis scaling for a chart: given a data range and a label budget, it
 * picks a major tick step from an allowed number series, the axis bounds, a starting tick, a minor
 * step and a label format string. Callers set the input properties, call Update, and then read the
 * output properties; setters do not recompute anything. The static GoodGuess methods estimate the
 * label budget from axis length and character size, and their result can be passed in as
 * MaxNumberOfLabels. The static CalculateClosestNumber methods snap a positive value to a 1-5-10,
 * 1-2-5-10 or power-of-two series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Zenlelio.Micro.Data
{
    public class SmartAxisLabels
    {
        SmartAxisLabelMode labelCategory = SmartAxisLabelMode.Allowed_1_2_5_10;
        bool forceRoundingToInteger;
        int maxNumberOfLabels;
        double minDataValue;
        double maxDataValue;

        /// <summary>
        /// These output fields keep these start values, or the results of the last Update, until
        /// Update runs again.
        /// </summary>
        double maxAxisValue = 100;
        double majorTickStep = 10;
        double minorTickStep = 5;
        double seedValue;
        double minAxisValue;
        int decimalPlaces;
        string labelCastString = "0.0";

        public SmartAxisLabelMode LabelCategory
        {
            get
            {
                return labelCategory;
            }
            // Logarithmic is rejected here, so CalculateClosestAllowedNumber never sees it through
            // this property.
            set
            {
                if (value == SmartAxisLabelMode.Logarithmic)
                {
                    throw new NotImplementedException("SmartAxisLabelMode.Logarithmic not yet implemented");
                }    
                labelCategory = value; 
            }
        }

        public bool ForceRoundingToInteger
        {
            get{return forceRoundingToInteger;}
            set{forceRoundingToInteger = value;}
        }

        public int MaxNumberOfLabels
        {
            get { return maxNumberOfLabels; }
            set { maxNumberOfLabels = value; }
        }
        public double MinDataValue
        {
            get { return minDataValue; }
            set { minDataValue = value; }
        }
        public double MaxDataValue
        {
            get { return maxDataValue; }
            set { maxDataValue = value; }
        }

        public double MinAxisValue { get { return minAxisValue; } }
        public double MaxAxisValue { get { return maxAxisValue; } }
        public double SeedValue { get { return seedValue; } }
        public double MajorTickStep { get { return majorTickStep; } }
        public double MinorTickStep { get { return minorTickStep; } }
        public int DecimalPlaces { get { return decimalPlaces; } }
        public string LabelCastString { get { return labelCastString; } }

        public static int GoodGuessForMaxNumberOfLabels(double minDataValue, double maxDataValue, double axisLengthInPixels, SizeF charSizeInPixels, bool isAxisVertical, bool isTextVertical, bool forceIntegers)
        {
            int retVal;
            // When axis and text orientation differ, labels stack across their height. The count
            // is the length divided by 2.3 label heights, e.g. 300 px / 12 px / 2.3 = 10.87,
            // truncated to 10, and capped at 50.
            if (isAxisVertical == true && isTextVertical == false || isAxisVertical == false && isTextVertical == true)
            {
                retVal = (int)(axisLengthInPixels / charSizeInPixels.Height / 2.3);
                if (retVal > 50)
                {
                    retVal = 50;
                }
                return (retVal);
            }
            if ((isAxisVertical == false && isTextVertical == false) || (isAxisVertical == true && isTextVertical == true))
            {
                int decimals;
                double range = maxDataValue - minDataValue;
                if (range <= 0)
                {
                    return (0);
                }
                // Decimals come from the magnitude of the range, e.g. range 0.05 gives Log10 =
                // -1.30, floor -2, so 2 decimals. Ranges of 1 or more give 0.
                decimals = (int)Math.Max(-Math.Floor(Math.Log10(range)), 0);
                if (range == 1)
                {
                    decimals = 1;
                }
                if (forceIntegers == true)
                {
                    decimals = 0;
                }
                string CastStr = "0.";
                if (decimals > 0)
                {
                    for (int i = 0; i < decimals; i++)
                        CastStr += "0";
                }
                else
                {
                    double expNotationTest = Math.Log10(range);
                    if (expNotationTest > 4)
                    {
                        // The ';' splits a .NET custom format into positive and negative sections,
                        // so only non-negative values get exponent notation here.
                        CastStr += "0e00;0.0";
                    }
                }
                string minString = minDataValue.ToString(CastStr);
                string maxString = maxDataValue.ToString(CastStr);
                // Labels lie end to end, so the wider of the formatted min and max plus 2 spaces
                // sets the slot width. E.g. 3 chars, so 5 slots × 7 px × 1.05 = 36.75 px, gives
                // 400 px / 36.75 = 10.
                int charsMin = Math.Max(minString.Length, maxString.Length) + 2;
                retVal = (int)(axisLengthInPixels / (charsMin * charSizeInPixels.Width * 1.05));
                if (retVal > 50)
                {
                    retVal = 50;
                }

                return (retVal);
            }
            return (0);
        }

        public static int GoodGuessForMaxNumberOfDateLabels(DateTime minDateValue, DateTime maxDateValue, double axisLengthInPixels, SizeF charSizeInPixels,bool isAxisVertical, bool isTextVertical, ChartDateTimeType type)
        {
            int retVal;
            if (isAxisVertical == true && isTextVertical == false || isAxisVertical == false && isTextVertical == true)
            {
                retVal = (int)(axisLengthInPixels / charSizeInPixels.Height / 2.3);
                if (retVal > 50)
                {
                    retVal = 50;
                }
                return (retVal);
            }
            if ((isAxisVertical == false && isTextVertical == false) || (isAxisVertical == true && isTextVertical == true))
            {
                string minString=string.Empty;
                string maxString = string.Empty;
                // The two flags passed to DateTimeToString follow the type: OnlyDate passes (true,
                // false), OnlyTime passes (false, true), and any other value passes (true, true).
                if(type == ChartDateTimeType.OnlyDate)
                {
                    minString = ChartValuesConverters.DateTimeToString(minDateValue, true, false);
                    maxString = ChartValuesConverters.DateTimeToString(maxDateValue, true, false);
                }
                else if (type == ChartDateTimeType.OnlyTime)
                {
                    minString = ChartValuesConverters.DateTimeToString(minDateValue, false, true);
                    maxString = ChartValuesConverters.DateTimeToString(maxDateValue, false, true);
                }
                else
                {
                    minString = ChartValuesConverters.DateTimeToString(minDateValue, true, true);
                    maxString = ChartValuesConverters.DateTimeToString(maxDateValue, true, true);                
                }
                int charsMin = Math.Max(minString.Length, maxString.Length) + 2;
                retVal = (int)(axisLengthInPixels / (charsMin * charSizeInPixels.Width * 1.05));
                if (retVal > 50)
                {
                    retVal = 50;
                }
                return (retVal);
            }
            return (0);
        }

        public static int GoodGuessForMaxNumberOfLabelsInCategoryCharts(int minValue, int maxValue, double axisLengthInPixels, SizeF charSizeInPixels, bool isTextVertical)
        {
            int retVal;
            if (isTextVertical == true)
            {
                // Category labels written vertically are packed tighter than numeric ones, at 1.2
                // label heights each instead of 2.3.
                retVal = (int)(axisLengthInPixels / charSizeInPixels.Height / 1.2);
                if (retVal > 50)
                {
                    retVal = 50;
                }
                return (retVal);
            }
            string minString = minValue.ToString("0.");
            string maxString = maxValue.ToString("0.");
            int charsMin = Math.Max(minString.Length, maxString.Length) + 1;
            retVal = (int)(axisLengthInPixels / (charsMin * charSizeInPixels.Width * 1.05));
            if (retVal > 50)
            {
                retVal = 50;
            }    
            return retVal;
        }

        public static int GoodGuessForMaxNumberOfLabelsInCategoryCharts(List<object> values, double axisLengthInPixels, SizeF charSizeInPixels, bool isTextVertical)
        {
            int retVal;
            if (isTextVertical == true)
            {
                retVal = (int)(axisLengthInPixels / charSizeInPixels.Height / 1.2);
                if (retVal > 50)
                {
                    retVal = 50;
                }
                return (retVal);
            }
            // Null entries are skipped. An empty list, or one holding only nulls or empty strings,
            // leaves maxLength 0 and returns the cap of 50 instead of dividing by zero.
            int maxLength = 0;
            foreach (object obj in values)
            {
                if (obj != null)
                {
                    maxLength = Math.Max(obj.ToString().Length, maxLength);
                }
            }                    
            if (maxLength == 0)
            {
                return (50);
            }
            retVal = (int)(axisLengthInPixels / (maxLength * charSizeInPixels.Width * 1.05));
            if (retVal > 50)
            {
                retVal = 50;
            }
            return (retVal);
        }

        /// <summary>
        /// Expects x &gt; 0. Sub is the mantissa in [1, 10). "Round down" snaps to the nearest
        /// series member, so it can exceed x (8 gives 10). Rounding up always gives a value &gt;= x
        /// (37 gives 50).
        /// </summary>
        public static double CalculateClosestNumber_1_5_10(double x, bool doRoundDown)
        {
            double multiplier = 1;
            double expon = Math.Floor(Math.Log10(x));
            double sub = x / Math.Pow(10, expon); //0-10.
            if (doRoundDown == true)
            {
                if (sub < 2)
                {
                    multiplier = 1;
                }
                else if (sub < 7.5)
                {
                    multiplier = 5;
                }
                else
                {
                    multiplier = 10;
                }
            }
            else
            {
                if (sub <= 1)
                {
                    multiplier = 1;
                }
                else if (sub <= 5)
                {
                    multiplier = 5;
                }
                else
                {
                    multiplier = 10;
                }
            }
            return (multiplier * Math.Pow(10, expon));
            }

        /// <summary>
        /// Same scheme as the 1-5-10 version with 2 added. Rounding down, 1.4 gives 1, 2.9 gives 2
        /// and 3.0 gives 5. Rounding up, 2.1 gives 5.
        /// </summary>
        public static double CalculateClosestNumber_1_2_5_10(double x, bool doRoundDown)
        {
            double multiplier = 1;
            double expon = Math.Floor(Math.Log10(x));
            double sub = x / Math.Pow(10, expon); //0-10.
            if (doRoundDown == true)
            {
                if (sub < 1.5)
                {
                    multiplier = 1;
                }
                else if (sub < 3)
                {
                    multiplier = 2;
                }
                else if (sub < 7.5)
                {
                    multiplier = 5;
                }
                else
                {
                    multiplier = 10;
                }
            }
            else
            {
                if (sub <= 1)
                {
                    multiplier = 1;
                }
                else if (sub <= 2)
                {
                    multiplier = 2;
                }
                else if (sub <= 5)
                {
                    multiplier = 5;
                }
                else
                {
                    multiplier = 10;
                }
            }
            return (multiplier * Math.Pow(10, expon));
        }

        /// <summary>
        /// Rounds the base-2 exponent, e.g. 6 gives 4 down and 8 up.
        /// </summary>
        public static double CalculateClosestNumber_PowerOf2(double x, bool doRoundDown)
        {
            double expon = 1;
            if (doRoundDown == true)
            {
                expon = Math.Floor(Math.Log(x, 2));
            }
            else
            {
                expon = Math.Ceiling(Math.Log(x, 2));
            }

            return Math.Pow(2, expon);
        }

        /// <summary>
        /// Reads only the input fields and overwrites every output field except minorTickStep in
        /// the degenerate branch.
        /// </summary>
        public void Update()
        {
            //Recalculate everything
            if (maxDataValue <= minDataValue)
            {
                // An empty or inverted range collapses the axis to the single point minDataValue.
                // MinorTickStep keeps its previous value.
                majorTickStep=1;
                decimalPlaces = 1;

                minAxisValue = minDataValue;
                maxAxisValue = minDataValue;
                seedValue = minDataValue;
                labelCastString = "0.0";
                return;
            }

            // Clamping to 2 keeps the divisor (labels - 1) at 1 or more.
            int mMaxNumberOfLabels = maxNumberOfLabels;
            if (mMaxNumberOfLabels < 2)
            {
                mMaxNumberOfLabels = 2;
            }
            double range = maxDataValue - minDataValue;
            double allowedRange = range;

            if (forceRoundingToInteger == false)
            {
                // Trace: range 37, 6 labels, 1-2-5-10. 37 rounds up to 50, and 50 / 5 = 10 snaps
                // down to 10, so 0 decimal places. A step of 0.2 would give 1 place and 0.05 would
                // give 2.
                allowedRange = CalculateClosestAllowedNumber(range, false);
                majorTickStep = CalculateClosestAllowedNumber(allowedRange / (mMaxNumberOfLabels - 1), true);
                decimalPlaces = (int)Math.Max(-Math.Floor(Math.Log10(majorTickStep)), 0);
            }
            else
            {
                decimalPlaces = 0;//for integers only, never decimal.
                // The raw range is used here without rounding up. E.g. range 3 with 11 labels
                // gives 0.3, which snaps to 0.5. Math.Round(0.5, 0) is 0 under banker's rounding,
                // so Math.Max lifts it to 1.
                majorTickStep = CalculateClosestAllowedNumber(allowedRange / (mMaxNumberOfLabels - 1), true);
                majorTickStep = Math.Max(Math.Round(majorTickStep, decimalPlaces), 1);//and rounding
            }

            //it takes into account the number of decimal places
            double p = Math.Pow(10, decimalPlaces);

            // Bounds are the data limits rounded outward to the label precision (1.234 gives 1.2
            // and 5.678 gives 5.7 at one place), not to tick multiples.
            minAxisValue = Math.Floor(minDataValue * p) / p;
            maxAxisValue = Math.Ceiling(maxDataValue * p) / p;

            // The first tick is the largest step multiple at or below the minimum (min 13, step 5
            // gives 10). A range containing zero starts at 0 so that zero gets a tick.
            seedValue = Math.Floor(minDataValue / majorTickStep) * majorTickStep;
            if(minDataValue <= 0 && maxDataValue >= 0)
            {
                seedValue = 0;
            }

            labelCastString = BuildLabelCastString(decimalPlaces, majorTickStep);

            int minorTicksDiv = 2;
            // The step's digits, with both possible decimal separators removed, pick the
            // subdivision: a trailing 0 gives tenths (20 gives 2), a trailing 5 gives fifths (0.5
            // gives 0.1), and anything else gives halves (2 gives 1).
            string ticksStr = majorTickStep.ToString();
            ticksStr = ticksStr.Replace(".", string.Empty).Replace(",", string.Empty);
            if (ticksStr.EndsWith("00"))
            {
                minorTicksDiv = 10;
            }
            else if (ticksStr.EndsWith("0"))
            {
                minorTicksDiv = 10;
            }
            else if (ticksStr.EndsWith("5"))
            {
                minorTicksDiv = 5;
            }
            minorTickStep = majorTickStep / minorTicksDiv;
        }

        /// <summary>
        /// Checks the MaxNumberOfLabels field, not Update's clamped copy, and returns an empty
        /// string when it is below 2. Otherwise it builds "0." plus one zero per decimal place, or
        /// adds exponent notation when the step exceeds 10^4.
        /// </summary>
        private string BuildLabelCastString(int decPlaces, double tickStep)
        {
            string labelCast = "0.";
            if (maxNumberOfLabels < 2)
            {
                return(string.Empty);
            }

            if (decPlaces > 0)
            {
                for (int i = 0; i < decPlaces; i++)
                    labelCast += "0";
            }
            else
            {
                double expNotationTest = Math.Log10(tickStep);
                if (expNotationTest > 4)
                {
                    labelCast += "0e00";
                }
            }
            return(labelCast);
        }

        private double CalculateClosestAllowedNumber(double x, bool doRoundDown)
        {
            double retVal = x;
            // Any mode other than 1-5-10 or power-of-two falls through to the 1-2-5-10 series.
            switch (labelCategory)
            {
                case SmartAxisLabelMode.Allowed_1_5_10:
                    retVal = CalculateClosestNumber_1_5_10(x, doRoundDown);
                    break;
                case SmartAxisLabelMode.Allowed_1_2_5_10:
                default:
                    retVal = CalculateClosestNumber_1_2_5_10(x, doRoundDown);
                    break;
                case SmartAxisLabelMode.Allowed_PowerOf2:
                    retVal = CalculateClosestNumber_PowerOf2(x, doRoundDown);
                    break;
            }
            return retVal;
        }
    }
}
