// Stand-in for the device host's configuration of a fluorescence LED (of the stand or of an LED light source): its wavelength in nm.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class LEDConfiguration : DeviceConfiguration
    {
        /// <summary>
        /// Highest intensity the LED can be set to, in percent.
        /// </summary>
        public double MaxPosition { get; set; } = 100.0;

        /// <summary>
        /// Lowest intensity the LED can be set to, in percent.
        /// </summary>
        public double MinPosition { get; set; }

        /// <summary>
        /// Smallest intensity change the LED makes, in percent.
        /// </summary>
        public double StepWidth { get; set; } = 1.0;

        /// <summary>
        /// Peak wavelength of the LED in nm.
        /// </summary>
        public double Wavelength { get; set; }

        /// <summary>
        /// The LED's emission: a band 20 nm wide (a fluorescence LED's typical half width) around its peak wavelength.
        /// </summary>
        public LM.BandSpectrum BandSpectrum
        {
            get { return new LM.BandSpectrum(new[] { new LM.BandSpectrum.Band(Wavelength - 10, Wavelength + 10) }); }
        }
    }
}
