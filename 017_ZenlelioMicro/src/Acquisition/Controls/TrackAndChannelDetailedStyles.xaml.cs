/*
 * Code-behind for a resource dictionary whose templates send every executed routed command through
 * the application command manager via one shared handler.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class TrackAndChannelDetailedStyles : ResourceDictionary
    {
        protected void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }
    }
}
