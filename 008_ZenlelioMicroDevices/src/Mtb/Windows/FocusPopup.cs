/*
 * Builds the main focus pop-up: a FocusControl, the type also used for condenser focus, paired
 * with a FocusViewModel and Focus data before the base setup.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBFocus", false)]
    public class FocusPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new FocusControl() { Uid = "FocusPopup_FocusUid" }; 
            this.ViewModel = new FocusViewModel();
            // Virtual dispatch sends this to the override, which attaches it as Focus.
            this.Attach(new Focus());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Typed forward.
            Attach<Focus>(data);
        }
    }
}
