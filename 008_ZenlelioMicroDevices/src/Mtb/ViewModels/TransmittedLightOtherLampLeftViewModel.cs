/*
 * Left-hand transmitted-light other lamp on the lamp changer; it keeps all base lamp behaviour and
 * only sets a fixed popup headline.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Localization;
    using Reflection;

    [DeviceViewModel("MTBOtherLamp_MTBTLLampChanger_left")]
    public class TransmittedLightOtherLampLeftViewModel : OtherLampViewModel
    {
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            this.LightPathButtonInformation.PopupHeadline = "TL Other Lamp (left)";
        }
    }
}
