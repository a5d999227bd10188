// Stand-in for the device host's configuration of the real-time laser module (its lasers, ports and main shutter).
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices.MtbRt
{
    public class RTLaserModuleConfiguration : DeviceConfiguration
    {
        public RTLaserModuleConfiguration()
        {
            Ports = new List<RTLaserPortConfiguration>();
            Lasers = new List<RTLaserConfiguration>();
        }

        /// <summary>
        /// The module's lasers.
        /// </summary>
        public List<RTLaserConfiguration> Lasers { get; private set; }

        /// <summary>
        /// The module's main shutter, null where it has none.
        /// </summary>
        public DeviceConfiguration MainShutter { get; set; }

        /// <summary>
        /// The module's ports, each with the laser lines it carries.
        /// </summary>
        public List<RTLaserPortConfiguration> Ports { get; private set; }
    }
}
