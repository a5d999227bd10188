/*
 * Common base for the objective correction-collar servos. Subclasses only set DisplayName in their
 * constructors; this class uses it for the tooltip and popup headline and wires the servo stop
 * control and aperture icon to the button.
 */
using System.Globalization;
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Devices.ViewModels;

    public class ObjectiveCorrectionBaseViewModel : ServoStopViewModel
    {
        public override string ToolTip
        {
            get
            {
                return DisplayName;
            }
        }

        public override string Header
        {
            get
            {
                // Prefixes the servo header with Corr using the invariant culture, so a base
                // header of 0.17 mm becomes Corr 0.17 mm.
                return string.Format(CultureInfo.InvariantCulture, "Corr {0}", base.Header);
            }
        }

        protected string DisplayName
        {
            get;
            set;
        }

        protected override string GetPopupHeadline()
        {
            return DisplayName;
        }

        protected override void InitializeLightPathButtonInformation()
        {
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.IsStateChangedAlwaysOnClick;

            // Set behavioral information on control button control
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ServoStopControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightApertureHorizontal");
            LightPathButtonInformation.PopupHeadline = DisplayName;
        }
    }
}
