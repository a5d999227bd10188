// Stand-in for MenuButton of the absent control library Zenlelio.Micro.CoreControls: a button that opens its context menu when clicked.
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Zenlelio.Micro.CoreControls
{
    public class MenuButton : Button
    {
        protected override void OnClick()
        {
            base.OnClick();
            if (ContextMenu != null)
            {
                ContextMenu.PlacementTarget = this;
                ContextMenu.Placement = PlacementMode.Bottom;
                ContextMenu.IsOpen = true;
            }
        }
    }
}
