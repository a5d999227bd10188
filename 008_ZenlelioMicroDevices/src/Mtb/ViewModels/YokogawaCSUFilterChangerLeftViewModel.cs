/*
 * Left emission filter changer of the confocal unit. It gives a localized tooltip and opens its
 * own popup with the changer control, its icon and a localized headline.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Localization;
    using Devices.ViewModels;
    using Reflection;    
    using Resources.Icons;

    [DeviceViewModel("MTBCSULeftEmissionFilterChanger")]
    public class YokogawaCSUFilterChangerLeftViewModel : ChangerViewModel
    {
        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        public override string ToolTip
        {
            get { return Localizer.Instance.GetString("YokogawaCSUFilterChangerLeftControl_LightPath_ToolTip", "Left Em. Filter"); }
        }

        protected override void InitializeLightPathButtonInformation()
        {
            // The base setup is not called, so every button setting for this changer comes only
            // from these four lines.
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.IndividualPopup;
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightFilterNS");
            LightPathButtonInformation.PopupHeadline = Localizer.Instance.GetString("YokogawaCSUFilterChangerLeftControl_Popup_Headline", "CSU Left Em. Filter");
        }
    }
}
