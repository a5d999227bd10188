// Stand-in for the device host's contrast manager modes of the stand (how the contrast method follows objective changes).
namespace Zenlelio.Micro.Devices.Mtb
{
    public enum ContrastManagerModes
    {
        Unknown,
        Off,
        OnDemand,
        ContrastRetaining,
        BrightField
    }
}
