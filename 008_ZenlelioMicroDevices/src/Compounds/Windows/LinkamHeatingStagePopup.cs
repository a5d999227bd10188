/*
 * Popup window for the heating stage; it sets up the control and view model, attaches a freshly
 * created default stage, and then calls base initialization.
 */
namespace Zenlelio.Micro.Devices.Compounds.Windows
{
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Devices.Compounds.Controls;
    using Zenlelio.Micro.Devices.Compounds.ViewModels;
    using Zenlelio.Micro.Devices.Mtb;
    using Zenlelio.Micro.Devices.Windows;

    [WindowAttribute("LinkamHeatingStage", false)]
    public class LinkamHeatingStagePopup : DeviceElementWindow
    {
        public override void InitializeWindow()
        {
            this.Control = new LinkamHeatingStageControl();
            this.Control.Uid = "LinkamHeatingStagePopup_HeatingStageUid";

            this.ViewModel = new LinkamHeatingStageViewModel();

            this.Attach(new LinkamHeatingStage());
            base.InitializeWindow();
        }

        /// <summary>
        /// Sends untyped data on to the generic Attach for the heating stage type.
        /// </summary>
        public override void Attach(object data)
        {
            Attach<LinkamHeatingStage>(data);
        }
    }
}
