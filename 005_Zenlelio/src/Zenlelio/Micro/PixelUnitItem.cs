/*
 * Holds a pixel count as a double and formats it in pixels or megapixels. Formatting scales by the
 * unit format. The suggested format switches to megapixels from one million pixels upward, but
 * only for non-reciprocal items. The overrides clone, merge, get and set the single pixels field.
 */
using System.Runtime.Serialization;
using System.Windows;
using System;
using Zenlelio.Micro.SharedPatterns;
using System.Diagnostics;

namespace Zenlelio.Micro
{
    [DataContract]
    [DebuggerDisplay("{Id}: {GetType().Name} {Text}")]
    public class PixelUnitItem : UnitItem
    {
        [DataMember]
        private double pixels;

        public PixelUnitItem()
        {
            // The default count is one pixel.
            this.pixels = 1;
        }

        public PixelUnitItem(double pixels)
        {
            this.pixels = pixels;
        }

        public PixelUnitItem(double pixels, bool isReciprocal):base(isReciprocal)
        {
            this.pixels = pixels;
        }

        #region UnitItem overrides

        protected override UnitItem CloneCore()
        {
            return new PixelUnitItem(pixels);
        }

        protected override void MergeCore(UnitItem other)
        {
            PixelUnitItem pixelUnit = other as PixelUnitItem;
            if (pixelUnit != null)
            {
                pixels = pixelUnit.pixels;
            }
        }

        protected override double GetValueCore()
        {
            return this.pixels;
        }

        protected override void SetValueCore(double value)
        {
            this.pixels = value;
        }

        protected override string GetUnitCore()
        {
            return "pixel";
        }

        protected override FormattedValue GetFormattedValueCore(string? unitFormat, string? valueFormat, IFormatProvider provider)
        {
            // Only "mpx" scales, by 1e-6. "px", null and other strings leave the count as is, and
            // GetUnitText labels them "pixel".
            double unitFactor = 1.0;

            switch (unitFormat)
            {
                case "px":
                    break;
                case "mpx":
                    unitFactor = 0.000001;
                    break;
            }

            // The default format has no digit before the point, so values below one print without
            // a leading zero, e.g. 0.5 → ".5".
            valueFormat = valueFormat ?? ".##";

            double val = pixels * unitFactor;
            string valueText = val.ToString(valueFormat, provider);

            string unitText = GetUnitText(unitFormat!, IsReciprocal);

            return new FormattedValue(val, valueText, unitText);
        }

        protected override string GetSuggestedUnitFormatCore()
        {
            string suggested = "px";
            double m = Math.Abs(pixels);
            // For example, 12 000 000 px suggests "mpx", which then formats as 12 with "MPixel".
            if ((IsReciprocal == false) && (m >= 1000000))
                suggested = "mpx";
            return suggested;
        }

        protected override MetadataListItemCollection GetAvailableUnitFormatsCore()
        {
            MetadataListItemCollection list = new MetadataListItemCollection();
            list.Add(new MetadataListItem("px", "Pixel", "S_Pixel"));
            list.Add(new MetadataListItem("mpx", "Megapixel", "S_Megapixel"));
            return list;
        }

        #endregion UnitItem overrides

        /// <summary>
        /// "px" and any unmatched format share the default label "pixel".
        /// </summary>
        private static string GetUnitText(string unitFormat, bool isReciprocal)
        {
            string unitText = string.Empty;
            switch (unitFormat)
            {
                case "px":
                default:
                    unitText = "pixel";
                    break;
                case "mpx":
                    unitText = "MPixel";
                    break;
            }
            if (isReciprocal)
                unitText += "-¹";

            return unitText;
        }        
    }
}
