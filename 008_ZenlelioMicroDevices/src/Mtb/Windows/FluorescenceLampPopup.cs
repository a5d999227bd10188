/*
 * Builds the fluorescence lamp pop-up with its own FluorescenceLampControl rather than the shared
 * LampControl, paired with a FluorescenceLampViewModel and FluorescenceLamp data.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBFluoLamp", false)]
    public class FluorescenceLampPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new FluorescenceLampControl() { Uid = "FluorescenceLampPopup_FluorescenceLampUid" };
            this.ViewModel = new FluorescenceLampViewModel();

            // Reaches the Attach override below, so the data goes in typed as FluorescenceLamp.
            this.Attach(new FluorescenceLamp());
            // Runs after control, view model and data are set.
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            Attach<FluorescenceLamp>(data);
        }
    }
}
