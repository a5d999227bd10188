/*
 * UnitializeWithUI hands off to ShowLasersDialog, which opens the "Lasers" window only when the
 * device manager reports an initialized microscope that has an MTBLaserModule device.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.Devices.MtbRt.ViewModels {
    [PlugIn(typeof(IApplicationModule))]
    public class LaserModuleApplicationPlugIn : ApplicationModule {
        public override void UnitializeWithUI() {
            ShowLasersDialog();
        }

        private void ShowLasersDialog() {
            // The && short-circuits, so HasDevice is queried only once initialization is
            // confirmed.
            bool showSettings = DeviceManager.Instance.IsMicroscopeInitialized
                && Microscope.Instance.HasDevice("MTBLaserModule");

            if(!showSettings)
                return;

            ApplicationContext.ShowWindow("Lasers");
        }
    }
}
