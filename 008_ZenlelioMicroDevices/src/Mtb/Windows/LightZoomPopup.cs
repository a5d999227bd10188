/*
 * Builds the light zoom pop-up: a ServoStopControl, the type the reflected-light aperture stop
 * window also uses, paired with a LightZoomViewModel and LightZoom data.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBLightZoom", false)]
    public class LightZoomPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new ServoStopControl() { Uid = "LightZoomPopup_ServoStopUid" }; 
            this.ViewModel = new LightZoomViewModel();
            // Routed through the Attach override, which attaches it as LightZoom.
            this.Attach(new LightZoom());
            // Base setup comes after all three assignments.
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            Attach<LightZoom>(data);
        }
    }
}
