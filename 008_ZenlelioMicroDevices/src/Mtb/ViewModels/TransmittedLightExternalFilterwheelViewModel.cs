/*
 * Shows the transmitted-light external filter wheel with the generic filter-changer behaviour. Its
 * tooltip is the configured device name, or fixed text when the device or configuration is
 * missing.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Devices.ViewModels;
    using Zenlelio.Micro.Reflection;

    [DeviceViewModel("MTBExtFilterwheel_TL")]
    public class TransmittedLightExternalFilterwheelViewModel : FilterChangerViewModel
    {
        public override string ToolTip
        {
            get
            {
                if ((this.Device != null) && (this.Device.Configuration != null))
                {
                    return this.Device.Configuration.Name;
                }

                return "External Filter Wheel";
            }
        }

        protected override void InitializeLightPathButtonInformation()
        {
            // The base setup runs first, and only the popup headline is replaced.
            base.InitializeLightPathButtonInformation();
            base.LightPathButtonInformation.PopupHeadline = "External Filter Wheel";
        }
    }
}
