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
        private TimeUnitExtended unit = TimeUnitExtended.s;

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

            if (unitValue == TimeUnitExtended.ms.ToString())
            {
                Unit = TimeUnitExtended.ms;
            }
            else if (unitValue == TimeUnitExtended.s.ToString())
            {
                Unit = TimeUnitExtended.s;
            }
            else if (unitValue == TimeUnitExtended.min.ToString())
            {
                Unit = TimeUnitExtended.min;
            }
            else if (unitValue == TimeUnitExtended.h.ToString())
            {
                Unit = TimeUnitExtended.h;
            }
            else if (unitValue == TimeUnitExtended.days.ToString())
            {
                Unit = TimeUnitExtended.days;
            }
            else if (unitValue == TimeUnitExtended.Unknown.ToString())
            {
                Unit = TimeUnitExtended.Unknown;
            }
            else
            {
                // Any unmatched text, such as minutes in lower case, lands here, because the
                // string comparison is ordinal and case-sensitive.
                Unit = TimeUnitExtended.s;
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            st.AddElementValue("Interval", Interval);
            st.AddElementValue("Unit", Unit.ToString());
        }
    }
}
