// Stand-in for WPF's System.Windows.RoutedEventArgs under Mono (runtime only): the arguments of a routed event, with whether a handler has handled it.
namespace System.Windows
{
    public class RoutedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }
}
