// Stand-in for the device host's laser configuration: the laser's wavelength.
namespace Zenlelio.Micro.Devices.Compounds
{
    public class LaserConfiguration : DeviceConfiguration
    {
        /// <summary>
        /// Wavelength of the laser in nm.
        /// </summary>
        public double Wavelength { get; set; }
    }
}
