/*
 * Builds the first fiber light pop-up: a LampControl with its own Uid, a Fiberlight1ViewModel and
 * Fiberlight1 data, attached before the base setup runs.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBFiberlight1", false)]
    public class Fiberlight1Popup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new LampControl() { Uid = "FiberLight1Popup_HalogenLampUid" };
            this.ViewModel = new Fiberlight1ViewModel();
            // Dispatches to the override, which attaches the data as Fiberlight1.
            this.Attach(new Fiberlight1());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Same typed path for every caller.
            Attach<Fiberlight1>(data);
        }
    }
}
