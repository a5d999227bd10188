/*
 * Builds the beamsplitter changer pop-up by pairing a ChangerControl, given its Uid in an object
 * initializer, with a BeamsplitterChangerViewModel and BeamsplitterChanger data.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBBeamsplitterChanger", false)]
    public class BeamsplitterChangerPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new ChangerControl() { Uid = "BeamsplitterChangerPopup_Changeruid" };
            this.ViewModel = new BeamsplitterChangerViewModel();
            // Goes through the virtual Attach override below rather than straight to the generic
            // method.
            this.Attach(new BeamsplitterChanger());

            // Called only once the control, view model and data are in place.
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            Attach<BeamsplitterChanger>(data);
        }
    }
}
