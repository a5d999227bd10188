// Stand-in for the device host's configuration of the whole microscope: the kind of stand and its beam paths by name ("TransmittedLightPath", "ReflectedLightPath", "ObservationPath").
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices
{
    public class MicroscopeConfiguration : DeviceConfiguration
    {
        public MicroscopeConfiguration()
        {
            Stand = StandCharacteristic.Standard;
            BeamPaths = new Dictionary<string, BeamPathNode>();
        }

        public StandCharacteristic Stand { get; set; }

        public Dictionary<string, BeamPathNode> BeamPaths { get; private set; }

        /// <summary>
        /// The devices the configuration describes.
        /// </summary>
        public List<LightPathDevice> Devices { get; set; }
    }
}
