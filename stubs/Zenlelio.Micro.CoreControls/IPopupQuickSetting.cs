// Stand-in for IPopupQuickSetting of the absent control library Zenlelio.Micro.CoreControls: marks a control that can be shown as a quick setting in a popup; it asks nothing of the control.
namespace Zenlelio.Micro.CoreControls
{
    public interface IPopupQuickSetting
    {
    }
}
