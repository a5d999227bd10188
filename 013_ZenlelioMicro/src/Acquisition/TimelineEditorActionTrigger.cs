/*
 * Configures a phase action that drives a digital output: which output, in which PortMode, and how
 * long a pulse lasts. All three are saved and restored, the port mode through the converted-value
 * storage calls. Clone copies all three through the setters.
 */
using static Zenlelio.Micro.Devices.MtbRt.IOCard;

namespace Zenlelio.Micro.Acquisition
{
    public class TimelineEditorActionTrigger : TimelineEditorAction
    {
        private string digitalOut;
        private PortMode portMode;
        private double pulseDuration;

        public TimelineEditorActionTrigger()
        {
            DisplayName = Localizer.Instance.GetString("TimelineEditorWindow_PhaseActionTrigger",
                                                                "Trigger");
        }

        public string DigitalOut
        {
            get
            {
                return digitalOut;
            }
            set
            {
                // Null, empty and unchanged values are ignored, so once set, the output cannot be
                // cleared through this property. Loading the String.Empty default leaves the
                // current value in place.
                if (digitalOut != value)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        digitalOut = value;
                        OnRoutedPropertyChanged("DigitalOut", this);
                    }
                }
            }
        }

        public PortMode PortMode
        {
            get
            {
                return portMode;
            }
            set
            {
                if (portMode != value)
                {
                    portMode = value;
                    OnRoutedPropertyChanged("PortMode", this);
                }
            }
        }

        public double PulseDuration
        {
            get
            {
                return pulseDuration;
            }
            set
            {
                if (pulseDuration != value)
                {
                    pulseDuration = value;
                    OnRoutedPropertyChanged("PulseDuration", this);
                }
            }
        }

        public override object Clone()
        {
            return new TimelineEditorActionTrigger{DigitalOut = digitalOut, PortMode  = portMode, PulseDuration = pulseDuration};
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            DigitalOut = st.GetElementValue("DigitalOut", string.Empty);
            // The current PortMode and PulseDuration are passed as the defaults for their
            // elements. DigitalOut instead gets String.Empty, which its setter ignores.
            PortMode = st.GetConvertedElementValue("PortMode", portMode);
            PulseDuration = st.GetElementValue("PulseDuration", pulseDuration);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            st.AddElementValue("DigitalOut", digitalOut);
            // PortMode is written with the converted-value call that pairs with
            // GetConvertedElementValue on load, so both sides must change together.
            st.SetConvertedElementValue("PortMode", portMode);
            st.AddElementValue("PulseDuration", pulseDuration);
        }
    }
}
