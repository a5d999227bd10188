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
        public new ReflectorFeatureTypes Features { get; set; }

        /// <summary>
        /// The excitation bands of the module's wavelength areas; none listed: the whole spectrum.
        /// </summary>
        public LM.BandSpectrum ExcitationBandSpectrum
        {
            get { return ToBandSpectrum(System.Linq.Enumerable.Select(WavelengthAreas, a => new LM.BandSpectrum.Band(a.ExcitationLow, a.ExcitationHigh))); }
        }

        /// <summary>
        /// The emission bands of the module's wavelength areas; none listed: the whole spectrum.
        /// </summary>
        public LM.BandSpectrum EmissionBandSpectrum
        {
            get { return ToBandSpectrum(System.Linq.Enumerable.Select(WavelengthAreas, a => new LM.BandSpectrum.Band(a.EmissionLow, a.EmissionHigh))); }
        }

        internal static LM.BandSpectrum ToBandSpectrum(System.Collections.Generic.IEnumerable<LM.BandSpectrum.Band> bands)
        {
            LM.BandSpectrum.Band[] array = System.Linq.Enumerable.ToArray(bands);
            return array.Length == 0 ? LM.BandSpectrum.One : new LM.BandSpectrum(array);
        }
    }
}
