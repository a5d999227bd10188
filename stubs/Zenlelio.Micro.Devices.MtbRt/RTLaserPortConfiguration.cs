// Stand-in for the device host's configuration of a real-time laser port: the port's laser lines.
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices.MtbRt
{
    public class RTLaserPortConfiguration : DeviceConfiguration
    {
        public RTLaserPortConfiguration()
        {
            Lines = new List<RTLaserLineConfiguration>();
        }

        public List<RTLaserLineConfiguration> Lines { get; private set; }
    }
}
