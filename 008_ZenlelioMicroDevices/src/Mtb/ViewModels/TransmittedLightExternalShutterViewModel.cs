/*
 * Shows the transmitted-light external shutter with the generic light-shutter behaviour. It
 * exposes the device configuration and uses the configured name as tooltip.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Devices.ViewModels;
    using Zenlelio.Micro.Reflection;

    [DeviceViewModel("MTBExtShutter_TL")]
    public class TransmittedLightExternalShutterViewModel : LightShutterViewModel
    {
        public ChangerConfiguration Configuration
        {
            get { return Device.Configuration; }
        }

        public override string ToolTip
        {
            get
            {
                // Both the device and its configuration must exist for the configured name to be
                // used. Otherwise the fixed text below is returned.
                if ((this.Device != null) && (this.Device.Configuration != null))
                {
                    return this.Device.Configuration.Name;
                }

                return "External Shutter";
            }
        }

        protected override void InitializeLightPathButtonInformation()
        {
            // Keeps the base button setup and replaces only the popup headline.
            base.InitializeLightPathButtonInformation();
            base.LightPathButtonInformation.PopupHeadline = "External Shutter";
        }
    }
}
