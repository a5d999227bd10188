// Stand-in for the device host's configuration of the combined LED light source: the configurations of its two Colibri units.
using Zenlelio.Micro.Devices.Mtb;

namespace Zenlelio.Micro.Devices.Compounds
{
    public class CombinedColibriConfiguration : DeviceConfiguration
    {
        public CombinedColibriConfiguration()
        {
            Colibri1 = new ColibriConfiguration();
            Colibri2 = new ColibriConfiguration();
        }

        public ColibriConfiguration Colibri1 { get; set; }

        public ColibriConfiguration Colibri2 { get; set; }
    }
}
