/*
 * Builds the excitation filter changer pop-up, mirroring the emission filter window:
 * ChangerControl, ExcitationFilterChangerViewModel and ExcitationFilterChanger data, then the base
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
    [WindowAttribute("MTBExcitationFilterChanger", false)]
    public class ExcitationFilterChangerPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            // The Uid literal is unique to this window among the changer pop-ups.
            this.Control = new ChangerControl() { Uid = "ExcitationFilterChangerPopup_Changeruid" };
            this.ViewModel = new ExcitationFilterChangerViewModel();
            this.Attach(new ExcitationFilterChanger());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Forwards with ExcitationFilterChanger as the type argument, the same path
            // InitializeWindow takes.
            Attach<ExcitationFilterChanger>(data);
        }
    }
}
