// The toggle button that pages name as ToggleButtonControl of the absent control library Zenlelio.Micro.CoreControls: the suite's own ObbevikToggleButtonControl (027) under that name.
namespace Zenlelio.Micro.CoreControls
{
    public class ToggleButtonControl : Zenlelio.Micro.Controls.ObbevikToggleButtonControl
    {
    }
}
