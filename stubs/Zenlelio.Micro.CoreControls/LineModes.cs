// Stand-in for LineModes of the absent control library Zenlelio.Micro.CoreControls: how a separator line is drawn (solid, or a point on every fourth pixel).
namespace Zenlelio.Micro.CoreControls
{
    public enum LineModes
    {
        Solid,
        PointEachFourth,
    }
}
