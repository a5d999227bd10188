// Stand-in for WPF's System.Windows.Input.RoutedCommand under Mono (runtime only): a named command of an owner type with its input gestures; with no element tree to route through, it executes through the class bindings of its owner type (CommandManager).
namespace System.Windows.Input
{
    public class RoutedCommand : ICommand
    {
        public RoutedCommand(string name, Type ownerType)
        {
            Name = name;
            OwnerType = ownerType;
        }

        public event EventHandler CanExecuteChanged;

        public string Name { get; }

        public Type OwnerType { get; }

        public InputGestureCollection InputGestures { get; } = new InputGestureCollection();

        public bool CanExecute(object parameter)
        {
            return CommandManager.CanExecute(this, parameter);
        }

        public void Execute(object parameter)
        {
            CommandManager.Execute(this, parameter);
        }

        /// <summary>
        /// With no element tree, the target is not routed through: the class bindings answer, as for <see cref="CanExecute(object)"/>.
        /// </summary>
        public bool CanExecute(object parameter, IInputElement target)
        {
            return CommandManager.CanExecute(this, parameter);
        }

        public void Execute(object parameter, IInputElement target)
        {
            CommandManager.Execute(this, parameter);
        }
    }
}
