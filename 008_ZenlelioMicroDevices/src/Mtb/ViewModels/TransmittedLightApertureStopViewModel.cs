/*
 * Configures the light-path button for the servo-driven transmitted-light aperture stop. All other
 * behaviour comes from ServoStopViewModel.
 */
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    // View model for the Servo-driven aperture stop in the manual TL light path
    [DeviceViewModel("MTBTLApertureStop")]
    public class TransmittedLightApertureStopViewModel : ServoStopViewModel
    {
        // Initializes the <see cref="LightPathButtonInformation"/>.
        protected override void InitializeLightPathButtonInformation()
        {
            // Clicking opens a popup that hosts ServoStopControl. The field-stop view model uses
            // the same control and icon and differs only in its headline.
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Popup;
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ServoStopControl";

            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightApertureVertical");

            this.LightPathButtonInformation.PopupHeadline = "TL Aperture Stop";
        }
    }
}
