/*
 * Popup window for the combined device: InitializeWindow creates the control, its view model and a
 * new default device, attaches the device, and only then runs base initialization.
 */
namespace Zenlelio.Micro.Devices.Compounds.Windows
{
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Devices.Compounds.Controls;
    using Zenlelio.Micro.Devices.Compounds.ViewModels;
    using Zenlelio.Micro.Devices.Mtb;
    using Zenlelio.Micro.Devices.Windows;

    [WindowAttribute("CombinedColibri", false)]
    public class CombinedColibriPopup : DeviceElementWindow
    {
        public override void InitializeWindow()
        {
            this.Control = new CombinedColibriControl();
            this.Control.Uid = "CombinedColibriPopup_IncubationUid";

            this.ViewModel = new CombinedColibriViewModel();

            this.Attach(new CombinedColibri());
            base.InitializeWindow();
        }

        /// <summary>
        /// Narrows the untyped attach to the typed generic overload.
        /// </summary>
        public override void Attach(object data)
        {
            Attach<CombinedColibri>(data);
        }
    }
}
