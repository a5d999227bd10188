/*
 * Starts a phase when the previous phase stops, holding the name of a digital input that Clone
 * copies and the XML stores as DigitalIn.
 */
namespace Zenlelio.Micro.Acquisition
{
    public class TimeLineEditorPhaseModeOnPreviousPhaseStop : TimeLineEditorPhaseMode
    {
        private string digitalIn;

        public TimeLineEditorPhaseModeOnPreviousPhaseStop()
        {
            DisplayName = Localizer.Instance.GetString("TimelineEditorWindow_PhaseModeOnPreviousPhaseStop",
                                                                "On Previous Phase Stop");
        }

        #region DigitalIn

        public string DigitalIn
        {
            get
            {
                return digitalIn;
            }
            set
            {
                // Assignments that are null, empty or equal to the current name are discarded
                // without notification.
                if (digitalIn != value)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        digitalIn = value;
                        OnRoutedPropertyChanged("DigitalIn", this);
                    }
                }
            }
        }

        #endregion DigitalIn

        public override object Clone()
        {
            // The setter's filter applies here as well, so copying from an instance without a name
            // leaves the clone's name null.
            return new TimeLineEditorPhaseModeOnPreviousPhaseStop{DigitalIn = digitalIn};
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            // String.Empty is passed as the default, and the setter ignores it, keeping the
            // current value.
            DigitalIn = st.GetElementValue("DigitalIn", string.Empty);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            st.AddElementValue("DigitalIn", digitalIn);
        }
    }
}
