// Stand-in for the absent 3D volume renderer: the pairs of clipping planes that cut out a wedge.
namespace CyriTix.ViewModels
{
    public enum Render3dClippingWedge
    {
        None,
        XyAndXz,
        XyAndYz,
        XzAndYz
    }
}
