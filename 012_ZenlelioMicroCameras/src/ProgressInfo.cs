/*
 * Reports task progress as a whole percent from 0 to 100 in two ways. TaskProgressPercent divides
 * a fixed value by a maximum, while TaskProgressTimer measures how much of a UTC time window has
 * passed each time Progress is read. Both round the ratio to the nearest percent and clamp it to
 * 0..100. Both store their fields as attributes of an XmlElement the caller supplies, so
 * LoadFromXml restores what SaveToXml wrote. Clone copies the stored fields, so a cloned timer
 * keeps the same window instead of restarting it.
 */
using Zenlelio.Micro.Utilities;
using System;
using System.Xml;

namespace Zenlelio.Micro.Cameras {

    /// <summary>
    /// The progress is X from Y, it's in fact just a percentage.
    /// </summary>
    public class TaskProgressPercent : TaskProgressIndeterminate {
        private double value;
        private double maxValue;

        public TaskProgressPercent(double value, double max_value) {
            this.value = value;
            maxValue = max_value;
        }

        /// <summary>
        /// False because Progress here depends only on stored fields, unlike the timer, whose
        /// result moves with the clock.
        /// </summary>
        public override bool NeedsUpdate {
            get { return false; }
        }

        public override int Progress {
            get {
                // A zero or negative maximum gives 0 instead of dividing. Adding 0.5 before the
                // int cast rounds positive ratios to the nearest percent: 3 of 8 gives 37.5 + 0.5
                // = 38, and 12 of 10 gives 120, which is clamped to 100.
                double percent = maxValue > 0.0 ? value / maxValue : 0.0;
                int progress = (int)(100.0 * percent + 0.5);
                if (progress < 0) {
                    progress = 0;
                }
                if (progress > 100) {
                    progress = 100;
                }
                return progress;
            }
        }

        public override object Clone() {
            return new TaskProgressPercent(value, maxValue);
        }

        public override void SaveToXml(XmlDocument document, XmlElement element) {
            element.SetAttribute("Value", PropertyConverter.GetInvariantStringFromDouble(value));
            element.SetAttribute("MaxValue", PropertyConverter.GetInvariantStringFromDouble(maxValue));
        }

        public override void LoadFromXml(XmlDocument document, XmlElement element) {
            value = PropertyConverter.GetDoubleFromInvariantString(element.GetAttribute("Value"), 0.0);
            maxValue = PropertyConverter.GetDoubleFromInvariantString(element.GetAttribute("MaxValue"), 100.0);
        }
    }

    /// <summary>
    /// The progress is measured by time
    /// </summary>
    public class TaskProgressTimer : TaskProgressIndeterminate {
        private DateTime startTime;
        private DateTime endTime;

        public TaskProgressTimer(DateTime start_time, DateTime end_time) {
            startTime = start_time;
            endTime = end_time;
        }

        public TaskProgressTimer(int runtime_ms) {
            startTime = DateTime.UtcNow;
            // Converts milliseconds to ticks at 10,000 ticks per millisecond, so 1500 ms gives a
            // window of 15,000,000 ticks that starts at the current UTC time.
            endTime = startTime + new TimeSpan(10000L * runtime_ms);
        }

        public override bool NeedsUpdate {
            get { return true; }
        }

        public override int Progress {
            get {
                double percent;
                // Divides elapsed ticks by the window's ticks. Both are measured against
                // DateTime.UtcNow, so times passed to the other constructor should be in UTC.
                // Halfway through a 1500 ms window the ratio is 0.5, which gives 50.
                TimeSpan d = DateTime.UtcNow - startTime;
                long windowTicks = (endTime - startTime).Ticks;
                percent = windowTicks != 0 ? (double)(d.Ticks) / windowTicks : (d.Ticks >= 0 ? 1.0 : 0.0);
                int progress = (int)(100.0 * percent + 0.5);
                if (progress < 0) {
                    progress = 0;
                }
                if (progress > 100) {
                    progress = 100;
                }
                return progress;
            }
        }

        public override object Clone() {
            return new TaskProgressTimer(startTime, endTime);
        }

        public override void SaveToXml(XmlDocument document, XmlElement element) {
            base.SaveToXml(document, element);
            // The base attributes are written first. Using the invariant culture fixes the date
            // layout, so the Parse calls in LoadFromXml read back what is written here whatever
            // the machine's regional settings are.
            element.SetAttribute("StartTime", startTime.ToString(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat));
            element.SetAttribute("EndTime", endTime.ToString(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat));
        }

        public override void LoadFromXml(XmlDocument document, XmlElement element) {
            base.LoadFromXml(document, element);
            startTime = DateTime.Parse(element.GetAttribute("StartTime"),System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat);
            endTime = DateTime.Parse(element.GetAttribute("EndTime"), System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat);
        }
    }
}
