// Stand-in for the device host's laser line configuration: the line's wavelength, its spectrum and its intensity range.
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.Devices
{
    public class LaserLineConfiguration : DeviceConfiguration
    {
        /// <summary>
        /// Wavelength of the line in nm.
        /// </summary>
        public double Wavelength { get; set; }

        /// <summary>
        /// Highest intensity the line can be set to, in percent.
        /// </summary>
        public double MaxPosition { get; set; } = 100.0;

        /// <summary>
        /// The line's emission as a band spectrum: one band of 1 nm around its wavelength.
        /// </summary>
        public BandSpectrum BandSpectrum
        {
            get { return new BandSpectrum(new[] { new BandSpectrum.Band(Wavelength - 0.5, Wavelength + 0.5) }); }
        }

        /// <summary>
        /// The line's emission as a sampled spectrum: 1 at its wavelength, 0 one nm to each side.
        /// </summary>
        public TransmittanceDataCollection SampledSpectrum
        {
            get
            {
                var spectrum = new TransmittanceDataCollection();
                spectrum.Clear();
                spectrum.Add(Wavelength - 1.0, 0.0);
                spectrum.Add(Wavelength, 1.0);
                spectrum.Add(Wavelength + 1.0, 0.0);
                return spectrum;
            }
        }
    }
}
