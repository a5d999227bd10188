/*
 * View model for an objective correction device that uses fixed English text instead of localized
 * strings. The short name goes to the header and the full name to the tooltip and popup headline.
 * Its light path button toggles a popup holding the correction control.
 */
namespace Zenlelio.Micro.Devices.Compounds.ViewModels
{
    #region packages

    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Devices.Mtb;
    using Zenlelio.Micro.Devices.ViewModels;

    #endregion packages

    [DeviceViewModelAttribute("ObjectiveCorrection")]
    public class ObjectiveCorrectionViewModel :
        SubsettableDeviceViewModel
    {
        #region constants

        /// <summary>
        /// Shared by ToolTip, GetPopupHeadline and the button's PopupHeadline, so changing it
        /// renames all three.
        /// </summary>
        private static readonly string DisplayName = "Objective Correction";

        private static readonly string ShortDisplayName = "Obj. Correction";

        #endregion constants

        /// <summary>
        /// Typed view of the base device; the getter's cast throws if the base holds another device
        /// type.
        /// </summary>
        public new ObjectiveCorrection Device
        {
            get
            {
                return (ObjectiveCorrection)base.Device;
            }

            set
            {
                base.Device = value;
            }
        }

        public override string Header
        {
            get
            {
                return ShortDisplayName;
            }
        }

        public override string ToolTip
        {
            get
            {
                return DisplayName;
            }
        }

        protected override string GetPopupHeadline()
        {
            return DisplayName;
        }

        protected override void InitializeLightPathButtonInformation()
        {
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.ToggleButtonPopup;
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Compounds.Controls.ObjectiveCorrectionControl";
            this.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightApertureHorizontal");
            this.LightPathButtonInformation.PopupHeadline = DisplayName;
        }
    }
}
