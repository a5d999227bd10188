/*
 * Sets the acquisition interval of a phase as a number plus a time unit. Both values are saved as
 * elements, the unit as its enum name. Loading maps that name back through a chain of comparisons,
 * with Seconds as the fallback.
 */
namespace Zenlelio.Micro.Acquisition
{
    public class TimelineEditorActionSetInterval : TimelineEditorAction
    {
        private double interval;
        /// <summary>
        /// Seconds is both the initial unit and the unit chosen when a stored name is not
        /// recognized.
        /// </summary>
        private TimeUnitExtended unit = TimeUnitExtended.Seconds;

        public TimelineEditorActionSetInterval()
        {
            DisplayName = Localizer.Instance.GetString("TimelineEditorWindow_PhaseActionSetInterval",
                                                                "Set Interval");
        }

        public double Interval
        {
            get
            {
                return interval;
            }
            // Both setters report every assignment, changed or not.
            set
            {
                interval = value;
                OnRoutedPropertyChanged("Interval", this);
            }
        }

        public TimeUnitExtended Unit
        {
            get
            {
                return unit;
            }
            set
            {
                unit = value;
                OnRoutedPropertyChanged("Unit", this);
            }
        }

        public override object Clone()
        {
            return new TimelineEditorActionSetInterval{Interval = interval, Unit = unit};
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            Interval = st.GetElementValue("Interval", 0);
            // The unit is stored as text. Each branch compares it with the name that ToString
            // gives for one member, which matches what SaveToXmlCore writes.
            string unitValue = st.GetElementValue("Unit", string.Empty);

            if (unitValue == TimeUnitExtended.Milliseconds.ToString())
            {
                Unit = TimeUnitExtended.Milliseconds;
            }
            else if (unitValue == TimeUnitExtended.Seconds.ToString())
            {
                Unit = TimeUnitExtended.Seconds;
            }
            else if (unitValue == TimeUnitExtended.Minutes.ToString())
            {
                Unit = TimeUnitExtended.Minutes;
            }
            else if (unitValue == TimeUnitExtended.Hours.ToString())
            {
                Unit = TimeUnitExtended.Hours;
            }
            else if (unitValue == TimeUnitExtended.Days.ToString())
            {
                Unit = TimeUnitExtended.Days;
            }
            else if (unitValue == TimeUnitExtended.Unknown.ToString())
            {
                Unit = TimeUnitExtended.Unknown;
            }
            else
            {
                // Any unmatched text, such as minutes in lower case, lands here, because the
                // string comparison is ordinal and case-sensitive.
                Unit = TimeUnitExtended.Seconds;
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            st.AddElementValue("Interval", Interval);
            st.AddElementValue("Unit", Unit.ToString());
        }
    }
}
