/*
 * A block that applies a hardware setting of the experiment's pool, named by HardwareSettingName,
 * and waits for it unless IsAsynchronous.
 */
namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Holds the name of a setting in the experiment's pool and an asynchronous switch, raising a
    /// routed change only on a real change. It stores both as XML elements after the base block
    /// data.
    /// </summary>
    public class ExecuteBlock : ExperimentBlockBase
    {
        private string hardwareSettingName = string.Empty;
        private bool isAsynchronous;

        public string HardwareSettingName
        {
            get
            {
                return this.hardwareSettingName;
            }

            set
            {
                if (this.hardwareSettingName != value)
                {
                    // Null is kept as an empty string, so the getter never returns null.
                    this.hardwareSettingName = value ?? string.Empty;
                    this.OnRoutedPropertyChanged("HardwareSettingName", this);
                }
            }
        }

        public bool IsAsynchronous
        {
            get
            {
                return this.isAsynchronous;
            }

            set
            {
                if (this.isAsynchronous != value)
                {
                    this.isAsynchronous = value;
                    this.OnRoutedPropertyChanged("IsAsynchronous", this);
                }
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // The name is stored under "HardwareSetting", not under the property's name; a missing
            // element gives an empty name, and a missing "IsAsynchronous" gives false.
            this.HardwareSettingName = st.GetElementValue("HardwareSetting", string.Empty);
            this.IsAsynchronous = st.GetElementValue("IsAsynchronous", false);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // This element name must stay the one LoadFromXmlCore reads, or a stored block comes
            // back with no setting name.
            st.SetElementValue("HardwareSetting", this.hardwareSettingName);
            st.SetElementValue("IsAsynchronous", this.isAsynchronous);
        }
    }
}
