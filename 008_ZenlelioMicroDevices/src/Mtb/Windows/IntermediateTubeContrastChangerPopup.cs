/*
 * Builds the intermediate tube contrast changer pop-up by pairing a ChangerControl with an
 * IntermediateTubeContrastChangerViewModel and IntermediateTubeContrastChanger data, then running
 * the base setup.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBIntermediateTubeContrastChanger", false)]
    public class IntermediateTubeContrastChangerPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            // The Uid is a shortened literal, not built from the class name, so searches must use
            // it exactly.
            this.Control = new ChangerControl() { Uid = "IntermedTubePopup_ChangerUid" }; 
            this.ViewModel = new IntermediateTubeContrastChangerViewModel();
            this.Attach(new IntermediateTubeContrastChanger());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Forwards with IntermediateTubeContrastChanger as the type argument.
            Attach<IntermediateTubeContrastChanger>(data);
        }
    }
}
