/*
 * Builds the pop-up registered under MTBHXPLamp: the shared LampControl without a Uid, an
 * HXP120VLampViewModel and HXP120VLamp data, then the base setup.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBHXPLamp", false)]
    public class HXP120VPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new LampControl();
            this.ViewModel = new HXP120VLampViewModel();
            // Goes through the virtual Attach, which forwards with HXP120VLamp as the type
            // argument.
            this.Attach(new HXP120VLamp());
            // Called after all three assignments.
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            Attach<HXP120VLamp>(data);
        }
    }
}
