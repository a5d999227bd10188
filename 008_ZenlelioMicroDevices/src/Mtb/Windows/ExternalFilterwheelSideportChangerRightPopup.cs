/*
 * Builds the right-hand counterpart registered under MTBExtFilterwheel_CAM_Right: a ChangerControl
 * with an ExternalFilterwheelSideportChangerRightViewModel and
 * ExternalFilterwheelSideportChangerRight data, then the base setup.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBExtFilterwheel_CAM_Right", false)]
    public class ExternalFilterwheelSideportChangerRightPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new ChangerControl() { Uid = "ExternalFilterwheelSideportChangerRightPopup_Changeruid" };
            this.ViewModel = new ExternalFilterwheelSideportChangerRightViewModel();
            // Goes through the virtual Attach override, so a right-side data object is what this
            // window attaches here.
            this.Attach(new ExternalFilterwheelSideportChangerRight());
            // Base setup runs once all three are assigned.
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            Attach<ExternalFilterwheelSideportChangerRight>(data);
        }
    }
}
