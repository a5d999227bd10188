// Stand-in for the device host's multi-line laser configuration: the wavelengths (nm) of its lines.
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices.Compounds
{
    public class MultiLaserConfiguration : DeviceConfiguration
    {
        public MultiLaserConfiguration()
        {
            Wavelengths = new List<double>();
        }

        public List<double> Wavelengths { get; private set; }
    }
}
