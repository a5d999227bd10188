// Stand-in for WPF's System.Windows.Input.CommandBinding under Mono (runtime only): binds a command to the handlers that decide whether it can run and run it.
namespace System.Windows.Input
{
    public class CommandBinding
    {
        public CommandBinding(ICommand command)
        {
            Command = command;
        }

        public CommandBinding(ICommand command, ExecutedRoutedEventHandler executed)
            : this(command)
        {
            Executed += executed;
        }

        public CommandBinding(ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute)
            : this(command, executed)
        {
            CanExecute += canExecute;
        }

        public ICommand Command { get; set; }

        public event ExecutedRoutedEventHandler Executed;

        public event CanExecuteRoutedEventHandler CanExecute;

        internal bool OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Without a CanExecute handler this binding gives no answer, whereas WPF counts a
            // binding that has an Executed handler as able to run.
            if (CanExecute == null)
                return false;
            CanExecute(sender, e);
            return true;
        }

        internal bool OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (Executed == null)
                return false;
            Executed(sender, e);
            return true;
        }
    }
}
