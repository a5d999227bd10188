/*
 * Reuses the changer view model unchanged, under a DeviceViewModel attribute with the key
 * "MTBDiracLaserMirror".
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.MtbRt.ViewModels
{
    [DeviceViewModel("MTBDiracLaserMirror")]
    public class DiracLaserMirrorViewModel : ChangerViewModel
    {
    }
}
