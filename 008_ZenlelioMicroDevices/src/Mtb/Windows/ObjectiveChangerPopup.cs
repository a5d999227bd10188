/*
 * Builds the objective changer pop-up: a ChangerControl with its Uid, an ObjectiveViewModel and
 * ObjectiveChanger data, then hands over to the base window setup.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBObjectiveChanger", false)]
    public class ObjectiveChangerPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new ChangerControl() { Uid = "ObjectivePopup_ChangerUid" };
            this.ViewModel = new ObjectiveViewModel();
            // Virtual dispatch sends this to the override, which types the data as
            // ObjectiveChanger.
            this.Attach(new ObjectiveChanger());
            // Runs after the three assignments.
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Same typed path for other callers.
            Attach<ObjectiveChanger>(data);
        }
    }
}
