/*
 * Configures the light-path button for the servo-driven transmitted-light field stop. All other
 * behaviour comes from ServoStopViewModel.
 */
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    // View model for the Servo-driven field stop in the manual TL light path
    [DeviceViewModel("MTBTLFieldStop")]
    public class TransmittedLightFieldStopViewModel : ServoStopViewModel
    {
        // Initializes the <see cref="LightPathButtonInformation"/>.
        protected override void InitializeLightPathButtonInformation()
        {
            // Same control and icon as the aperture-stop view model; only the headline differs.
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Popup;
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ServoStopControl";

            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightApertureVertical");

            this.LightPathButtonInformation.PopupHeadline = "TL Field Stop";
        }
    }
}
