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

        /// <summary>
        /// What the element is (emission or excitation filter, beam splitter toward emission or excitation).
        /// </summary>
        public SpectralInfluencerFeatures Features { get; set; }

        /// <summary>
        /// The bands the element reflects: the spectrum (MinWavelength to MaxWavelength) outside its transmission bands,
        /// so a splitter loses no light.
        /// </summary>
        public BandSpectrum ReflectionBandSpectrum
        {
            get
            {
                var reflected = new System.Collections.Generic.List<BandSpectrum.Band>();
                double lower = BandSpectrum.Band.MinWavelength;
                foreach (BandSpectrum.Band band in System.Linq.Enumerable.OrderBy(TransmissionBandSpectrum.Bands, b => b.Lower))
                {
                    if (band.Lower > lower)
                    {
                        reflected.Add(new BandSpectrum.Band(lower, band.Lower));
                    }

                    lower = System.Math.Max(lower, band.Upper);
                }

                if (lower < BandSpectrum.Band.MaxWavelength)
                {
                    reflected.Add(new BandSpectrum.Band(lower, BandSpectrum.Band.MaxWavelength));
                }

                return reflected.Count == 0 ? BandSpectrum.Zero : new BandSpectrum(reflected.ToArray());
            }
        }
    }
}
