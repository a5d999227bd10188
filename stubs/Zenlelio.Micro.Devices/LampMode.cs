// Stand-in for the device host's lamp modes (Zenlelio.Micro.Devices.LampMode: 013 SmartSetup and 002's scripting converter name it here; the Mtb Lamp stand-in uses it).
namespace Zenlelio.Micro.Devices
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
