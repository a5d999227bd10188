/*
 * Registers, under the MTBDICChanger key, a changer view model that only sets up its light-path
 * button. The button opens the shared changer control in a popup, shows the prism icon, and uses
 * the headline "DIC Changer".
 */
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// Represents the DICChanger view model
    /// </summary>
    [DeviceViewModel("MTBDICChanger")]
    public class DICChangerViewModel : ChangerViewModel
    {
        #region ChangerViewModel overridden

        /// <summary>
        /// Initializes the information for the light path buttons that are displayed in the Zenlelio Micro ribbon.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.OwnButton;
            // Uses the same control as the other changers; only the icon and headline tell this
            // button apart.
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightPrism");
            LightPathButtonInformation.PopupHeadline = "DIC Changer";
        }

        #endregion ChangerViewModel overridden
    }
}
