/*
 * Builds the reflected-light aperture stop pop-up: a ServoStopControl, shared with the light zoom
 * window, paired with a ReflectedLightApertureStopViewModel and ReflectedLightApertureStop data.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.Mtb.Controls;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBRLApertureStop", false)]
    public class ReflectedLightApertureStopPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            // Its Uid differs from the aperture stop changer window's only in the Changer part, so
            // match the whole literal.
            this.Control = new ServoStopControl() { Uid = "RlApertureStopPopup_ServoStopUid" };
            this.ViewModel = new ReflectedLightApertureStopViewModel();
            this.Attach(new ReflectedLightApertureStop());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Typed forward for ReflectedLightApertureStop.
            Attach<ReflectedLightApertureStop>(data);
        }
    }
}
