/*
 * Registers, under the MTBCondenserFrontLensChanger key, a changer view model whose only own work
 * is to set up its light-path button. The button opens the shared changer control in a popup, uses
 * the magnification-lens icon, and has a fixed headline.
 */
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// Represents the CondenserFrontLensChanger view model
    /// </summary>
    [DeviceViewModel("MTBCondenserFrontLensChanger")]
    public class CondenserFrontLensChangerViewModel : ChangerViewModel
    {
        #region ChangerViewModel overridden

        /// <summary>
        /// Initializes the information for the light path buttons that are displayed in the Zenlelio Micro ribbon.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.OwnButton;
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";
            // Uses the same magnification-lens icon as the coupled zoom button, so the two buttons
            // differ only by their headline and control.
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightMagnificationLens");
            LightPathButtonInformation.PopupHeadline = "CondenserFrontLensChanger";
        }

        #endregion ChangerViewModel overridden
    }
}
