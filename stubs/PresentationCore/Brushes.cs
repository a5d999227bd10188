// Stand-in for WPF's System.Windows.Media.Brushes under Mono (runtime only): the named brushes that the library reads, each of its named colour.
namespace System.Windows.Media
{
    public sealed class Brushes
    {
        public static SolidColorBrush Red => new SolidColorBrush(Colors.Red);
    }
}
