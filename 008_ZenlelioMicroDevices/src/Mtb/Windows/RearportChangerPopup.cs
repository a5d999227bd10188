/*
 * Builds the rearport changer pop-up: a ChangerControl with its Uid, a RearportViewModel and
 * RearportChanger data, before the base window setup runs.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBRearportChanger", false)]
    public class RearportChangerPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new ChangerControl() { Uid = "RearportPopup_ChangerUid" }; 
            this.ViewModel = new RearportViewModel();
            // Virtual dispatch routes this to the override, typing the data as RearportChanger.
            this.Attach(new RearportChanger());
            // Comes last.
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Same typed forward for any caller.
            Attach<RearportChanger>(data);
        }
    }
}
