/*
 * Describes a phase start mode that tests a ratio against a threshold, holding a digital input
 * name, a comparison sign and the ratio value. Each setter raises a routed property change so that
 * owners bound to the mode see edits. Clone and the XML load and save methods copy or persist the
 * same three values under matching element names.
 */
namespace Zenlelio.Micro.Acquisition
{
    public class TimeLineEditorPhaseModeOnRatio : TimeLineEditorPhaseMode
    {
        #region constructor

        public TimeLineEditorPhaseModeOnRatio()
        {
            DisplayName = Localizer.Instance.GetString("TimelineEditorWindow_PhaseModeOnRatio", "On Ratio");
        }

        #endregion constructor

        #region properties

        private string digitalIn;

        /// <summary>
        /// Null, empty and unchanged values are ignored, so once set the input name can never be
        /// cleared back to empty, and setting the same name again raises no change.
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
            // A missing sign reads as "<" and is stored on that first read, so the getter never
            // returns null even after the setter was given null.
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

        private double ratio;

        public double Ratio
        {
            get { return ratio; }
            set
            {
                ratio = value;
                OnRoutedPropertyChanged("Ratio", this);
            }
        }

        #endregion properties

        #region methods

        public override object Clone()
        {
            return new TimeLineEditorPhaseModeOnRatio
            {
                DigitalIn = this.digitalIn,
                MoreThan = this.MoreThan,
                Ratio = this.Ratio,
            };
        }

        protected override void LoadFromXmlCore(Zenlelio.Micro.IXStorage st)
        {
            // The DigitalIn setter drops the empty default, so storage without that element leaves
            // the current input name in place.
            DigitalIn = st.GetElementValue("DigitalIn", string.Empty);
            MoreThan = st.GetElementValue("MoreThan", "<");
            Ratio = st.GetElementValue("Ratio", (double)0);
        }

        protected override void SaveToXmlCore(Zenlelio.Micro.IXStorage st)
        {
            st.AddElementValue("DigitalIn", digitalIn);
            st.AddElementValue("MoreThan", MoreThan);
            st.AddElementValue("Ratio", Ratio);
        }

        #endregion methods
    }
}
