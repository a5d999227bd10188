/*
 * Shows the reflected-light adjustment grid changer as a two-state button whose header reads Grid
 * In or Grid Out, taken from the selected changer item's name. The changer logic comes from
 * ChangerViewModel.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Devices.ViewModels;
    using Zenlelio.Micro.Reflection;

    [DeviceViewModel("MTBRLAdjustmentGridChanger")]
    public class ReflectedLightAdjustmentGridChangerViewModel : ChangerViewModel
    {
        private const string DisplayName = "Adjustment Grid Changer";

        /// <summary>
        /// Checks for In before Out, case-sensitively, so a name containing both reads Grid In. No
        /// selection, an empty name, or a name with neither gives an empty header.
        /// </summary>
        public override string Header
        {
            get
            {
                if (SelectedChangerItem != null)
                {
                    string strName = SelectedChangerItem.Name;
                    if (!string.IsNullOrEmpty(strName))
                    {
                        if (strName.Contains("In"))
                        {
                            return "Grid In";
                        }
                        else if (strName.Contains("Out"))
                        {
                            return "Grid Out";
                        }
                    }
                }

                return string.Empty;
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
            // Every click changes the state. The grating icon and ChangerControl are named by
            // assembly;type strings.
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.IsStateChangedAlwaysOnClick;

            // Set behavioral information on control button control
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightGrating");
            LightPathButtonInformation.PopupHeadline = DisplayName;
        }
    }
}
