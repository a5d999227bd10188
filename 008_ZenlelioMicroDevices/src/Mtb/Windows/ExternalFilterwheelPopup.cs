/*
 * Builds the pop-up registered under MTBExtFilterwheel_UNKNOWN, the first of the two keys of this
 * form; it pairs a ChangerControl with an ExternalFilterwheelViewModel and ExternalFilterwheel
 * data.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBExtFilterwheel_UNKNOWN", false)]
    public class ExternalFilterwheelPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            // This Uid differs from the second filter wheel window's only by the missing 2.
            this.Control = new ChangerControl() { Uid = "ExternalFilterwheelPopup_Changeruid" };
            this.ViewModel = new ExternalFilterwheelViewModel();
            this.Attach(new ExternalFilterwheel());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Typed forward for ExternalFilterwheel.
            Attach<ExternalFilterwheel>(data);
        }
    }
}
