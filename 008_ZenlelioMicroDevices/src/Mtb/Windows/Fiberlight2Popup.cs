/*
 * Builds the second fiber light pop-up from a LampControl, a Fiberlight2ViewModel and Fiberlight2
 * data, in the same order as the other lamp windows.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    [WindowAttribute("MTBFiberlight2", false)]
    public class Fiberlight2Popup : Devices.Windows.DeviceElementWindow
    {
        public override void InitializeWindow()
        {
            this.Control = new LampControl() { Uid = "FiberLight2Popup_HalogenLampUid" };
            this.ViewModel = new Fiberlight2ViewModel();
            this.Attach(new Fiberlight2());
            base.InitializeWindow();
        }

        /// <summary>
        /// Forwards to the generic Attach with Fiberlight2 as the type argument.
        /// </summary>
        public override void Attach(object data)
        {
            Attach<Fiberlight2>(data);
        }
    }
}
