/*
 * Popup window for the immersion unit; it pairs its control with ImmersionControllerViewModel,
 * attaches a newly created default device, and then runs base initialization.
 */
namespace Zenlelio.Micro.Devices.Compounds.Windows
{
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Devices.Compounds.Controls;
    using Zenlelio.Micro.Devices.Compounds.ViewModels;
    using Zenlelio.Micro.Devices.Mtb;
    using Zenlelio.Micro.Devices.Windows;

    /// <summary>
    /// Uses the same key as the view model's DeviceViewModelAttribute.
    /// </summary>
    [WindowAttribute("ImmersionController", false)]
    public class ImmersionControllerPopup : DeviceElementWindow
    {
        public override void InitializeWindow()
        {
            this.Control = new ImmersionControllerControl();
            this.Control.Uid = "ImmersionControllerrPopup_ImmersionUid";

            this.ViewModel = new ImmersionControllerViewModel();

            this.Attach(new ImmersionController());
            base.InitializeWindow();
        }

        /// <summary>
        /// Passes untyped data to the generic Attach for the immersion controller type.
        /// </summary>
        public override void Attach(object data)
        {
            Attach<ImmersionController>(data);
        }
    }
}
