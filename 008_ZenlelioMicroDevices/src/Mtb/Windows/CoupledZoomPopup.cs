/*
 * Builds the coupled zoom pop-up: a CoupledZoomControl with a fixed Uid, a CoupledZoomViewModel
 * and fresh CoupledZoom data, after which the base window setup runs.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.Mtb.Controls;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBCoupledZoom", false)]
    public class CoupledZoomPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new CoupledZoomControl() { Uid = "CoupledZoomPopup_ManagerUid" }; 
            this.ViewModel = new CoupledZoomViewModel();
            // Routed through the virtual Attach below, which pins the type argument to
            // CoupledZoom.
            this.Attach(new CoupledZoom());
            
            base.InitializeWindow();
        }

        /// <summary>
        /// Attaches data to the window.
        /// </summary>
        /// <param name="data"></param>
        public override void Attach(object data)
        {
            // Same typed path for any caller.
            Attach<CoupledZoom>(data);
        }
    }
}
