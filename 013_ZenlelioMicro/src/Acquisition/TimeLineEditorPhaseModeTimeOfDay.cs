/*
 * Describes a phase start mode that fires at a clock time given as hours, minutes and seconds.
 * Values are range-checked in their setters. The XML methods nest all three inside a DateTime
 * element, so load and save must agree on that child name.
 */
namespace Zenlelio.Micro.Acquisition
{
    public class TimeLineEditorPhaseModeTimeOfDay : TimeLineEditorPhaseMode
    {
        #region constructor

        public TimeLineEditorPhaseModeTimeOfDay()
        {
            DisplayName = Localizer.Instance.GetString("TimelineEditorWindow_PhaseModeAtTimeOfDay", "At time of day");
        }

        #endregion constructor

        #region properties

        private int seconds;

        /// <summary>
        /// Values outside 0 to 60 are dropped silently and the old value is kept; 60 itself is
        /// accepted, as it is for Minutes.
        /// </summary>
        public int Seconds
        {
            get { return seconds; }
            set
            {
                if (seconds != value)
                {
                    if ((value >= 0) && (value <= 60))
                    {
                        seconds = value;
                        OnRoutedPropertyChanged("Seconds", this);
                    }
                }
            }
        }

        private int minutes;

        public int Minutes
        {
            get { return minutes; }
            set
            {
                if (minutes != value)
                {
                    if ((value >= 0) && (value <= 60))
                    {
                        minutes = value;
                        OnRoutedPropertyChanged("Minutes", this);
                    }
                }
            }
        }

        private int hours;

        /// <summary>
        /// Accepts 0 to 23 only; a value such as 24 is ignored and no change is raised.
        /// </summary>
        public int Hours
        {
            get { return hours; }
            set
            {
                if (hours != value)
                {
                    if ((value >= 0) && (value <= 23))
                    {
                        hours = value;
                        OnRoutedPropertyChanged("Hours", this);
                    }
                }
            }
        }

        #endregion properties

        #region methods

        public override object Clone()
        {
            return new TimeLineEditorPhaseModeTimeOfDay
            {
                Seconds = this.seconds,
                Minutes = this.minutes,
                Hours = this.hours,
            };
        }

        protected override void LoadFromXmlCore(Zenlelio.Micro.IXStorage st)
        {
            // Without a DateTime element nothing changes. Each read defaults to the current field,
            // so a missing child keeps its value, and an out-of-range stored value such as Hours
            // 25 is rejected by the setter and also leaves the value unchanged.
            Zenlelio.Micro.IXStorage st2 = st.GetElement("DateTime");

            if (st2 != null)
            {
                Seconds = st2.GetElementValue("Seconds", seconds);
                Minutes = st2.GetElementValue("Minutes", minutes);
                Hours = st2.GetElementValue("Hours", hours);
            }
        }

        protected override void SaveToXmlCore(Zenlelio.Micro.IXStorage st)
        {
            // Writes the fields directly into a new DateTime child of st, in the order seconds,
            // minutes, hours.
            var xstorage = st.AddElement("DateTime");
            xstorage.AddElementValue("Seconds", this.seconds);
            xstorage.AddElementValue("Minutes", this.minutes);
            xstorage.AddElementValue("Hours", this.hours);
        }

        #endregion methods
    }
}
