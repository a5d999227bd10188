// Stand-in for the device host's light path kinds: the paths along which devices are linked to their predecessor and successors.
namespace Zenlelio.Micro.Devices
{
    public enum LightPathType
    {
        None,
        Observation,
        Transmitted,
        Reflected,
        Oblique,
        Normal,
        // The slide scanner's preview light path (the wizard switches to it on that stand)
        Si200,
    }
}
