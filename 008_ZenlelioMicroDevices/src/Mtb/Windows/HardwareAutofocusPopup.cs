/*
 * Builds the pop-up registered under MTBAutoFocus: a HardwareAutofocusControl with a fixed Uid, a
 * HardwareAutofocusViewModel and new HardwareAutofocus data.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBAutoFocus", false)]
    public class HardwareAutofocusPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            // The Uid literal must be matched verbatim by anything that locates this control.
            this.Control = new HardwareAutofocusControl() { Uid = "HardwareAutofocusPopup_HardwareAutocusUid" };
            this.ViewModel = new HardwareAutofocusViewModel();
            this.Attach(new HardwareAutofocus());
            
            // Base setup runs only after the three assignments above.
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Typed forward for HardwareAutofocus.
            Attach<HardwareAutofocus>(data);
        }
    }
}
