/*
 * Lets a script run or query an application command by name. The name is looked up in
 * ApplicationCommandManager's routed commands, and the optional parameter and target are passed on
 * to WPF's RoutedCommand. Unknown names are ignored by Execute and give false from CanExecute.
 */
namespace Zenlelio.Micro.Scripting
{
    using Zenlelio.Micro.Analyzing;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Scripting.Core;
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This class provides functions on ZEN command part.
    /// </summary>
    public class ZenCommand : StandardOleMarshalObject
    {
        /// <summary>
        /// Nothing happens, and nothing is thrown, when the name is unknown or maps to a null
        /// command.
        /// </summary>
        public void Execute(string commandName, object parameter = null, IInputElement target = null)
        {
            if (ApplicationCommandManager.Instance.RoutedCommands.Contains(commandName))
            {
                RoutedCommand command = ApplicationCommandManager.Instance.RoutedCommands[commandName];
                if (command != null)
                {
                    command.Execute(parameter, target);
                }
            }
        }

        public bool CanExecute(string commandName, object parameter = null, IInputElement target = null)
        {
            if (ApplicationCommandManager.Instance.RoutedCommands.Contains(commandName))
            {
                // Here the command comes from OpenRoutedCommand rather than from the indexer that
                // Execute uses.
                RoutedCommand command = ApplicationCommandManager.Instance.OpenRoutedCommand(commandName);
                if (command != null)
                {
                    return command.CanExecute(parameter, target);
                }
            }

            return false;
        }
    }
}
