/*
 * Registers the full lamp view-model for the MTBFiberlight2 type, changing only the popup headline
 * after the base setup.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel(MicroDeviceTypeValues.MTBFiberlight2)]
    public class Fiberlight2ViewModel : LampViewModel
    {
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            base.LightPathButtonInformation.PopupHeadline = "Fiber Light 2";
        }
    }
}
