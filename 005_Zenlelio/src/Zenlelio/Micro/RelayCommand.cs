/*
 * Wraps an execute delegate and an optional can-execute predicate as a WPF ICommand. Each
 * CanExecuteChanged handler is stored in a private event and also attached to
 * CommandManager.RequerySuggested. It therefore fires both when WPF requeries commands and when
 * RaiseCanExecuteChanged is called.
 */
namespace Zenlelio.Micro
{
    using System;
    using System.Windows.Input;
    using System.Diagnostics;

    /// <summary>
    /// see http://compositionalit.azurewebsites.net/2009/07/09/WPF-MVVM-Using-Commands-With-MVVM.aspx
    /// A command whose sole purpose is to 
    /// relay its functionality to other
    /// objects by invoking delegates. The
    /// default return value for the CanExecute
    /// method is 'true'.
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Fields

        readonly Action<object> execute;
        /// <summary>
        /// A null predicate means the command can always execute.
        /// </summary>
        readonly Predicate<object> canExecute;

        #endregion // Fields

        #region Constructors

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Only execute is required; canExecute may be null.
            if (execute == null)
                throw new ArgumentNullException("execute");

            this.execute = execute;
            this.canExecute = canExecute;
        }
        #endregion // Constructors

        #region ICommand Members
        public event EventHandler CanExecuteChanged
        {
            add
            {
                this.canExecuteChanged += value;
                // Each handler joins both sources, so the remove accessor has to undo both.
                CommandManager.RequerySuggested += value;
            }

            remove
            {
                this.canExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        private event EventHandler canExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            // The local copy makes the null check and the invocation use the same delegate.
            var localCopy = this.canExecuteChanged;
            if (localCopy != null)
            {
                localCopy(this, new EventArgs());
            }
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // With no predicate the result is true; otherwise the predicate decides for the given
            // parameter.
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            // Exceptions from the delegate reach the caller unchanged.
            this.execute(parameter);
        }

        #endregion // ICommand Members
    }
}
