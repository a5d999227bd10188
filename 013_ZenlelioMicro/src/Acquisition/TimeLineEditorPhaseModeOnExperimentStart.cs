/*
 * Starts a phase on experiment start and keeps the name of a digital input, which Clone copies and
 * the XML stores as DigitalIn.
 */
namespace Zenlelio.Micro.Acquisition
{
    public class TimeLineEditorPhaseModeOnExperimentStart : TimeLineEditorPhaseMode
    {
        private string digitalIn;

        public TimeLineEditorPhaseModeOnExperimentStart()
        {
            DisplayName = Localizer.Instance.GetString("TimelineEditorWindow_PhaseModeOnExperimentStart",
                                                                "On Experiment Start");
        }

        public string DigitalIn
        {
            get
            {
                return digitalIn;
            }
            set
            {
                // Null, empty and unchanged names are ignored. Loading the empty default therefore
                // leaves the current name, and a clone of an instance without a name also has
                // none.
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

        public override object Clone()
        {
            return new TimeLineEditorPhaseModeOnExperimentStart{DigitalIn = digitalIn};
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            DigitalIn = st.GetElementValue("DigitalIn", string.Empty);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // The field is written directly and may still be null when no name was ever set.
            st.AddElementValue("DigitalIn", digitalIn);
        }
    }
}
