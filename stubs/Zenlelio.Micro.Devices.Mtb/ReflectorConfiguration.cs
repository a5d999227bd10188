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

        /// <summary>
        /// The special features of the reflector module (e.g. TIRF).
        /// </summary>
        public ReflectorFeatureTypes Features { get; set; }
    }
}
