/*
 * Builds the pop-up registered under MTBExtFilterwheel_CAM_Top: a ChangerControl with an
 * ExternalFilterwheelTubeTopViewModel and ExternalFilterwheelTubeTop data, set up the same way as
 * the left and right sideport windows.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBExtFilterwheel_CAM_Top", false)]
    public class ExternalFilterwheelTubeTopPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new ChangerControl() { Uid = "ExternalFilterwheelTubeTopPopup_Changeruid" };
            this.ViewModel = new ExternalFilterwheelTubeTopViewModel();
            // Virtual dispatch routes this to the override below.
            this.Attach(new ExternalFilterwheelTubeTop());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Attaches as ExternalFilterwheelTubeTop.
            Attach<ExternalFilterwheelTubeTop>(data);
        }
    }
}
