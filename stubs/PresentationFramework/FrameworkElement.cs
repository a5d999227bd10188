// Stand-in for WPF's System.Windows.FrameworkElement under Mono (runtime only): the element that the UI configuration's menu items are and whose Unloaded event the service distributor's window instances follow.
namespace System.Windows
{
    public class FrameworkElement : UIElement
    {
        public event RoutedEventHandler Unloaded;
    }
}
