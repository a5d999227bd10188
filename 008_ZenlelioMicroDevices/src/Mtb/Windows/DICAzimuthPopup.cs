/*
 * Builds the DIC azimuth pop-up: a DICServoControl, also used by the DIC shift window, is paired
 * with a DICAzimuthViewModel and DICAzimuth data.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.Mtb.Controls;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBDICAzimuth", false)]
    public class DICAzimuthPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new DICServoControl() { Uid = "DicAzimuthPopup_DicServoUid" };
            this.ViewModel = new DICAzimuthViewModel();
            // Goes through the Attach override, which forwards with DICAzimuth as the type
            // argument.
            this.Attach(new DICAzimuth());
            // Runs after all three pieces exist.
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            Attach<DICAzimuth>(data);
        }
    }
}
