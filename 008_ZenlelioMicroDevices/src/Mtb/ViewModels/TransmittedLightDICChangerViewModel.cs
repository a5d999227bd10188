/*
 * Sets up the light-path button for the transmitted-light DIC changer and reuses the generic
 * changer behaviour for everything else.
 */
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    // Extended view model for TL DIC Changer
    [DeviceViewModel("MTBTLDICChanger")]
    public class TransmittedLightDICChangerViewModel : ChangerViewModel
    {
        // Initializes the <see cref="LightPathButtonInformation"/>.
        protected override void InitializeLightPathButtonInformation()
        {
            // Clicking opens a popup with the generic ChangerControl. It shows the prism icon and
            // a fixed English headline.
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Popup;
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";

            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightPrism");

            this.LightPathButtonInformation.PopupHeadline = "DIC Changer";
        }
    }
}
