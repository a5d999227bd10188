/*
 * Registers the lamp view-model for the MTBExtLamp device type, keeping the base button setup and
 * only renaming the popup headline.
 */
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel(MicroDeviceTypeValues.MTBExtLamp)]
    public class ExtLampViewModel : LampViewModel
    {
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            base.LightPathButtonInformation.PopupHeadline = "External Lamp";
        }
    }
}
