// Stand-in for the device host's configuration of one observation mode: an element of the observation mode changer.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ObservationModeConfiguration : ChangerElementConfiguration
    {
    }
}
