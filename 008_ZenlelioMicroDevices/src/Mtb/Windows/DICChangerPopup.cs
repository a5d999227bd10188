/*
 * Builds the DIC changer pop-up by pairing the shared ChangerControl type with a
 * DICChangerViewModel and DICChanger data; the view model and data are what set this window apart
 * from the other changer windows.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.Mtb.Controls;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBDICChanger", false)]
    public class DICChangerPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new ChangerControl() { Uid = "DicChangerPopup_ChangerUid" };
            this.ViewModel = new DICChangerViewModel();
            this.Attach(new DICChanger());
            // Base setup comes last.
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Typed forward for DICChanger data.
            Attach<DICChanger>(data);
        }
    }
}
