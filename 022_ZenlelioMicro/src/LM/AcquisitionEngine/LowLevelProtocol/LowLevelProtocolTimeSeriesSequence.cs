/*
 * A sequence that repeats its commands as a time series, adding a mode, a duration, a loop count
 * and an interval to the inherited command list. All four values are always written as attributes,
 * whatever the mode. Loading first runs the inherited sequence load and then reads these
 * attributes.
 */
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public class LowLevelProtocolTimeSeriesSequence : LowLevelProtocolSequence
    {
        public LowLevelProtocolTimeSeriesSequence()
            : this(string.Empty, "")
        {
        }

        public LowLevelProtocolTimeSeriesSequence(string owner = "", string name = "")
            : base(owner, name, null)
        {
        }

        #region Enums

        /// <summary>
        /// The mode is read back by member name, so text in saved files must keep matching these
        /// names.
        /// </summary>
        public enum TimeSeriesDurationMode
        {
            Duration,
            Repetition,
            Endless,
        };

        #endregion Enums

        public TimeSeriesDurationMode TimeSeriesMode { get; set; }

        public double DurationInSeconds { get; set; }

        public int LoopCount { get; set; }

        public double IntervalTimeInSeconds { get; set; }

        public override void Reset()
        {
            // base.Reset empties the command list, and the defaults below describe a single
            // repetition with no interval.
            base.Reset();
            TimeSeriesMode = TimeSeriesDurationMode.Repetition;
            DurationInSeconds = 0;
            LoopCount = 1;
            IntervalTimeInSeconds = 0;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // Save inherited data
            base.SaveToXmlCore(st);

            // save additional attributes
            st.SetAttributeValue("TimeSeriesDurationMode", PropertyConverter.GetInvariantStringFromEnum<TimeSeriesDurationMode>(TimeSeriesMode));
            st.SetAttributeValue("DurationInSeconds", PropertyConverter.GetInvariantStringFromDouble(DurationInSeconds));
            st.SetAttributeValue("IntervalTimeInSeconds", PropertyConverter.GetInvariantStringFromDouble(IntervalTimeInSeconds));
            st.SetAttributeValue("LoopCount", PropertyConverter.GetInvariantStringFromInt32(LoopCount));
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Load inherited data
            base.LoadFromXmlCore(st);

            // The mode falls back to Repetition when the attribute is missing, and Repetition is
            // also passed as the fallback for text that does not parse; the numeric attributes
            // keep their current values when missing.
            TimeSeriesMode = PropertyConverter.GetEnumFromString<TimeSeriesDurationMode>(st.GetAttributeValue("TimeSeriesDurationMode", TimeSeriesDurationMode.Repetition.ToString()), TimeSeriesDurationMode.Repetition);
            DurationInSeconds = st.GetAttributeValue("DurationInSeconds", DurationInSeconds);
            LoopCount = st.GetAttributeValue("LoopCount", LoopCount);
            IntervalTimeInSeconds = st.GetAttributeValue("IntervalTimeInSeconds", IntervalTimeInSeconds);
        }
    }
}
