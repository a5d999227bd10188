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

        /// <summary>
        /// The excitation bands the filter passes; none listed: the whole spectrum.
        /// </summary>
        public LM.BandSpectrum ExcitationBandSpectrum
        {
            get { return ReflectorConfiguration.ToBandSpectrum(System.Linq.Enumerable.Select(WavelengthAreas, a => new LM.BandSpectrum.Band(a.ExcitationLow, a.ExcitationHigh))); }
        }
    }
}
