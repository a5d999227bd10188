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

        /// <summary>
        /// The emission bands the filter passes; none listed: the whole spectrum.
        /// </summary>
        public LM.BandSpectrum EmissionBandSpectrum
        {
            get { return ReflectorConfiguration.ToBandSpectrum(System.Linq.Enumerable.Select(WavelengthAreas, a => new LM.BandSpectrum.Band(a.EmissionLow, a.EmissionHigh))); }
        }
    }
}
