/*
 * Describes the simplest phase start mode, which waits on a named digital input; it clones, loads
 * and saves only that name, under the element DigitalIn.
 */
namespace Zenlelio.Micro.Acquisition
{
    public class TimeLineEditorPhaseModeOnTrigger : TimeLineEditorPhaseMode
    {
        #region constructor

        public TimeLineEditorPhaseModeOnTrigger()
        {
            DisplayName = Localizer.Instance.GetString("TimelineEditorWindow_PhaseModeOnTrigger", "On trigger");
        }

        #endregion constructor

        #region properties

        private string digitalIn;

        /// <summary>
        /// Raises a routed change only when the value differs and is not null or empty, so the name
        /// cannot be reset to empty once set.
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

        #endregion properties

        #region methods

        public override object Clone()
        {
            return new TimeLineEditorPhaseModeOnTrigger
            {
                DigitalIn = this.digitalIn,
            };
        }

        protected override void LoadFromXmlCore(Zenlelio.Micro.IXStorage st)
        {
            // Because the setter drops the empty default, loading from storage without DigitalIn
            // leaves the previous name untouched.
            DigitalIn = st.GetElementValue("DigitalIn", string.Empty);
        }

        protected override void SaveToXmlCore(Zenlelio.Micro.IXStorage st)
        {
            st.AddElementValue("DigitalIn", digitalIn);
        }

        #endregion methods
    }
}
