/*
 * Builds the observation mode changer pop-up by pairing a ChangerControl with an
 * ObservationModeChangerViewModel and ObservationModeChanger data before the base setup.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBObservationModeChanger", false)]
    public class ObservationModeChangerPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            // The Uid literal is the only per-window setting made on the control itself.
            this.Control = new ChangerControl() { Uid = "ObservationModePopup_ChangerUid" }; 
            this.ViewModel = new ObservationModeChangerViewModel();
            this.Attach(new ObservationModeChanger());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Typed forward for ObservationModeChanger, the same path InitializeWindow takes.
            Attach<ObservationModeChanger>(data);
        }
    }
}
