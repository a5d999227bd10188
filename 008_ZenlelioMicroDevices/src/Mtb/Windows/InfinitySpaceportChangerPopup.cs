/*
 * Builds the pop-up registered under MTBInfinitySpacePortChanger: a ChangerControl with its Uid,
 * an InfinitySpaceportChangerViewModel and InfinitySpacePortChanger data before the base setup.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBInfinitySpacePortChanger", false)]
    public class InfinitySpaceportChangerPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new ChangerControl() { Uid = "InfinitySpacePopup_ChangerUid" }; 
            this.ViewModel = new InfinitySpaceportChangerViewModel();
            // The data type is spelled InfinitySpacePortChanger, with a capital P, unlike the view
            // model; both names are used as written.
            this.Attach(new InfinitySpacePortChanger());
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Typed forward for InfinitySpacePortChanger.
            Attach<InfinitySpacePortChanger>(data);
        }
    }
}
