// Stand-in for the device host's configuration of one device (name, model, motorization, availability), as the microscope stand-in hands it out.
namespace Zenlelio.Micro.Devices
{
    /// <summary>
    /// Static description of a device: what it is called and how it is driven.
    /// </summary>
    public class DeviceConfiguration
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
    }
}
