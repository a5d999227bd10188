// Stand-in for the device host's description of a reflector module on the reflector turret: its excitation and emission wavelength areas.
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class ReflectorConfiguration : SpectralInfluencerConfiguration
    {
        public ReflectorConfiguration()
        {
            WavelengthAreas = new ObservableCollection<ReflectorWavelengthArea>();
        }

        public ObservableCollection<ReflectorWavelengthArea> WavelengthAreas { get; private set; }
    }
}
