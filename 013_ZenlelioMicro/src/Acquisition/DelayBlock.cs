/*
 * A block that lets the experiment wait for a time: Duration in the time Unit.
 */
namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Keeps a wait length and its time unit, raising a routed change only when a value really
    /// differs. It writes and reads both as XML elements after the base block data.
    /// </summary>
    public class DelayBlock : ExperimentBlockBase
    {
        private double duration;
        private TimeUnit unit = TimeUnit.s;

        public double Duration
        {
            get
            {
                return this.duration;
            }

            set
            {
                // An equal value raises no change, so reloading the stored duration sends no
                // notification.
                if (this.duration != value)
                {
                    this.duration = value;
                    this.OnRoutedPropertyChanged("Duration", this);
                }
            }
        }

        public TimeUnit Unit
        {
            get
            {
                return this.unit;
            }

            set
            {
                if (this.unit != value)
                {
                    this.unit = value;
                    this.OnRoutedPropertyChanged("Unit", this);
                }
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // A missing "Duration" element loads as 0.0.
            this.Duration = st.GetElementValue("Duration", 0.0);
            TimeUnit timeUnit;
            // The unit is stored by its enum name, so a missing or unparsable "Unit" element falls
            // back to seconds.
            this.Unit = System.Enum.TryParse(st.GetElementValue("Unit", string.Empty), out timeUnit) ? timeUnit : TimeUnit.s;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SetElementValue("Duration", this.duration);
            st.SetElementValue("Unit", this.unit.ToString());
        }
    }
}
