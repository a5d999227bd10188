/*
 * Starts a phase when the next phase starts and stores the name of a digital input as the
 * DigitalIn element.
 */
namespace Zenlelio.Micro.Acquisition
{
    public class TimeLineEditorPhaseModeOnNextPhaseStart : TimeLineEditorPhaseMode
    {
        private string digitalIn;

        public TimeLineEditorPhaseModeOnNextPhaseStart()
        {
            DisplayName = Localizer.Instance.GetString("TimelineEditorWindow_PhaseModeOnNextPhaseStart",
                                                                "On Next Phase Start");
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
                // The setter drops null, empty and unchanged values, so neither Clone nor loading
                // an empty default can clear a name once set.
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
            return new TimeLineEditorPhaseModeOnNextPhaseStart{DigitalIn = digitalIn};
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            // String.Empty is the default passed in, and the setter then ignores it.
            DigitalIn = st.GetElementValue("DigitalIn", string.Empty);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // Written from the field, which stays null until a non-empty name has been assigned.
            st.AddElementValue("DigitalIn", digitalIn);
        }
    }
}
