/*
 * Builds the pop-up for the OtherLampVivaTome device: the shared LampControl without a Uid, an
 * OtherLampVivaTomeViewModel and OtherLampVivaTome data, then the base setup.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBOtherLamp_MTBElnerioSD62", false)]
    public class OtherLampVivaTomePopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new LampControl();
            this.ViewModel = new OtherLampVivaTomeViewModel();
            // Dispatches to the override below, which attaches it as OtherLampVivaTome.
            this.Attach(new OtherLampVivaTome());
            // Runs after all three assignments.
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Typed forward.
            Attach<OtherLampVivaTome>(data);
        }
    }
}
