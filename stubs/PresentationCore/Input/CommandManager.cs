// Stand-in for WPF's System.Windows.Input.CommandManager under Mono (runtime only): keeps the class command bindings; a command runs through the first binding of its own that a class holds.
using System.Collections.Generic;

namespace System.Windows.Input
{
    public sealed class CommandManager
    {
        private static readonly Dictionary<Type, List<CommandBinding>> classBindings = new Dictionary<Type, List<CommandBinding>>();

        public static void RegisterClassCommandBinding(Type type, CommandBinding commandBinding)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (commandBinding == null)
                throw new ArgumentNullException(nameof(commandBinding));
            lock (classBindings)
            {
                if (!classBindings.TryGetValue(type, out List<CommandBinding> bindings))
                    classBindings[type] = bindings = new List<CommandBinding>();
                bindings.Add(commandBinding);
            }
        }

        internal static bool CanExecute(ICommand command, object parameter)
        {
            var args = new CanExecuteRoutedEventArgs(command, parameter);
            foreach (CommandBinding binding in BindingsOf(command))
            {
                if (binding.OnCanExecute(null, args))
                    return args.CanExecute;
            }
            return false;
        }

        internal static void Execute(ICommand command, object parameter)
        {
            var args = new ExecutedRoutedEventArgs(command, parameter);
            foreach (CommandBinding binding in BindingsOf(command))
            {
                if (binding.OnExecuted(null, args) && args.Handled)
                    return;
            }
        }

        private static List<CommandBinding> BindingsOf(ICommand command)
        {
            var found = new List<CommandBinding>();
            lock (classBindings)
            {
                // Bindings of every registered type are searched, whatever type they were
                // registered for; WPF consults only the class bindings of the target element's
                // type and its bases while routing.
                foreach (List<CommandBinding> bindings in classBindings.Values)
                    found.AddRange(bindings.FindAll(b => b.Command == command));
            }
            return found;
        }
    }
}
