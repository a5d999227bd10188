/*
 * Registers, under the MTBCondenserContrastChanger key, a changer view model that only describes
 * its light-path button. The button is a dedicated ribbon button that opens the shared changer
 * control in a popup, shows the filter icon, and has a fixed headline.
 */
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// Represents the CondenserContrastChanger view model
    /// </summary>
    [DeviceViewModel("MTBCondenserContrastChanger")]
    public class CondenserContrastChangerViewModel : ChangerViewModel
    {
        #region ChangerViewModel overridden

        /// <summary>
        /// Initializes the information for the light path buttons that are displayed in the Zenlelio Micro ribbon.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.OwnButton;
            // The string joins two parts with a semicolon: Zenlelio.Micro.Devices.GUI before it
            // and the full type name of the changer control after it.
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightFilter20");
            LightPathButtonInformation.PopupHeadline = "CondenserContrastChanger";
        }

        #endregion ChangerViewModel overridden
    }
}
