// Stand-in for the device host's configuration of the TIRF slider.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class TIRFSliderConfiguration : DeviceConfiguration
    {
    }
}
