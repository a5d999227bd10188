/*
 * Holds a percentage as a plain double and formats it either as percent or, multiplied by ten, as
 * per mille. FromRatio turns a part and a whole into percent. The overrides clone, merge, get and
 * set that single value. Formatting picks the factor and unit text from the unit format and falls
 * back to percent for anything unrecognised.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using Zenlelio.Micro.SharedPatterns;

namespace Zenlelio.Micro
{
    [DataContract]
    [DebuggerDisplay("{Id}: {GetType().Name} {Text}")]
    public class PercentageUnitItem : UnitItem
    {
        [DataMember]
        private double percent;

        public PercentageUnitItem(double percent)
        {
            this.percent = percent;
        }

        /// <summary>
        /// Leaves percent at zero and cannot be called from outside the class.
        /// </summary>
        private PercentageUnitItem()
        {
        }

        public static PercentageUnitItem FromValue(double percent)
        {
            return new PercentageUnitItem(percent);
        }

        public static PercentageUnitItem FromRatio(double value, double maxValue)
        {
            // Divides before scaling, so 3 of 4 gives 75. A maxValue of zero produces infinity or
            // NaN through double division rather than an exception.
            return new PercentageUnitItem(value / maxValue * 100);
        }

        public override string ToString()
        {
            // Calls the core method directly with null formats, so the text always uses "pc" and
            // "0.##", e.g. 12.5 → "12.5 %".
            return GetFormattedValueCore(null, null, System.Globalization.CultureInfo.CurrentCulture).Text;
        }

        #region UnitItem overrides

        protected override UnitItem CloneCore()
        {
            return new PercentageUnitItem(percent);
        }

        protected override void MergeCore(UnitItem other)
        {
            PercentageUnitItem percentageUnit = other as PercentageUnitItem;
            if (percentageUnit != null)
            {
                percent = percentageUnit.percent;
            }
        }

        protected override double GetValueCore()
        {
            return percent;
        }

        protected override void SetValueCore(double value)
        {
            percent = value;
        }

        protected override string GetUnitCore()
        {
            return "%";
        }

        protected override FormattedValue GetFormattedValueCore(string? unitFormat, string? valueFormat, IFormatProvider provider)
        {
            double unitFactor;
            // "pm" multiplies by ten, so 12.5 percent shows as 125 with "%%". Null or any other
            // string is rewritten to "pc", which lets GetUnitText find "%".
            switch (unitFormat)
            {
                case "pc":
                    unitFactor = 1;
                    break;
                case "pm":
                    unitFactor = 10;
                    break;
                default:
                    unitFormat = "pc";
                    unitFactor = 1;
                    break;
            }
            valueFormat = valueFormat ?? "0.##";
            double val = percent * unitFactor;
            string valueText = val.ToString(valueFormat, provider);

            string unitText = GetUnitText(unitFormat!, IsReciprocal);

            return new FormattedValue(val, valueText, unitText);
        }

        protected override string GetSuggestedUnitFormatCore()
        {
            return "pc";
        }

        protected override MetadataListItemCollection GetAvailableUnitFormatsCore()
        {
            MetadataListItemCollection list = new MetadataListItemCollection();
            list.Add(new MetadataListItem("pc", "Percent (%)", "S_PercentUnit"));            
            list.Add(new MetadataListItem("pm", "Permille (%%)", "S_PermilleUnit"));
            return list;
        }

        #endregion UnitItem overrides

        /// <summary>
        /// Unknown formats get empty text, and reciprocal items get a "-¹" suffix.
        /// </summary>
        private static string GetUnitText(string unitFormat, bool isReciprocal)
        {
            string unitText = string.Empty;
            switch (unitFormat)
            {
                case "pc":
                    unitText = "%";
                    break;
                case "pm":
                    unitText = "%%";
                    break;                
            }
            if (isReciprocal)
                unitText += "-¹";

            return unitText;
        }
    }
}
