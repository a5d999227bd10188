/*
 * Registers a filter changer view-model for the MTBRLFilterChanger2 type, keeping the base button
 * setup and only replacing the popup headline.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel(MicroDeviceTypeValues.MTBRLFilterChanger2)]
    public class RLFilterChanger2ViewModel : FilterChangerViewModel
    {
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            base.LightPathButtonInformation.PopupHeadline = "RLFilterChanger2";
        }
    }
}
