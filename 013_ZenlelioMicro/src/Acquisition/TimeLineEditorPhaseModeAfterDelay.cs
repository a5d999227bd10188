/*
 * Starts a phase after a delay given as a number and a time unit. The delay is clamped at zero,
 * and both values are saved as elements. Loading maps the stored unit name back to the enum, with
 * Seconds as the fallback.
 */
using System;

namespace Zenlelio.Micro.Acquisition
{
    public class TimeLineEditorPhaseModeAfterDelay : TimeLineEditorPhaseMode
    {
        private double delay;
        /// <summary>
        /// Seconds is the starting unit and the fallback for unrecognized unit text.
        /// </summary>
        private TimeUnitExtended delayUnitLevel = TimeUnitExtended.s;

        public TimeLineEditorPhaseModeAfterDelay()
        {
            DisplayName = Localizer.Instance.GetString("TimelineEditorWindow_PhaseModeAfterDelay",
                                                                "After delay");
        }

        public double Delay
        {
            get
            {
                return delay;
            }
            set
            {
                // Negative input is clamped before the change check: setting -2.5 stores 0, and if
                // the delay was already 0, no change is reported.
                if (value < 0)
                {
                    value = 0;
                }
                if (value != delay)
                {
                    delay = value;
                    OnRoutedPropertyChanged("Delay", this);
                }
            }
        }

        public TimeUnitExtended DelayUnitLevel
        {
            get
            {
                return delayUnitLevel;
            }
            set
            {
                if (value != delayUnitLevel)
                {
                    delayUnitLevel = value;
                    OnRoutedPropertyChanged("DelayUnitLevel", this);
                }
            }
        }

        public override object Clone()
        {
            // DisplayName is copied explicitly, replacing the localized name that the constructor
            // just set with the source's name.
            return new TimeLineEditorPhaseModeAfterDelay{Delay = delay, DisplayName = DisplayName, DelayUnitLevel = delayUnitLevel};
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            Delay = st.GetElementValue("Delay", 0);
            // As in the interval action, the text is compared ordinally with each member name that
            // SaveToXmlCore writes.
            string unitValue = st.GetElementValue("Unit", String.Empty);

            if (unitValue == TimeUnitExtended.ms.ToString())
            {
                DelayUnitLevel = TimeUnitExtended.ms;
            }
            else if (unitValue == TimeUnitExtended.s.ToString())
            {
                DelayUnitLevel = TimeUnitExtended.s;
            }
            else if (unitValue == TimeUnitExtended.min.ToString())
            {
                DelayUnitLevel = TimeUnitExtended.min;
            }
            else if (unitValue == TimeUnitExtended.h.ToString())
            {
                DelayUnitLevel = TimeUnitExtended.h;
            }
            else if (unitValue == TimeUnitExtended.days.ToString())
            {
                DelayUnitLevel = TimeUnitExtended.days;
            }
            else if (unitValue == TimeUnitExtended.Unknown.ToString())
            {
                DelayUnitLevel = TimeUnitExtended.Unknown;
            }
            else
            {
                // Unrecognized text, including a member name in different case, falls back to
                // Seconds.
                DelayUnitLevel = TimeUnitExtended.s;
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // This reads through the property, which only ever holds a clamped value, so a
            // negative delay is never written.
            st.AddElementValue("Delay", Delay);
            st.AddElementValue("Unit", DelayUnitLevel.ToString());
        }
    }
}
