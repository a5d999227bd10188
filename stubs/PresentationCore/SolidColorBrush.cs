// Stand-in for WPF's System.Windows.Media.SolidColorBrush under Mono (runtime only): a brush of one colour.
using System.Windows;

namespace System.Windows.Media
{
    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        protected override Freezable CreateInstanceCore()
        {
            return new SolidColorBrush();
        }
    }
}
