// Stand-in for WPF's System.Windows.Input.CanExecuteRoutedEventHandler under Mono (runtime only): the handler that answers whether a bound command can run.
namespace System.Windows.Input
{
    public delegate void CanExecuteRoutedEventHandler(object sender, CanExecuteRoutedEventArgs e);
}
