// Stand-in for the absent 3D volume renderer: the measuring tools.
namespace CyriTix.ViewModels
{
    public enum Render3dMeasurementTool
    {
        None,
        Line,
        Polyline,
        Polygon,
        Angle
    }
}
