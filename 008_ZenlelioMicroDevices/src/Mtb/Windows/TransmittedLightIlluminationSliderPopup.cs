/*
 * Builds the transmitted-light illumination slider pop-up from a ChangerControl, a
 * TransmittedLightIlluminationSliderViewModel and a new TransmittedLightIlluminationSlider data
 * object, then runs the base setup.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.Mtb.Controls;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBTLIlluminationSlider", false)]
    public class TransmittedLightIlluminationSliderPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            // No Uid is set here, unlike most windows in this set, so the control keeps its
            // default.
            this.Control = new ChangerControl();
            this.ViewModel = new TransmittedLightIlluminationSliderViewModel();
            this.Attach(new TransmittedLightIlluminationSlider());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Typed forward for the slider data.
            Attach<TransmittedLightIlluminationSlider>(data);
        }
    }
}
