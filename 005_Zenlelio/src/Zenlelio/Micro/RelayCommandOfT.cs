namespace Zenlelio.Micro
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// A command whose action and check take the command parameter as a <typeparamref name="T"/>.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Predicate<T> canExecute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// A parameter that is no <typeparamref name="T"/> is passed as default(T).
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return this.canExecute == null || this.canExecute(parameter is T ? (T)parameter : default(T));
        }

        public void Execute(object parameter)
        {
            this.execute(parameter is T ? (T)parameter : default(T));
        }
    }
}
