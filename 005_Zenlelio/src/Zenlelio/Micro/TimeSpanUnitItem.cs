using System;
using System.Runtime.Serialization;

namespace Zenlelio.Micro
{	
    [DataContract]
	[System.Diagnostics.DebuggerDisplay("{Id}: {GetType().Name} {Text}")]
	public class TimeSpanUnitItem : UnitItem
	{
		#region Private data

		[DataMember] private TimeSpan timeSpan;
		#endregion

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="TimeSpanUnitItem"/> class.
		/// </summary>
		/// <param name="timeSpan">The time span.</param>
		public TimeSpanUnitItem(TimeSpan timeSpan)
		{
			this.timeSpan = timeSpan;
		}

		#endregion

		#region Accessing

		public int Milliseconds => timeSpan.Milliseconds;

        public int Seconds => timeSpan.Seconds;

        public int Minutes => timeSpan.Minutes;

        public int Hours => timeSpan.Hours;

        public int Days => timeSpan.Days;

        /// <summary>
        /// Derived from milliseconds, so a span of 1 tick gives 0.1 ms * 1e6 = 100000 ns.
        /// </summary>
        public double TotalNanoseconds => timeSpan.TotalMilliseconds * 1e6;

        public double TotalMicroseconds => timeSpan.TotalMilliseconds * 1e3;

        public double TotalMilliseconds => timeSpan.TotalMilliseconds;

        public double TotalSeconds => timeSpan.TotalSeconds;

        public double TotalMinutes => timeSpan.TotalMinutes;

        public double TotalHours => timeSpan.TotalHours;

        public double TotalDays => timeSpan.TotalDays;

        #endregion

        #region Main API

        /// <summary>
        /// Returns a new instance of <see cref="TimeSpanUnitItem"/>.
        /// </summary>
        public static TimeSpanUnitItem FromTimeSpan(TimeSpan value)
        {
            return new TimeSpanUnitItem(value);
        }

        /// <summary>
        /// Returns a new instance of <see cref="TimeSpanUnitItem"/>.
        /// </summary>
        public static TimeSpanUnitItem FromSeconds(double value)
        {
            return new TimeSpanUnitItem(TimeSpan.FromSeconds(value));
        }

        /// <summary>
        /// Returns a new instance of <see cref="TimeSpanUnitItem"/>.
        /// </summary>
        public static TimeSpanUnitItem FromMilliseconds(double value)
        {
            // One millisecond is 10000 ticks; the cast truncates toward zero, so 0.00005 ms
            // becomes 0 ticks.
            return new TimeSpanUnitItem(TimeSpan.FromTicks((long)(value * 10000d)));
        }

        /// <summary>
        /// Returns a new instance of <see cref="TimeSpanUnitItem"/>.
        /// </summary>
        public static TimeSpanUnitItem FromMicroseconds(double value)
        {
            // Microseconds go to milliseconds first: 250 us gives 0.25 ms, which is 2500 ticks.
            return new TimeSpanUnitItem(TimeSpan.FromTicks((long)((value * 0.001) * 10000d)));
        }

        /// <summary>
        /// Converts a <see cref="TimeSpanUnitItem"> instance to a <see cref="TimeSpan"> value.
        /// </summary>
        public TimeSpan ToTimeSpan()
        {
            return new TimeSpan(timeSpan.Ticks);
        }

        #endregion

        #region UnitItem overrides

        /// <summary>
        /// When overridden, clones an item.
        /// </summary>
        /// <returns>Cloned item.</returns>
        protected override UnitItem CloneCore()
        {
            return new TimeSpanUnitItem(timeSpan);
        }

        /// <summary>
        /// Merges derived item with other.
        /// </summary>
        protected override void MergeCore(UnitItem other)
        {
            var tsother = other as TimeSpanUnitItem;

            if (tsother != null)
            {
                timeSpan = tsother.timeSpan;
            }
        }


        /// <summary>
        /// Returns raw value represented by this configuration object.
        /// </summary>
        protected override double GetValueCore()
        {
            // The raw value of this item is always in seconds; Value, the operators and XML
            // persistence all work in seconds.
            return timeSpan.TotalSeconds;
        }

        /// <summary>
        /// Sets raw value represented by this configuration object.
        /// </summary>
        protected override void SetValueCore(double value)
        {
            // Always convert value from seconds to ms first.
            double msValue = value * 1000.0;

            // If it is smaller than 1 ms, we'll lose the scale by only setting it milliseconds.
            if (value < 1E-3)
            {
                // Ticks are computed directly so spans below 1 ms keep their fraction down to one
                // tick: 5e-6 s gives 0.005 ms, which is 50 ticks. Negative values also take this
                // branch.
                timeSpan = TimeSpan.FromTicks((long)(msValue * 10000.0));
            }
            else
            {
                timeSpan = TimeSpan.FromMilliseconds(msValue);
            }
        }

