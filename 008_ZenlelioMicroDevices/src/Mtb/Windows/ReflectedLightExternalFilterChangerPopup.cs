/*
 * Builds the reflected-light external filter changer pop-up: a ChangerControl with its Uid, an
 * RLExtFilterChangerViewModel and ReflectedLightExternalFilterChanger data, then the base setup.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBRLExtFilterChanger", false)]
    public class ReflectedLightExternalFilterChangerPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new ChangerControl() { Uid = "RlExternalFilterPopup_ChangerUid" }; 
            this.ViewModel = new RLExtFilterChangerViewModel();
            // Passes through the virtual Attach override, which fixes the type argument to
            // ReflectedLightExternalFilterChanger.
            this.Attach(new ReflectedLightExternalFilterChanger());
            // Runs after the three assignments above.
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Same typed path for other callers.
            Attach<ReflectedLightExternalFilterChanger>(data);
        }
    }
}
