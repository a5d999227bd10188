/*
 * Starts a phase when the experiment stops and keeps the name of a digital input, copied by Clone
 * and stored as the DigitalIn element.
 */
namespace Zenlelio.Micro.Acquisition
{
    public class TimeLineEditorPhaseModeOnExperimentStop : TimeLineEditorPhaseMode
    {
        private string digitalIn;

        public TimeLineEditorPhaseModeOnExperimentStop()
        {
            DisplayName = Localizer.Instance.GetString("TimelineEditorWindow_PhaseModeOnExperimentStop",
                                                                "On Experiment Stop");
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
                // Only a non-empty name that differs from the current one is taken. Null or empty
                // assignments, including the empty load default, keep the existing value.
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
            // The copy passes through the same setter, so a source with no name yields a clone
            // with none.
            return new TimeLineEditorPhaseModeOnExperimentStop{DigitalIn = digitalIn};
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            DigitalIn = st.GetElementValue("DigitalIn", string.Empty);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            st.AddElementValue("DigitalIn", digitalIn);
        }
    }
}
