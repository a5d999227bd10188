/*
 * Registers an other-lamp view-model for the MTBOtherLamp_Fiberlight3 type, replacing the popup
 * headline that also serves as its header.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel(MicroDeviceTypeValues.MTBOtherLamp_Fiberlight3)]
    public class Fiberlight3OtherLampViewModel : OtherLampViewModel
    {
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            base.LightPathButtonInformation.PopupHeadline = "Fiber Light 3 Other Lamp";
        }
    }
}
