namespace Zenlelio.Micro.Interface
{
    /// <summary>
    /// Handles commands that are told apart by their name.
    /// </summary>
    public interface INamedCommandHandler
    {
        /// <summary>
        /// Tells whether the named command can run.
        /// </summary>
        bool CanExecuteCommand(string commandName, object parameter);

        /// <summary>
        /// Runs the named command.
        /// </summary>
        void ExecuteCommand(string commandName, object parameter);
    }
}
