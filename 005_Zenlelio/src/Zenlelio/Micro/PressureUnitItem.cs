/*
 * Stores a pressure in pascals and converts to and from torr and millibar through two fixed
 * pascals-per-unit constants. GetUnitFactor maps "Pa", "Torr" and "mbar" to those constants and
 * throws for anything else. The factories multiply into pascals, while the Total* getters,
 * GetValue and formatting divide back out. The reciprocal flag from the base flips the direction
 * of GetValue and adds a "-¹" suffix to unit text, but it does not change the formatted number.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Windows;
using Zenlelio.Micro.SharedPatterns;

namespace Zenlelio.Micro
{
    [DataContract]
    [DebuggerDisplay("{Id}: {GetType().Name} {Text}")]
    public class PressureUnitItem : UnitItem
    {
        /// <summary>
        /// Pascals per unit: 1 mbar = 100 Pa, and 1 Torr = 101325 / 760 Pa, a standard atmosphere
        /// split into 760 parts.
        /// </summary>
        public const double PaInMillibar = 100.0;
        public const double PaInTorr = 133.32236842105263;

        [DataMember]
        private double pascals;

        public PressureUnitItem()
        {
            // The default pressure is zero pascals.
            this.pascals = 0.0;
        }

        public PressureUnitItem(double pascals)
        {
            this.pascals = pascals;
        }

        public PressureUnitItem(double pascals, bool isReciprocal) : base(isReciprocal)
        {
            this.pascals = pascals;
        }

        public double TotalTorr
        {
            // Ignores the reciprocal flag, e.g. 101325 Pa / PaInTorr = 760 Torr.
            get { return pascals / PaInTorr; }
        }

        public double TotalMillibar
        {
            get { return pascals / PaInMillibar; }
        }

        public double TotalPascals
        {
            get { return pascals; }
            set { pascals = value; }
        }

        /// <summary>
        /// The names are case-sensitive, so "torr", "Mbar" or null throw ArgumentException.
        /// </summary>
        public static double GetUnitFactor(string unit)
        {
            switch (unit)
            {
                case "Pa":
                    return 1.0;
                case "Torr":
                    return PaInTorr;
                case "mbar":
                    return PaInMillibar;
                default:
                    throw new ArgumentException("Not a valid pressure unit", "unit");
            }
        }

        public static PressureUnitItem FromSpecified(double value, string unit)
        {
            // For example, FromSpecified(760, "Torr") stores about 101325 Pa.
            return new PressureUnitItem(value * GetUnitFactor(unit));
        }

        public static PressureUnitItem FromPascals(double pascals)
        {
            return new PressureUnitItem(pascals);
        }

        public static PressureUnitItem FromTorr(double torr)
        {
            return new PressureUnitItem(torr * PaInTorr);
        }

        public static PressureUnitItem FromMillibar(double millibar)
        {
            return new PressureUnitItem(millibar * PaInMillibar);
        }

        public override string ToString()
        {
            return GetFormattedValue(provider: System.Globalization.CultureInfo.CurrentCulture).Text;
        }

        public double GetValue(string unit)
        {
            double unitFactor = GetUnitFactor(unit);
            // A normal item divides, e.g. 1000 Pa in "mbar" → 10. A reciprocal item multiplies,
            // converting per-pascal into per-unit.
            return IsReciprocal ? pascals * unitFactor : pascals / unitFactor;
        }

        #region UnitItem overrides

        protected override UnitItem CloneCore()
        {
            return new PressureUnitItem(pascals);
        }

        protected override void MergeCore(UnitItem other)
        {
            PressureUnitItem pressureUnit = other as PressureUnitItem;
            if (pressureUnit != null)
            {
                pascals = pressureUnit.pascals;
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Reads the value only when the "pascals" attribute exists; otherwise the current
            // value stays.
            if (st.HasAttribute("pascals"))
                pascals = st.GetAttributeValue("pascals", 0);
        }

        protected override double GetValueCore()
        {
            return this.pascals;
        }

        protected override void SetValueCore(double value)
        {
            this.pascals = value;
        }

        protected override string GetUnitCore()
        {
            return "Pa";
        }

        /// <summary>
        /// A null or unmatched format keeps the factor at 1, so the number is in pascals while the
        /// unit text is empty. The factor is never inverted for reciprocal items. With the "0.###"
        /// default, 101325 Pa as "mbar" prints 1013.25.
        /// </summary>
        protected override FormattedValue GetFormattedValueCore(string? unitFormat, string? valueFormat, IFormatProvider provider)
        {
            double unitFactor = 1.0;

            switch (unitFormat)
            {
                case "Pa":
                    unitFactor = 1.0;
                    break;
                case "Torr":
                    unitFactor = 1.0 / PaInTorr;
                    break;
                case "mbar":
                    unitFactor = 1.0 / PaInMillibar;
                    break;
            }

            valueFormat = valueFormat ?? "0.###";
            double pressure = pascals * unitFactor;
            string pressureText = pressure.ToString(valueFormat, provider);

            string unitText = GetUnitText(unitFormat!, IsReciprocal);

            return new FormattedValue(pressure, pressureText, unitText);
        }

        /// <summary>
        /// Always suggests pascals, whatever the magnitude.
        /// </summary>
        protected override string GetSuggestedUnitFormatCore()
        {
            string suggested = "Pa";
            var m = Math.Abs(pascals);

            return suggested;
        }

        /// <summary>
        /// The keys match those accepted by GetUnitFactor and the formatting switch.
        /// </summary>
        protected override MetadataListItemCollection GetAvailableUnitFormatsCore()
        {
            MetadataListItemCollection list = new MetadataListItemCollection();

            list.Add(new MetadataListItem("Pa", "Pascal", "Pascal"));
            list.Add(new MetadataListItem("Torr", "Torr", "Torr"));
            list.Add(new MetadataListItem("mbar", "Millibar", "Millibar"));

            return list;
        }
        #endregion UnitItem overrides

        /// <summary>
        /// Unknown or null formats yield empty text before the reciprocal suffix is added.
        /// </summary>
        private static string GetUnitText(string unitFormat, bool isReciprocal)
        {
            string unitText = string.Empty;
            switch (unitFormat)
            {
                case "Pa":
                    unitText = unitFormat;
                    break;
                case "Torr":
                    unitText = "Torr";
                    break;
                case "mbar":
                    unitText = "mbar";
                    break;
            }
            if (isReciprocal)
                unitText += "-¹";

            return unitText;
        }
    }
}
