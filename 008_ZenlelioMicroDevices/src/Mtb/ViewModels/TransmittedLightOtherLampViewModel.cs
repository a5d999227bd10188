/*
 * Transmitted-light other lamp on the lamp port; it reuses the base lamp view model and only
 * replaces the popup headline text.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Reflection;

    [DeviceViewModel("MTBOtherLamp_MTBTLLampPort")]
    public class TransmittedLightOtherLampViewModel : OtherLampViewModel
    {
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            this.LightPathButtonInformation.PopupHeadline = "TL Other Lamp";
        }
    }
}
