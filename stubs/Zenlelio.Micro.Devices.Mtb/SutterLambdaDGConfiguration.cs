// Stand-in for the device host's configuration of a Sutter Lambda DG light source: the filters of its excitation and transmission wheels.
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class SutterLambdaDGConfiguration : DeviceConfiguration
    {
        /// <summary>
        /// Configuration of the source's shutter (its Id names the shutter component).
        /// </summary>
        public DeviceConfiguration Shutter { get; set; }

        public SutterLambdaDGConfiguration()
        {
            ExcitationFilters = new List<ChangerElementConfiguration>();
            TransmissionFilters = new List<ChangerElementConfiguration>();
        }

        public List<ChangerElementConfiguration> ExcitationFilters { get; private set; }

        public List<ChangerElementConfiguration> TransmissionFilters { get; private set; }
    }
}
