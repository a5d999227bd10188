/*
 * Top emission filter changer of the confocal unit. It gives a localized tooltip and opens its own
 * popup with the changer control, its icon and a localized headline.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Localization;
    using Devices.ViewModels;
    using Reflection;
    using Resources.Icons;

    [DeviceViewModel("MTBCSUTopEmissionFilterChanger")]
    public class YokogawaCSUFilterChangerTopViewModel : ChangerViewModel
    {
        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        public override string ToolTip
        {
            get { return Localizer.Instance.GetString("YokogawaCSUFilterChangerTopControl_LightPath_ToolTip", "Top Em. Filter"); }
        }

        protected override void InitializeLightPathButtonInformation()
        {
            // The base setup is not called, so every button setting for this changer comes only
            // from these four lines.
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.IndividualPopup;
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";
            this.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightFilterWE");
            this.LightPathButtonInformation.PopupHeadline = Localizer.Instance.GetString("YokogawaCSUFilterChangerTopControl_Popup_Headline", "CSU Top Em. Filter");
        }
    }
}
