// Stand-in for the device host's configuration of one device (name, model, motorization, availability), as the microscope stand-in hands it out.
namespace Zenlelio.Micro.Devices
{
    /// <summary>
    /// Static description of a device: what it is called and how it is driven.
    /// </summary>
    public class DeviceConfiguration : IXPersistable
    {
        /// <summary>
        /// How a device is driven; the names are the ones the device code compares against.
        /// </summary>
        public enum MotorizationMode
        {
            None,
            Manual,
            Motorized,
            Coded,
            Encoded,
            Unencoded,
            Active,
            AutomaticMotorized,
            Engine,
            ForceMotorized,
            Forced,
            FullyMotorized,
            MTBMotorized,
            ManuallyOperated,
            MotorRequired,
            NonMotorized,
            OneClick,
            Present,
            SemiMotorized,
            XYMotorized,
            YesWithPositionChange,
        }

        public DeviceConfiguration()
        {
            Name = string.Empty;
            UniqueName = string.Empty;
            Model = string.Empty;
            IsBrokenReason = string.Empty;
            Motorization = MotorizationMode.Motorized;
            IsAvailable = true;
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public string UniqueName { get; set; }

        public string Model { get; set; }

        public MotorizationMode Motorization { get; set; }

        public bool IsAvailable { get; set; }

        public bool IsBroken { get; set; }

        public string IsBrokenReason { get; set; }

        /// <summary>
        /// The device gives light (a lamp, LED or laser).
        /// </summary>
        public bool IsEmitter { get; set; }

        /// <summary>
        /// The device takes light (a camera or detector).
        /// </summary>
        public bool IsDetector { get; set; }

        /// <summary>
        /// Reads the description as the service stores it for its clients: the id as an attribute,
        /// the rest as elements.
        /// </summary>
        public virtual void LoadFromXml(IXStorage st)
        {
            Id = st.GetAttributeValue("Id", Id ?? string.Empty);
            Name = st.GetElementValue("Name", string.Empty);
            UniqueName = st.GetElementValue("UniqueName", string.Empty);
            Model = st.GetElementValue("Model", string.Empty);
            MotorizationMode motorization;
            Motorization = System.Enum.TryParse(st.GetElementValue("Motorization", string.Empty), out motorization) ? motorization : MotorizationMode.Motorized;
            IsAvailable = st.GetElementValue("IsAvailable", true);
            IsBroken = st.GetElementValue("IsBroken", false);
            IsBrokenReason = st.GetElementValue("IsBrokenReason", string.Empty);
            IsEmitter = st.GetElementValue("IsEmitter", false);
            IsDetector = st.GetElementValue("IsDetector", false);
        }

        public virtual void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("Id", Id ?? string.Empty);
            st.SetElementValue("Name", Name ?? string.Empty);
            st.SetElementValue("UniqueName", UniqueName ?? string.Empty);
            st.SetElementValue("Model", Model ?? string.Empty);
            st.SetElementValue("Motorization", Motorization.ToString());
            st.SetElementValue("IsAvailable", IsAvailable);
            st.SetElementValue("IsBroken", IsBroken);
            st.SetElementValue("IsBrokenReason", IsBrokenReason ?? string.Empty);
            st.SetElementValue("IsEmitter", IsEmitter);
            st.SetElementValue("IsDetector", IsDetector);
        }
    }
}
