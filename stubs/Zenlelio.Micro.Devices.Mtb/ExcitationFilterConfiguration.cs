// Stand-in for the device host's description of an excitation filter.
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class ExcitationFilterConfiguration : FilterConfiguration
    {
        public ExcitationFilterConfiguration()
        {
            WavelengthAreas = new ObservableCollection<ExcitationWavelengthArea>();
        }

        /// <summary>
        /// Excitation bands the filter passes.
        /// </summary>
        public ObservableCollection<ExcitationWavelengthArea> WavelengthAreas { get; private set; }
    }
}
