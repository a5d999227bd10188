// Stand-in for the absent 3D volume renderer: how a clipping plane is drawn.
namespace CyriTix.ViewModels
{
    public enum Render3dClipPlaneStyle
    {
        None,
        Textured
    }
}
