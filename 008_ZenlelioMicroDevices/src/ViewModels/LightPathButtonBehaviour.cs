/*
 * How a device's light-path button behaves when it is shown and clicked. ExtendedLightPathButton
 * reads Icon and Text (popup with the icon or NoIconText); the view models choose among the others.
 */
namespace Zenlelio.Micro.Devices.ViewModels
{
    /// <summary>
    /// Behaviour of a light path button.
    /// </summary>
    public enum LightPathButtonBehaviour
    {
        None,

        Advanced,

        AdvancedPopup,

        AlwaysCreateNewWindow,

        CombinedLightPathButton,

        ControlContent,

        ControlType,

        Defaultcontrol,

        DropDownContent,

        ExtendedDeviceDependentIcon,

        Icon,

        IndividualPopup,

        IsStateChangedAlwaysOnClick,

        LightPathPopup,

        Multiple,

        NoLightPathButton,

        NonSelectable,

        Nothing,

        OnOff,

        OpenPopup,

        OwnButton,

        OwnDialog,

        Popup,

        PopupControl,

        PopupOnClick,

        PopupWindow,

        Spinner,

        Switch,

        Text,

        ToggleButtonPopup,

        ToggleCommand,

        ToggleOpenClose,

        Toolbar,

        Transparent,

        TwoHeads_ActiveItemAtTop,

        TwoState,

        UpdateOnly,

        UserControl,
    }
}
