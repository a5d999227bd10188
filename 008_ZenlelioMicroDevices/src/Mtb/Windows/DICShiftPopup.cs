/*
 * Builds the DIC shift pop-up: the DICServoControl shared with the azimuth window gets a
 * DICShiftViewModel and DICShift data, then the base setup runs.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.Mtb.Controls;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBDICShift", false)]
    public class DICShiftPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            // Its Uid differs from the azimuth window's, which keeps the two servo controls
            // distinguishable by Uid.
            this.Control = new DICServoControl() { Uid = "DicShiftPopup_DicServoUid" };
            this.ViewModel = new DICShiftViewModel();
            this.Attach(new DICShift());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Typed forward for DICShift.
            Attach<DICShift>(data);
        }
    }
}
