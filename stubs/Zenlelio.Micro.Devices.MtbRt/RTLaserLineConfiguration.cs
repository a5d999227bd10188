// Stand-in for the device host's configuration of a laser line of a real-time laser port.
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class RTLaserLineConfiguration : LaserLineConfiguration
    {
    }
}
