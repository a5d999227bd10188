// Stand-in for WPF's System.Windows.Input.CanExecuteRoutedEventArgs under Mono (runtime only): the command asked about, its parameter and the answer.
namespace System.Windows.Input
{
    public sealed class CanExecuteRoutedEventArgs : RoutedEventArgs
    {
        internal CanExecuteRoutedEventArgs(ICommand command, object parameter)
        {
            Command = command;
            Parameter = parameter;
        }

        public ICommand Command { get; }

        public object Parameter { get; }

        public bool CanExecute { get; set; }
    }
}
