/*
 * Builds the third fiber light pop-up: a LampControl with its Uid, a Fiberlight3ViewModel and
 * Fiberlight3 data, then hands over to the base window setup.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBFiberlight3", false)]
    public class Fiberlight3Popup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            // Each fiber light window uses its own Uid literal, so the three lamp controls stay
            // distinguishable.
            this.Control = new LampControl() { Uid = "FiberLight3Popup_HalogenLampUid" };
            this.ViewModel = new Fiberlight3ViewModel();
            this.Attach(new Fiberlight3());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Typed forward for Fiberlight3.
            Attach<Fiberlight3>(data);
        }
    }
}