        /// <summary>
        /// Returns a string representing the suggested unit format.
        /// </summary>
        protected override string GetSuggestedUnitFormatCore()
        {
            string unitFormat;

            // Thresholds compare against the magnitude, so negative spans get the same unit as
            // positive ones.
            double value = Math.Abs(TotalSeconds);

            // For a reciprocal item the value is a rate, so a larger value picks a smaller unit:
            // 2e6 per second is shown per microsecond.
            if (IsReciprocal)
            {
                if (value >= 1E9)
                {
                    unitFormat = "ns";
                }
                else if (value >= 1E6)
                {
                    unitFormat = "us";
                }
                else if (value >= 1E3)
                {
                    unitFormat = "ms";
                }
                else
                {
                    unitFormat = "s";
                }
            }
            else
            {
                if (value >= 1.0)
                {
                    unitFormat = "s";
                }
                else if (value >= 1.0E-3)
                {
                    unitFormat = "ms";
                }
                else if (value >= 1.0E-6)
                {
                    unitFormat = "us";
                }
                else if (value >= 1.0E-9)
                {
                    unitFormat = "ns";
                }
                else
                {
                    // Anything below 1 ns, including zero, falls through to picoseconds.
                    unitFormat = "ps";
                }
            }

            return unitFormat;

        }//GetSuggestedUnitFormatCore

        /// <summary>
        /// Returns a string containing the formatted value.
        /// </summary>
        protected override FormattedValue GetFormattedValueCore(string unitFormat, string valueFormat, IFormatProvider provider)
        {
            // An unknown unit string keeps scale 1.0 and is formatted as seconds.
            double scale = 1.0;

            switch (unitFormat)
            {
                case "s":
                    scale = 1.0;
                    break;
                case "ms":
                    scale = 1E3;
                    break;
                case "us":
                case "µs":
                case "μs":
                case "u":
                case "µ":
                case "μ":
                    scale = 1E6;
                    break;
                case "ns":
                    scale = 1E9;
                    break;
                case "ps":
                    scale = 1E12;
                    break;
            }

            if (IsReciprocal)
            {
                // A reciprocal value is per unit, so the factor is inverted: 2000 per second in
                // "ms" becomes 2 per millisecond.
                scale = 1.0 / scale;
            }

            if (valueFormat == null)
            {
                // Default keeps up to two decimals, with no trailing zeros.
                valueFormat = "0.##";
            }

            //Format actual value.
            double scaledValue = TotalSeconds * scale;
            string formattedValue = scaledValue.ToString(valueFormat, provider);

            //Create formatted unit string.
            string unitText = GetUnitText(unitFormat, IsReciprocal);

            //Return formatted value.
            return new FormattedValue(scaledValue, formattedValue, unitText);

        }//GetFormattedValueCore

        /// <summary>
        /// When overridden, returns just the unit text.
        /// </summary>
        protected override string GetUnitCore()
        {
            return "s";
        }

        /// <summary>
        /// When overridden, returns a collection of all available unit format strings.
        /// </summary>
        protected override MetadataListItemCollection GetAvailableUnitFormatsCore()
        {
            var collection = new MetadataListItemCollection();

            collection.Add(new MetadataListItem("s", "Second", "S_Second"));
            collection.Add(new MetadataListItem("ms", "Millisecond", "S_Millisecond"));
            collection.Add(new MetadataListItem("us", "Microsecond", "S_Microsecond"));
            collection.Add(new MetadataListItem("ns", "Nanosecond", "S_Nanosecond"));

            return collection;
        }

        #endregion

        /// <summary>
        /// Maps a unit format to display text; unknown formats give an empty string plus the
        /// reciprocal suffix if any.
        /// </summary>
        static string GetUnitText(string unitFormat, bool isReciprocal)
        {
            string unitText = String.Empty;
            // "µs" and "μs" map to the same text as "us", matching the scale switch.
            switch (unitFormat)
            {
                case "ms":
                case "ns":
                case "ps":
                case "s":
                    unitText = unitFormat;
                    break;
                case "us":
                case "µs":
                case "μs":
                case "u":
                case "µ":
                case "μ":
                    unitText = "µs";
                    break;
                default:
                    break;
            }

            if (isReciprocal)
            {
                unitText += "-¹";
            }

            return unitText;
        }//GetUnitText
    }//class TimeSpanUnitItem
}
