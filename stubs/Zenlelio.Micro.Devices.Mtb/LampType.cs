// Stand-in for the device host's kind of lamp that a lamp configuration names (the image metadata records the light source type from it).
namespace Zenlelio.Micro.Devices.Mtb
{
    public enum LampType
    {
        Bulb,
        Arc,
        LED,
        MultipleColorLED,
        Laser,
    }
}
