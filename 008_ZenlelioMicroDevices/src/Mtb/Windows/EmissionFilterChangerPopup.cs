/*
 * Builds the emission filter changer pop-up: a ChangerControl with its Uid, an
 * EmissionFilterChangerViewModel and a new EmissionFilterChanger instance, assigned in that order
 * before the base setup.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBEmissionFilterChanger", false)]
    public class EmissionFilterChangerPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new ChangerControl() { Uid = "EmissionFilterChangerPopup_Changeruid" };
            this.ViewModel = new EmissionFilterChangerViewModel();
            // Dispatches to the Attach override, which fixes the type argument to
            // EmissionFilterChanger.
            this.Attach(new EmissionFilterChanger());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Typed forward to the base generic Attach.
            Attach<EmissionFilterChanger>(data);
        }
    }
}
