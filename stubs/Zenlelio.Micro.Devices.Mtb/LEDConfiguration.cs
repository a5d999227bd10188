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
        /// Peak wavelength of the LED in nm.
        /// </summary>
        public double Wavelength { get; set; }
    }
}
