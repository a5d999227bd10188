// Stand-in for the device host's laser line configuration: the line's wavelength.
namespace Zenlelio.Micro.Devices
{
    public class LaserLineConfiguration : DeviceConfiguration
    {
        /// <summary>
        /// Wavelength of the line in nm.
        /// </summary>
        public double Wavelength { get; set; }
    }
}
