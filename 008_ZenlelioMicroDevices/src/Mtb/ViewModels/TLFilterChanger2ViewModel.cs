/*
 * Registers a filter changer view-model for the MTBTLFilterChanger2 type, keeping the base button
 * setup and only replacing the popup headline.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel(MicroDeviceTypeValues.MTBTLFilterChanger2)]
    public class TLFilterChanger2ViewModel : FilterChangerViewModel
    {
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            base.LightPathButtonInformation.PopupHeadline = "TLFilterChanger2";
        }
    }
}
