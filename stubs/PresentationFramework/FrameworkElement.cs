// Stand-in for WPF's System.Windows.FrameworkElement under Mono (runtime only): the element that the UI configuration's menu items are, whose Unloaded event the service distributor's window instances follow and whose Tag a document container's tab holds its document in.
namespace System.Windows
{
    public class FrameworkElement : UIElement
    {
        public event RoutedEventHandler Unloaded;

        public object Tag { get; set; }
    }
}
