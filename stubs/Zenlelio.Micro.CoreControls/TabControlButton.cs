// Stand-in for TabControlButton of the absent control library Zenlelio.Micro.CoreControls: a plain button that tab control templates place in their header strip (options, close).
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class TabControlButton : Button
    {
    }
}
