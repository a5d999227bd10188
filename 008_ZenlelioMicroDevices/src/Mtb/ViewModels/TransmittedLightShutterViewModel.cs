/*
 * Transmitted-light shutter that keeps the base shutter button setup and only replaces the popup
 * headline with fixed text.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Reflection;

    [DeviceViewModel("MTBTLShutter")]
    public class TransmittedLightShutterViewModel : LightShutterViewModel
    {
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            this.LightPathButtonInformation.PopupHeadline = "TL Shutter";
        }
    }
}
