// Stand-in for WPF's System.Windows.Input.ExecutedRoutedEventHandler under Mono (runtime only): the handler that runs a bound command.
namespace System.Windows.Input
{
    public delegate void ExecutedRoutedEventHandler(object sender, ExecutedRoutedEventArgs e);
}
