// Stand-in for SharpenEffect, the pixel-shader effect that sharpens the displayed image; its compiled shader is absent, so the effect has no shader and shows the image as it is.
using System.Windows.Media.Effects;

namespace CyriTix.View
{
    public class SharpenEffect : ShaderEffect
    {
    }
}
