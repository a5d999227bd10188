/*
 * Builds the reflected-light aperture stop changer pop-up: a ChangerControl with its Uid, a
 * ReflectedLightApertureStopChangerViewModel and ReflectedLightApertureStopChanger data, handed to
 * the base setup in that order.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBRLApertureStopChanger", false)]
    public class ReflectedLightApertureStopChangerPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new ChangerControl();
            // The Uid is assigned after construction rather than in an initializer; either way it
            // is set before the base setup.
            this.Control.Uid = "RlApertureStopChangerPopup_ServoStopUid";
            this.ViewModel = new ReflectedLightApertureStopChangerViewModel();
            this.Attach(new ReflectedLightApertureStopChanger());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Forwards with the changer data type.
            Attach<ReflectedLightApertureStopChanger>(data);
        }
    }
}
