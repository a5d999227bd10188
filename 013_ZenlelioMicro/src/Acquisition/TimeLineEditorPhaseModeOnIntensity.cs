/*
 * Starts a phase based on intensity, keeping a digital input name, a comparison string and a
 * percentage, all of which are copied and saved. The comparison string reads as < whenever it
 * holds null.
 */
namespace Zenlelio.Micro.Acquisition
{
    public class TimeLineEditorPhaseModeOnIntensity : TimeLineEditorPhaseMode
    {
        private string digitalIn;
        private string moreThan;
        private double percentage;

        public TimeLineEditorPhaseModeOnIntensity()
        {
            DisplayName = Localizer.Instance.GetString("TimelineEditorWindow_PhaseModeOnIntensity",
                                                                "On Intensity");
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

        #region MoreThan

        public string MoreThan
        {
            get
            {
                // The getter replaces null with < and stores it, so reading MoreThan never returns
                // null, even after null is assigned through the setter.
                if (moreThan == null)
                    moreThan = "<";
                return moreThan;
            }
            set
            {
                moreThan = value;
                OnRoutedPropertyChanged("MoreThan", this);
            }
        }

        #endregion MoreThan

        #region Percentage

        public double Percentage
        {
            get
            {
                return percentage;
            }
            set
            {
                percentage = value;
                OnRoutedPropertyChanged("Percentage", this);
            }
        }

        #endregion Percentage

        public override object Clone()
        {
            // MoreThan and Percentage are read through their properties, so a source whose
            // comparison was never set gives the clone <.
            return new TimeLineEditorPhaseModeOnIntensity{DigitalIn = digitalIn, MoreThan = MoreThan, Percentage = Percentage};
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            DigitalIn = st.GetElementValue("DigitalIn", string.Empty);
            MoreThan = st.GetElementValue("MoreThan", "<");
            // The defaults passed in are < for MoreThan and 1 for Percentage, although a new
            // instance starts with a percentage of 0.
            Percentage = st.GetElementValue("Percentage", 1);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            st.AddElementValue("DigitalIn", digitalIn);
            // This is written through the getter, so a fresh instance saves < rather than nothing.
            st.AddElementValue("MoreThan", MoreThan);
            st.AddElementValue("Percentage", Percentage);
        }
    }
}
