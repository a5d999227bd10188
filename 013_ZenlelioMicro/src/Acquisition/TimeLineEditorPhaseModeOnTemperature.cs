/*
 * Describes a phase start mode that compares a temperature reading against a threshold, adding a
 * sensor name to the digital input and comparison sign used by the ratio mode. Clone and the XML
 * load and save methods carry all four values under matching element names. All setters except the
 * sensor one raise routed property changes.
 */
namespace Zenlelio.Micro.Acquisition
{
    public class TimeLineEditorPhaseModeOnTemperature : TimeLineEditorPhaseMode
    {
        #region constructor

        public TimeLineEditorPhaseModeOnTemperature()
        {
            DisplayName = Localizer.Instance.GetString("TimelineEditorWindow_PhaseModeOnTemperature ", "On Temperature ");
        }

        #endregion constructor

        #region properties

        private string digitalIn;

        /// <summary>
        /// As in the other modes, null, empty or repeated input names are ignored, so the field
        /// keeps its last non-empty value.
        /// </summary>
        public string DigitalIn
        {
            get { return digitalIn; }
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

        private string moreThan;

        public string MoreThan
        {
            get
            {
                if (moreThan == null)
                {
                    moreThan = "<";
                }

                return moreThan;
            }
            set
            {
                moreThan = value;
                OnRoutedPropertyChanged("MoreThan", this);
            }
        }

        private double temperature;

        public double Temperature
        {
            get { return temperature; }
            set
            {
                temperature = value;
                OnRoutedPropertyChanged("Temperature", this);
            }
        }

        private string temperatureSensor;

        /// <summary>
        /// Falls back to "AirHeater" when unset; the setter stores any value, including null,
        /// without raising a change, and the next read then restores the fallback.
        /// </summary>
        public string TemperatureSensor
        {
            get
            {
                if (temperatureSensor == null)
                {
                    temperatureSensor = "AirHeater";
                }

                return temperatureSensor;
            }
            set { temperatureSensor = value; }
        }

        #endregion properties

        #region methods

        public override object Clone()
        {
            // DigitalIn is copied from the field; if it was never set, the setter drops the null
            // and the clone's input also stays null.
            return new TimeLineEditorPhaseModeOnTemperature
            {
                DigitalIn = this.digitalIn,
                MoreThan = this.MoreThan,
                Temperature = this.Temperature,
                TemperatureSensor = this.TemperatureSensor,
            };
        }

        protected override void LoadFromXmlCore(Zenlelio.Micro.IXStorage st)
        {
            // Each read passes the same default the getters use, so a missing element yields "<",
            // 0 and "AirHeater", while a missing input name keeps the current one.
            DigitalIn = st.GetElementValue("DigitalIn", string.Empty);
            MoreThan = st.GetElementValue("MoreThan", "<");
            Temperature = st.GetElementValue("Temperature", (double)0);
            TemperatureSensor = st.GetElementValue("TemperatureSensor", "AirHeater");
        }

        protected override void SaveToXmlCore(Zenlelio.Micro.IXStorage st)
        {
            st.AddElementValue("DigitalIn", digitalIn);
            st.AddElementValue("MoreThan", MoreThan);
            st.AddElementValue("Temperature", Temperature);
            st.AddElementValue("TemperatureSensor", TemperatureSensor);
        }

        #endregion methods
    }
}
