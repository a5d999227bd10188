// Stand-in for the absent 3D volume renderer: the stereo display modes.
namespace CyriTix.ViewModels
{
    public enum Render3dStereoMode
    {
        None,
        RedGreenAnaglyph
    }
}
