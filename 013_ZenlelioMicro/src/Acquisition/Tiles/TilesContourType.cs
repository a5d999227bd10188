/*
 * The outline of a tile region.
 */
namespace Zenlelio.Micro.Acquisition
{
    public enum TilesContourType
    {
        Rectangle,
        Ellipse,
        Polygon,
        Circle,
    }
}
