/*
 * Shutter of the spinning-disk unit. It exposes the device's changer configuration in place of the
 * base Configuration and sets a fixed popup headline.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Localization;
    using Devices.Mtb.Controls;
    using Reflection;

    [DeviceViewModel("MTBElnerioSD62Shutter")]
    public class VivaTomeShutterViewModel : LightShutterViewModel
    {
        public new ChangerConfiguration Configuration { get { return this.Device.Configuration; } }

        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            this.LightPathButtonInformation.PopupHeadline = "VivaTome Shutter";
        }
    }
}
