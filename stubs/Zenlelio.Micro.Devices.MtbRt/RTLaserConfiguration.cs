// Stand-in for the device host's configuration of a laser of a real-time laser bench: its wavelength and whether it can be switched on and off.
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class RTLaserConfiguration : DeviceConfiguration
    {
        public double Wavelength { get; set; }

        public bool HasOnOff { get; set; }
    }
}
