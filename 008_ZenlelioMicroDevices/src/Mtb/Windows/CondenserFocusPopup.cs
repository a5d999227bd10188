/*
 * Builds the condenser focus pop-up: the same FocusControl type used by the main focus window is
 * paired here with a CondenserFocusViewModel and CondenserFocus data.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.Mtb.Controls;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBCondenserFocus", false)]
    public class CondenserFocusPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            // The Uid is a fixed literal, so anything that looks the control up must use it
            // verbatim.
            this.Control = new FocusControl() { Uid = "CondenserFocusPupup_FocusUid" };
            this.ViewModel = new CondenserFocusViewModel();
            this.Attach(new CondenserFocus());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Typed forward for CondenserFocus.
            Attach<CondenserFocus>(data);
        }
    }
}
