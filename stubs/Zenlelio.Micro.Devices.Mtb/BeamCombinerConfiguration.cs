// Stand-in for the device host's laser beam combiner configuration.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class BeamCombinerConfiguration : DeviceConfiguration
    {
        /// <summary>
        /// Wavelength of the laser line the combiner couples in, in nm.
        /// </summary>
        public double Wavelength { get; set; }
    }
}
