// Stand-in for the absent 3D volume renderer: where the scale bar is drawn.
namespace CyriTix.ViewModels
{
    public enum Render3dScaleBar
    {
        None,
        Horizontal
    }
}
