/*
 * Gives a half pupil angle changer its light-path button. The changer logic comes from
 * ChangerViewModel; this class only supplies the fixed name used for the tooltip and popup
 * headline, the compact changer control and the icon.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Devices.ViewModels;
    using Zenlelio.Micro.Reflection;

    [DeviceViewModel("MTBHalfPupilAngleChanger")]
    public class HalfPupilAngleChangerViewModel : ChangerViewModel
    {
        private const string DisplayName = "Half Pupil Angle Changer";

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
            // Every click changes the state. The control and the icon are named as assembly name,
            // semicolon, type name.
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.IsStateChangedAlwaysOnClick;

            // Set behavioral information on control button control
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.CompactChangerControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightVivaTomeSpinningDisk");
            LightPathButtonInformation.PopupHeadline = DisplayName;
        }
    }
}
