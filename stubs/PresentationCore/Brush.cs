// Stand-in for WPF's System.Windows.Media.Brush under Mono (runtime only): the base of the brushes that the display settings hold, with its opacity.
using System.Windows;

namespace System.Windows.Media
{
    public abstract class Brush : Freezable
    {
        public double Opacity { get; set; } = 1.0;
    }
}
