/*
 * Builds the external lamp pop-up: a LampControl with a fixed Uid bound to an ExtLampViewModel,
 * with a new ExternalLamp instance as device data.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBExtLamp", false)]
    public class ExternalLampPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new LampControl() { Uid = "ExternalLampPopup_HalogenLampUid" }; 
            // LampControl also serves the fiber light and HXP120V windows; the view model and data
            // paired with it are what differ.
            this.ViewModel = new ExtLampViewModel();
            this.Attach(new ExternalLamp());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Typed forward for ExternalLamp.
            Attach<ExternalLamp>(data);
        }
    }
}
