/*
 * Registers a filter changer view-model for the MTBRLVirtualFilterChanger type, keeping the base
 * button setup and only replacing the popup headline.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel(MicroDeviceTypeValues.MTBRLVirtualFilterChanger)]
    public class RLVirtualFilterChanger : FilterChangerViewModel
    {
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            base.LightPathButtonInformation.PopupHeadline = "RLVirtualFilterChanger";
        }
    }
}
