/*
 * Lets an object answer and run WPF commands itself; the out handled flag reports whether this
 * sink dealt with the command.
 */
using System.Windows.Input;

namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Interfaces

  public interface ICommandSink
  {
    #region Methods

    bool CanExecuteCommand(ICommand command, object parameter, out bool handled);

    void ExecuteCommand(ICommand command, object parameter, out bool handled);

    #endregion Methods
  }

  #endregion Interfaces
}
