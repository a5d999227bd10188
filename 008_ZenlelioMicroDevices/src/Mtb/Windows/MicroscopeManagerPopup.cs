/*
 * Builds the microscope manager pop-up: a MicroscopeManagerControl with a fixed Uid, a
 * MicroscopeManagerViewModel and fresh MicroscopeManager data, assigned in that order before the
 * base setup.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBMicroscopeManager", false)]
    public class MicroscopeManagerPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new MicroscopeManagerControl() { Uid = "MicroscopeManagerPopup_ManagerUid" }; 
            this.ViewModel = new MicroscopeManagerViewModel();
            // A new MicroscopeManager object is created per window and passed through the virtual
            // Attach override.
            this.Attach(new MicroscopeManager());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Typed forward for MicroscopeManager.
            Attach<MicroscopeManager>(data);
        }
    }
}
