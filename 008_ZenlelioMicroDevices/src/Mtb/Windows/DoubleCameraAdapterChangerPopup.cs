/*
 * Builds the double camera adapter changer pop-up from a ChangerControl, a
 * DoubleCameraAdapterChangerViewModel and DoubleCameraAdapterChanger data, then runs the base
 * setup.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBDoubleCameraAdapterChanger", false)]
    public class DoubleCameraAdapterChangerPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            // No Uid is assigned, so this control keeps its default instead of a fixed identifier.
            this.Control = new ChangerControl();
            this.ViewModel = new DoubleCameraAdapterChangerViewModel();
            this.Attach(new DoubleCameraAdapterChanger());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Forwards with the adapter changer type.
            Attach<DoubleCameraAdapterChanger>(data);
        }
    }
}
