/*
 * The routed commands of the tiles lists (move the selected positions up or down, sort the
 * positions by their centres). Each is opened through ApplicationCommandManager.OpenRoutedCommand
 * under its field name, as ExtendedCommands does, so a command found by name is the same object.
 */
using System.Windows.Input;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public static class TilesCommands
    {
        public static readonly RoutedCommand MoveDownSelectedPositionedRegionsCommand = Open("MoveDownSelectedPositionedRegionsCommand");

        public static readonly RoutedCommand MoveUpSelectedPositionedRegionsCommand = Open("MoveUpSelectedPositionedRegionsCommand");

        public static readonly RoutedCommand SortPositionedRegionsByCenterPositionFirstXCommand = Open("SortPositionedRegionsByCenterPositionFirstXCommand");

        public static readonly RoutedCommand SortPositionedRegionsByCenterPositionFirstYCommand = Open("SortPositionedRegionsByCenterPositionFirstYCommand");

        private static RoutedCommand Open(string name)
        {
            return ApplicationCommandManager.Instance.OpenRoutedCommand(name);
        }
    }
}
