/*
 * Builds the pop-up registered under MTBExtFilterwheel_UNKNOWN2: a ChangerControl paired with an
 * ExternalFilterwheel2ViewModel and ExternalFilterwheel2 data, before the base setup runs.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBExtFilterwheel_UNKNOWN2", false)]
    public class ExternalFilterwheel2Popup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new ChangerControl() { Uid = "ExternalFilterwheel2Popup_Changeruid" };
            this.ViewModel = new ExternalFilterwheel2ViewModel();
            // Reaches the override below through virtual dispatch, so the data is attached as
            // ExternalFilterwheel2.
            this.Attach(new ExternalFilterwheel2());
            // Needs the control, view model and data assigned first.
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            Attach<ExternalFilterwheel2>(data);
        }
    }
}
