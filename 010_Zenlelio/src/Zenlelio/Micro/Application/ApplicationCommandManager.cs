namespace Zenlelio.Micro.Application
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Keeps the application's routed commands by name and hands each command that a window passes on
    /// to its handler: first to the active command target last registered for the command (the view
    /// that currently serves it), then to the class binding registered for it.
    /// </summary>
    public sealed class ApplicationCommandManager
    {
        private static readonly ApplicationCommandManager instance = new ApplicationCommandManager();

        private static readonly Dictionary<ICommand, CommandHandlers> classBindings = new Dictionary<ICommand, CommandHandlers>();

        private readonly RoutedCommandCollection routedCommands = new RoutedCommandCollection();

        private readonly List<CommandHandlers> activeTargets = new List<CommandHandlers>();

        private ApplicationCommandManager()
        {
        }

        public static ApplicationCommandManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Gets the commands opened so far, by name.
        /// </summary>
        public RoutedCommandCollection RoutedCommands
        {
            get { return this.routedCommands; }
        }

        /// <summary>
        /// Gets the command of the given name; the first call for a name creates it, so every caller
        /// of the same name shares one command.
        /// </summary>
        public RoutedCommand OpenRoutedCommand(string name)
        {
            lock (this.routedCommands)
            {
                if (this.routedCommands.Contains(name))
                {
                    return this.routedCommands[name];
                }

                var command = new RoutedUICommand(LocalizeCommandText(name, name), name, typeof(ApplicationCommandManager));
                this.routedCommands.Add(command);
                return command;
            }
        }

        /// <summary>
        /// Makes <paramref name="target"/> the handler of <paramref name="command"/> until it is
        /// unregistered or another target registers for the same command.
        /// </summary>
        public void RegisterCommandHandlers(object target, ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute)
        {
            lock (this.activeTargets)
            {
                this.activeTargets.Add(new CommandHandlers(target, command, executed, canExecute));
            }

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Removes every command registration of <paramref name="target"/>.
        /// </summary>
        public void UnregisterCommandHandlers(object target)
        {
            lock (this.activeTargets)
            {
                this.activeTargets.RemoveAll(t => ReferenceEquals(t.Target, target));
            }

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The name the data table and measurement views use for <see cref="RegisterCommandHandlers"/>.
        /// </summary>
        public void RegisterActiveCommandTarget(object target, ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute)
        {
            this.RegisterCommandHandlers(target, command, executed, canExecute);
        }

        /// <summary>
        /// The name the data table and measurement views use for <see cref="UnregisterCommandHandlers"/>.
        /// </summary>
        public void UnregisterActiveCommandTarget(object target)
        {
            this.UnregisterCommandHandlers(target);
        }

        /// <summary>
        /// Registers the handlers of <paramref name="command"/> for every window of the application.
        /// </summary>
        public static void RegisterClassCommandBinding(ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute = null)
        {
            var binding = canExecute == null ? new CommandBinding(command, executed) : new CommandBinding(command, executed, canExecute);
            lock (classBindings)
            {
                classBindings[command] = new CommandHandlers(null, command, executed, canExecute);
            }

            CommandManager.RegisterClassCommandBinding(typeof(Window), binding);
        }

        /// <summary>
        /// Runs the handler of the command in <paramref name="e"/>: that of its active command target,
        /// else its class binding. <paramref name="e"/> is marked handled when a handler ran.
        /// </summary>
        public static void InvokeRoutedCommand(object sender, ExecutedRoutedEventArgs e)
        {
            CommandHandlers target = instance.FindActiveTarget(e.Command);
            if (target != null)
            {
                target.Executed(target.Target, e);
                e.Handled = true;
                return;
            }

            CommandHandlers binding = FindClassBinding(e.Command);
            if (binding != null)
            {
                binding.Executed(sender, e);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Sets whether the command in <paramref name="e"/> can run: asks its active command target,
        /// else its class binding; a handler without a can-execute check can always run. A command
        /// without any handler stays unable to run.
        /// </summary>
        public static void CanInvokeRoutedCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            CommandHandlers target = instance.FindActiveTarget(e.Command);
            if (target != null)
            {
                if (target.CanExecute != null)
                {
                    target.CanExecute(target.Target, e);
                }
                else
                {
                    e.CanExecute = true;
                }

                e.Handled = true;
                return;
            }

            CommandHandlers binding = FindClassBinding(e.Command);
            if (binding != null)
            {
                if (binding.CanExecute != null)
                {
                    binding.CanExecute(sender, e);
                }
                else
                {
                    e.CanExecute = true;
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Gets the localized text of the command <paramref name="name"/>, or <paramref name="defaultText"/>.
        /// </summary>
        public static string LocalizeCommandText(string name, string defaultText)
        {
            return Localizer.Instance.GetString(name, defaultText);
        }

        private static CommandHandlers FindClassBinding(ICommand command)
        {
            lock (classBindings)
            {
                CommandHandlers binding;
                return command != null && classBindings.TryGetValue(command, out binding) ? binding : null;
            }
        }

        private CommandHandlers FindActiveTarget(ICommand command)
        {
            lock (this.activeTargets)
            {
                return this.activeTargets.LastOrDefault(t => t.Command == command);
            }
        }

        private sealed class CommandHandlers
        {
            public CommandHandlers(object target, ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute)
            {
                this.Target = target;
                this.Command = command;
                this.Executed = executed;
                this.CanExecute = canExecute;
            }

            public object Target { get; }

            public ICommand Command { get; }

            public ExecutedRoutedEventHandler Executed { get; }

            public CanExecuteRoutedEventHandler CanExecute { get; }
        }
    }
}
