/*
 * Registers the full lamp view-model for the MTBFiberlight3 type, changing only the popup headline
 * after the base setup.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel(MicroDeviceTypeValues.MTBFiberlight3)]
    public class Fiberlight3ViewModel : LampViewModel
    {
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            base.LightPathButtonInformation.PopupHeadline = "Fiber Light 3";
        }
    }
}
