/*
 * Registers a filter changer view-model for the MTBTLVirtualFilterChanger type, keeping the base
 * button setup and only replacing the popup headline.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel(MicroDeviceTypeValues.MTBTLVirtualFilterChanger)]
    public class TLVirtualFilterChanger : FilterChangerViewModel
    {
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            base.LightPathButtonInformation.PopupHeadline = "TLVirtualFilterChanger";
        }
    }
}
