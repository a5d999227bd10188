// Stand-in for LowBlueHighRedEffect, the pixel-shader effect of the histogram view that shows the pixels below LevelLow in blue and above LevelHigh in red over OriginalInput; its compiled shader is absent, so the effect has no shader and shows the image as it is.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace CyriTix.View
{
    public class LowBlueHighRedEffect : ShaderEffect
    {
        public static readonly DependencyProperty LevelLowProperty =
            DependencyProperty.Register("LevelLow", typeof(double), typeof(LowBlueHighRedEffect), new UIPropertyMetadata(0.0));

        public static readonly DependencyProperty LevelHighProperty =
            DependencyProperty.Register("LevelHigh", typeof(double), typeof(LowBlueHighRedEffect), new UIPropertyMetadata(1.0));

        public static readonly DependencyProperty OriginalInputProperty =
            DependencyProperty.Register("OriginalInput", typeof(Brush), typeof(LowBlueHighRedEffect), new UIPropertyMetadata(null));
    }
}
