/*
 * Port changer of the confocal unit. It keeps the base changer button and only adds a localized
 * tooltip and popup headline.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Localization;
    using Reflection;

    [DeviceViewModel("MTBCSUPortSwitch")]
    public class YokogawaCSUPortChangerViewModel : ChangerViewModel
    {
        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        public override string ToolTip
        {
            get { return Localizer.Instance.GetString("YokogawaCSUPortChangerControl_LightPath_ToolTip", "Port Changer"); }
        }

        protected override void InitializeLightPathButtonInformation()
        {
            // The base setup runs first, and only the headline is then replaced.
            base.InitializeLightPathButtonInformation();
            this.LightPathButtonInformation.PopupHeadline = Localizer.Instance.GetString("YokogawaCSUPortChangerControl_Popup_Headline", "CSU Port Changer");
        }
    }
}
