/*
 * Builds the optovar changer pop-up: a ChangerControl with its Uid, an OptovarViewModel and
 * Optovar data, attached before the base setup.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    /// <summary>
    /// Window for the device.
    /// </summary>
    [WindowAttribute("MTBOptovarChanger", false)]
    public class OptovarPopup : Devices.Windows.DeviceElementWindow
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public override void InitializeWindow()
        {
            this.Control = new ChangerControl() { Uid = "OptovarPopup_Changeruid" }; 
            this.ViewModel = new OptovarViewModel();
            this.Attach(new Optovar());
            base.InitializeWindow();
        }

        /// <summary>
        /// Overrides the untyped Attach so both InitializeWindow and outside callers forward to the
        /// generic Attach with Optovar as the type argument.
        /// </summary>
        public override void Attach(object data)
        {
            this.Attach<Optovar>(data);
        }
    }
}
