// Stand-in for the device host's description of an emission filter.
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class EmissionFilterConfiguration : FilterConfiguration
    {
        public EmissionFilterConfiguration()
        {
            WavelengthAreas = new ObservableCollection<EmissionWavelengthArea>();
        }

        /// <summary>
        /// Emission bands the filter passes.
        /// </summary>
        public ObservableCollection<EmissionWavelengthArea> WavelengthAreas { get; private set; }
    }
}
