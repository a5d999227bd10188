/*
 * Version information that the service reports with its Ready state after initialization: the
 * version of the service protocol and the version of the hardware the service runs.
 */
namespace Zenlelio.Micro.Devices
{
    public class ServiceInformationData : IXPersistable
    {
        public ServiceInformationData()
        {
            this.ServiceVersion = string.Empty;
            this.HardwareVersion = string.Empty;
        }

        public ServiceInformationData(string serviceVersion, string hardwareVersion)
        {
            this.ServiceVersion = serviceVersion ?? string.Empty;
            this.HardwareVersion = hardwareVersion ?? string.Empty;
        }

        public string ServiceVersion { get; set; }

        public string HardwareVersion { get; set; }

        public void LoadFromXml(IXStorage st)
        {
            this.ServiceVersion = st.GetElementValue("ServiceVersion", string.Empty);
            this.HardwareVersion = st.GetElementValue("HardwareVersion", string.Empty);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("ServiceVersion", this.ServiceVersion);
            st.SetElementValue("HardwareVersion", this.HardwareVersion);
        }
    }
}
