/*
 * Builds the laser module filter changer pop-up from a ChangerControl, a
 * LaserModuleFilterChangerViewModel and LaserModuleFilterChanger data, then runs the base setup.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBLaserModuleFilterChanger", false)]
    public class LaserModuleFilterChangerPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            // No Uid is assigned, so the control keeps its default.
            this.Control = new ChangerControl();
            this.ViewModel = new LaserModuleFilterChangerViewModel();
            // Dispatches to the override below, typing the data as LaserModuleFilterChanger.
            this.Attach(new LaserModuleFilterChanger());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            Attach<LaserModuleFilterChanger>(data);
        }
    }
}
