// Stand-in for SimpleMultiInputEffect of the absent control library Zenlelio.Micro.CoreControls, the pixel-shader effect that mixes a superposed image into the ones below by MixInAmount; its compiled shader is absent, so the effect has no shader and shows the image as it is.
using System.Windows;
using System.Windows.Media.Effects;

namespace Zenlelio.Micro.CoreControls.Effects
{
    public class SimpleMultiInputEffect : ShaderEffect
    {
        public static readonly DependencyProperty MixInAmountProperty =
            DependencyProperty.Register("MixInAmount", typeof(double), typeof(SimpleMultiInputEffect), new UIPropertyMetadata(1.0));
    }
}
