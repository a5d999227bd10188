namespace Zenlelio.Micro.Processing.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;

    using Zenlelio.Micro.Processing.ViewModels;

    /// <summary>
    /// Holds, for each registered command, the can-execute check and the action of a view model, and
    /// answers and runs those commands for it.
    /// </summary>
    public class CommandSink : ICommandSink
    {
        private readonly Dictionary<ICommand, Predicate<object>> canExecuteByCommand = new Dictionary<ICommand, Predicate<object>>();

        private readonly Dictionary<ICommand, Action<object>> executeByCommand = new Dictionary<ICommand, Action<object>>();

        /// <summary>
        /// Registers <paramref name="command"/>; a later registration of the same command replaces this one.
        /// </summary>
        public void RegisterCommand(ICommand command, Predicate<object> canExecute, Action<object> execute)
        {
            this.canExecuteByCommand[command] = canExecute;
            this.executeByCommand[command] = execute;
        }

        /// <summary>
        /// Asks the check of <paramref name="command"/>; <paramref name="handled"/> tells whether the command is registered here.
        /// </summary>
        public virtual bool CanExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            Predicate<object> canExecute;
            if (command != null && this.canExecuteByCommand.TryGetValue(command, out canExecute))
            {
                handled = true;
                return canExecute(parameter);
            }

            handled = false;
            return false;
        }

        /// <summary>
        /// Runs the action of <paramref name="command"/>; <paramref name="handled"/> tells whether the command is registered here.
        /// </summary>
        public virtual void ExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            Action<object> execute;
            if (command != null && this.executeByCommand.TryGetValue(command, out execute))
            {
                handled = true;
                execute(parameter);
                return;
            }

            handled = false;
        }
    }
}
