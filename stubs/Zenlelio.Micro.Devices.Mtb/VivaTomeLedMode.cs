// Stand-in for the device host's VivaTome button illumination (LED) modes.
namespace Zenlelio.Micro.Devices.Mtb
{
    public enum VivaTomeLedMode
    {
        On,
        Off,
        Auto,
        AfterImaging
    }
}
