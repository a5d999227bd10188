// Stand-in for WPF's System.Windows.RoutedEventHandler under Mono (runtime only): the handler of a routed event (a window's Unloaded).
namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
}
