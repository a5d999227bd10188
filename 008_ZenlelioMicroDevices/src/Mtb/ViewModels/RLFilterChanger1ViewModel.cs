/*
 * Registers a filter changer view-model for the MTBRLFilterChanger1 type, keeping the base button
 * setup and only replacing the popup headline.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel(MicroDeviceTypeValues.MTBRLFilterChanger1)]
    public class RLFilterChanger1ViewModel : FilterChangerViewModel
    {
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            base.LightPathButtonInformation.PopupHeadline = "RLFilterChanger1";
        }
    }
}
