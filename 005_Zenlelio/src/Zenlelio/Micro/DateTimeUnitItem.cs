/*
 * Wraps a DateTime as a UnitItem so it can be cloned, merged, stored in XML storage, exposed as a
 * double and formatted like the other unit items. The numeric value is the tick count, so setting
 * a value rebuilds the DateTime from ticks. Formatting hands the value format to DateTime.ToString
 * and returns an empty unit text.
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
    public class DateTimeUnitItem : UnitItem
    {
        /// <summary>
        /// Holds the wrapped moment; each override reads or replaces it.
        /// </summary>
        private DateTime dateTime;

        public DateTimeUnitItem()
        {
            // The parameterless form captures the local time at the moment of construction.
            this.dateTime = DateTime.Now;
        }

        public DateTimeUnitItem(DateTime dateTime)
        {
            this.dateTime = dateTime;
        }

        public int Millisecond { get { return dateTime.Millisecond; } }
        public int Second { get { return dateTime.Second; } }
        public int Minute { get { return dateTime.Minute; } }
        public int Hour { get { return dateTime.Hour; } }
        public int Day { get { return dateTime.Day; } }
        public int Month { get { return dateTime.Month; } }
        public int Year { get { return dateTime.Year; } }

        public static DateTimeUnitItem FromDateTime(DateTime dateTime)
        {
            return new DateTimeUnitItem(dateTime);
        }

        public DateTime ToDateTime()
        {
            // The copy is rebuilt from the tick count alone, so it has DateTimeKind.Unspecified
            // whatever kind the stored value had.
            return new DateTime(dateTime.Ticks);
        }

        public override string ToString()
        {
            return GetFormattedValue(provider: System.Globalization.CultureInfo.CurrentCulture).Text;
        }

        #region UnitItem overrides

        protected override UnitItem CloneCore()
        {
            return new DateTimeUnitItem(this.dateTime);
        }

        protected override void MergeCore(UnitItem other)
        {
            // An argument of any other type is ignored; only another DateTimeUnitItem copies its
            // moment across.
            DateTimeUnitItem distanceUnit = other as DateTimeUnitItem;
            if (distanceUnit != null)
            {
                this.dateTime = distanceUnit.dateTime;
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            st.SetAttributeValue("DateTime", dateTime);
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            this.dateTime = st.GetAttributeValue("DateTime", this.dateTime);
        }

        protected override double GetValueCore()
        {
            // Exposes the moment as its count of 100-nanosecond ticks, converted to double.
            return this.dateTime.Ticks;
        }

        protected override void SetValueCore(double value)
        {
            // The cast truncates any fractional part back to whole ticks, and the rebuilt value
            // has DateTimeKind.Unspecified.
            this.dateTime = new DateTime((long)value);
        }

        protected override string GetUnitCore()
        {
            return string.Empty;
        }

        protected override FormattedValue GetFormattedValueCore(string? unitFormat, string? valueFormat, IFormatProvider provider)
        {
            // A null valueFormat reaches DateTime.ToString, which then uses its general format;
            // the unit text stays empty because a timestamp carries no unit.
            string valueText = dateTime.ToString(valueFormat!, provider);
            string unitText = string.Empty;
            return new FormattedValue(this.Value, valueText, unitText);
        }

        protected override string GetSuggestedUnitFormatCore()
        {
            return string.Empty;
        }

        protected override MetadataListItemCollection GetAvailableUnitFormatsCore()
        {
            return new MetadataListItemCollection();
        }

        #endregion UnitItem overrides
    }
}
