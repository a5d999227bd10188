// Stand-in for the device host's lamp modes.
namespace Zenlelio.Micro.Devices.Mtb
{
    public enum LampMode
    {
        Off,
        On,
        Manual,
        Normal3200K,
        Standby
    }
}
