// Stand-in for the device host's configuration of a laser of a real-time laser bench: its wavelength(s), whether it can be tuned and whether it can be switched on and off.
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices.MtbRt
{
    public class RTLaserConfiguration : DeviceConfiguration
    {
        public RTLaserConfiguration()
        {
            Wavelengths = new List<int>();
        }

        /// <summary>
        /// The wavelengths in nm that a fixed laser emits.
        /// </summary>
        public List<int> Wavelengths { get; private set; }

        /// <summary>
        /// A tunable laser emits the wavelength it is set to.
        /// </summary>
        public bool IsTunable { get; set; }

        public double Wavelength { get; set; }

        public bool HasOnOff { get; set; }
    }
}
