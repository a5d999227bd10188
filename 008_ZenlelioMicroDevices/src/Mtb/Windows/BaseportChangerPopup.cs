/*
 * Builds the baseport changer pop-up: InitializeWindow pairs a ChangerControl with a
 * BaseportViewModel and BaseportChanger data, then hands over to the base window setup.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBBaseportChanger", false)]
    public class BaseportChangerPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new ChangerControl();
            this.Control.Uid = "BaseportChanger_ChangerUid";
            this.ViewModel = new BaseportViewModel();
            this.Attach(new BaseportChanger());

            // The base setup runs last, after Control, ViewModel and the attached data are all
            // assigned.
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Both InitializeWindow and outside callers land here, typed as BaseportChanger.
            Attach<BaseportChanger>(data);
        }
    }
}
