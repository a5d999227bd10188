// Stand-in for the device host's description of a changer element that changes the light's spectrum (filter, reflector, beam splitter).
using System.Collections.ObjectModel;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class SpectralInfluencerConfiguration : ChangerElementConfiguration
    {
        public SpectralInfluencerConfiguration()
        {
            TransmissionWavelengthAreas = new ObservableCollection<BandSpectrum.Band>();
        }

        /// <summary>
        /// Wavelength bands (nm) the element passes; none listed: it passes the whole spectrum.
        /// </summary>
        public ObservableCollection<BandSpectrum.Band> TransmissionWavelengthAreas { get; private set; }

        /// <summary>
        /// The element's transmittance as a band spectrum: its bands, or the whole spectrum while none is listed.
        /// </summary>
        public BandSpectrum TransmissionBandSpectrum
        {
            get
            {
                if (TransmissionWavelengthAreas.Count == 0)
                {
                    return BandSpectrum.One;
                }

                var bands = new BandSpectrum.Band[TransmissionWavelengthAreas.Count];
                TransmissionWavelengthAreas.CopyTo(bands, 0);
                return new BandSpectrum(bands);
            }
        }
    }
}
