/*
 * Builds the pop-up registered under MTBFocusStabilizer, pairing a DefiniteFocusControl with a
 * DefiniteFocusViewModel and DefiniteFocus device data.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.Mtb.Controls;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBFocusStabilizer", false)]
    public class DefiniteFocusPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {            
            // Control, view model and data are all assigned before the base setup at the end of
            // this method.
            this.Control = new DefiniteFocusControl()  { Uid = "DefiniteFocusPopup_DefiniteFocusUid" };
            this.ViewModel = new DefiniteFocusViewModel();
            this.Attach(new DefiniteFocus());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Typed forward, so DefiniteFocus is the attached data type.
            Attach<DefiniteFocus>(data);
        }
    }
}
