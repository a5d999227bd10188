/*
 * Popup window for the motorized double camera adapter changer, built in a fixed order: the
 * control with its Uid, the view model, a newly created default device attached, then base
 * initialization.
 */
namespace Zenlelio.Micro.Devices.Compounds.Windows
{
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Devices.Compounds.Controls;
    using Zenlelio.Micro.Devices.Compounds.ViewModels;
    using Zenlelio.Micro.Devices.Mtb;
    using Zenlelio.Micro.Devices.Windows;

    [WindowAttribute("MotorizedDoubleCameraAdapterChanger", false)]
    public class MotorizedDoubleCameraAdapterChangerPopup : DeviceElementWindow
    {
        public override void InitializeWindow()
        {
            this.Control = new MotorizedDoubleCameraAdapterChangerControl();
            this.Control.Uid = "MotorizedDoubleCameraAdapterChangerPopup_MotorizedDoubleCameraAdapterChangerUid";

            this.ViewModel = new MotorizedDoubleCameraAdapterChangerViewModel();

            this.Attach(new MotorizedDoubleCameraAdapterChanger());
            base.InitializeWindow();
        }

        /// <summary>
        /// Routes any attached object through the typed generic Attach, so callers passing data
        /// take the same path as InitializeWindow.
        /// </summary>
        public override void Attach(object data)
        {
            Attach<MotorizedDoubleCameraAdapterChanger>(data);
        }
    }
}
