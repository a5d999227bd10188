/*
 * Builds the pop-up registered under MTBExtFilterwheel_CAM_Left, pairing a ChangerControl with an
 * ExternalFilterwheelSideportChangerLeftViewModel and ExternalFilterwheelSideportChangerLeft data
 * before the base setup.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBExtFilterwheel_CAM_Left", false)]
    public class ExternalFilterwheelSideportChangerLeftPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            // The left and right windows differ only in key, Uid, view model and data type; the
            // control type is the same.
            this.Control = new ChangerControl() { Uid = "ExternalFilterwheelSideportChangerLeftPopup_Changeruid" };
            this.ViewModel = new ExternalFilterwheelSideportChangerLeftViewModel();
            this.Attach(new ExternalFilterwheelSideportChangerLeft());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Typed forward for the left data type.
            Attach<ExternalFilterwheelSideportChangerLeft>(data);
        }
    }
}
