/*
 * Builds the pop-up registered under the MTBFLLEDController key: a ColibriControl bound to a
 * ColibriViewModel, with a new Colibri instance as device data.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.Mtb.Controls;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the Colibri.
    /// </summary>
    [WindowAttribute("MTBFLLEDController", false)]
    public class ColibriPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new ColibriControl();
            this.Control.Uid = "ColibriPopup_ColibriUid"; 
            this.ViewModel = new ColibriViewModel();
            // Attach is virtual, so this call reaches the override that fixes the type argument to
            // Colibri.
            this.Attach(new Colibri());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Typed forward to the base class's generic Attach.
            Attach<Colibri>(data);
        }
    }
}
