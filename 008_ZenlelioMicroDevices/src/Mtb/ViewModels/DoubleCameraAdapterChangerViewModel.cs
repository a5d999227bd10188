/*
 * Registers, under the MTBDoubleCameraAdapterChanger key, a changer view model that only sets up
 * its light-path button. The button opens the shared changer control, uses the dual-camera-adapter
 * icon, and keeps its advanced-mode part collapsed.
 */
using System.Windows;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// Represents the DoubleCameraAdapterChanger view model
    /// </summary>
    [DeviceViewModel("MTBDoubleCameraAdapterChanger")]
    public class DoubleCameraAdapterChangerViewModel : ChangerViewModel
    {
        #region ChangerViewModel overridden

        /// <summary>
        /// Initializes the information for the light path buttons that are displayed in the Zenlelio Micro ribbon.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.OwnButton;
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightDualCameraAdapter");
            // Collapsed, unlike the definite-focus button, which sets this to Visible.
            LightPathButtonInformation.AdvancedModeVisibility = Visibility.Collapsed;
            LightPathButtonInformation.PopupHeadline = "DoubleCameraAdapterChanger";
        }

        #endregion ChangerViewModel overridden
    }
}
