/*
 * Gives a half pupil changer its light-path button. The changer logic comes from ChangerViewModel;
 * this class only supplies the fixed name for the tooltip and popup headline, the control and the
 * icon.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Devices.ViewModels;
    using Zenlelio.Micro.Reflection;

    [DeviceViewModel("MTBHalfPupilChanger")]
    public class HalfPupilChangerViewModel : ChangerViewModel
    {
        private const string DisplayName = "Half Pupil Changer";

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
            // Every click changes the state. The full ChangerControl is used here, where the angle
            // changer uses the compact control; both use the same icon.
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.IsStateChangedAlwaysOnClick;

            // Set behavioral information on control button control
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightVivaTomeSpinningDisk");
            LightPathButtonInformation.PopupHeadline = DisplayName;
        }
    }
}
