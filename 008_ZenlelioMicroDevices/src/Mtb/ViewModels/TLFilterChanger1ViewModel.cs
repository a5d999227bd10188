/*
 * Registers a filter changer view-model for the MTBTLFilterChanger1 type, keeping the base button
 * setup and only replacing the popup headline.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel(MicroDeviceTypeValues.MTBTLFilterChanger1)]
    public class TLFilterChanger1ViewModel : FilterChangerViewModel
    {
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            base.LightPathButtonInformation.PopupHeadline = "TLFilterChanger1";
        }
    }
}
