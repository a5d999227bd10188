// Stand-in for WPF's System.Windows.Input.ExecutedRoutedEventArgs under Mono (runtime only): the command being run and its parameter.
namespace System.Windows.Input
{
    public sealed class ExecutedRoutedEventArgs : RoutedEventArgs
    {
        internal ExecutedRoutedEventArgs(ICommand command, object parameter)
        {
            Command = command;
            Parameter = parameter;
        }

        public ICommand Command { get; }

        public object Parameter { get; }
    }
}
