// Stand-in for ExtendedContextMenu of the absent control library Zenlelio.Micro.CoreControls: a plain context menu.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class ExtendedContextMenu : ContextMenu
    {
    }
}
