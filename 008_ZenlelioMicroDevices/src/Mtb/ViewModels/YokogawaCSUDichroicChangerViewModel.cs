/*
 * Dichroic mirror changer of the confocal unit. It gives a localized tooltip and opens its own
 * popup with the changer control, its icon and a localized headline.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Localization;
    using Devices.ViewModels;
    using Reflection;
    using Resources.Icons;

    [DeviceViewModel("MTBCSUDichroicChanger")]
    public class YokogawaCSUDichroicChangerViewModel : ChangerViewModel
    {
        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        public override string ToolTip
        {
            get { return Localizer.Instance.GetString("YokogawaCSUDichroicChangerControl_LightPath_ToolTip", "Dichroic Mirror"); }
        }

        protected override void InitializeLightPathButtonInformation()
        {
            // The base setup is not called, so behaviour, control, icon and headline all come only
            // from here.
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.IndividualPopup;
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightFilterSWNE");
            LightPathButtonInformation.PopupHeadline = Localizer.Instance.GetString("YokogawaCSUDichroicChangerControl_Popup_Headline", "CSU Dichroic Mirror");
        }
    }
}
