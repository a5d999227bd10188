/*
 * Adapts WPF's ICommand to an owner that handles many commands by name. CanExecute and Execute
 * both pass the stored command name and the parameter on to the owner. Nothing here raises
 * CanExecuteChanged on its own, so the owner must call OnCanExecuteChanged when availability
 * changes.
 */
using System;
using Zenlelio.Micro.Interface;
using System.Windows.Input;

namespace Zenlelio.Micro.Base
{
    public class NamedCommand: ICommand
    {
        #region member
        string commandName;
        INamedCommandHandler owner;
        #endregion

        #region construction
        public NamedCommand(INamedCommandHandler owner, string commandName)
        {
            this.owner = owner;
            this.commandName = commandName;
        }
        #endregion

        #region ICommand Members


        public bool CanExecute(object parameter)
        {
            return owner.CanExecuteCommand(commandName, parameter);
        }

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler CanExecuteChanged;


        public void Execute(object parameter)
        {
            owner.ExecuteCommand(commandName, parameter);
        }



        #endregion
    }



}
