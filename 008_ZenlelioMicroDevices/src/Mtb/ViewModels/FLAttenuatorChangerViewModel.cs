/*
 * Registers a filter changer view-model for the MTBFLAttenuator type, keeping the base button
 * setup and only replacing the popup headline.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel(MicroDeviceTypeValues.MTBFLAttenuator)]
    public class FLAttenuatorChangerViewModel : FilterChangerViewModel
    {
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            base.LightPathButtonInformation.PopupHeadline = "FLAttenuatorChanger";
        }
    }
}
