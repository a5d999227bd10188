/*
 * Shutter of the confocal unit. It keeps the base shutter button and only adds a localized tooltip
 * and popup headline.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Localization;
    using Reflection;

    [DeviceViewModel("MTBCSUShutter")]
    public class YokogawaCSUShutterViewModel : LightShutterViewModel
    {       
        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        public override string ToolTip
        {
            get { return Localizer.Instance.GetString("YokogawaCSUShutterControl_LightPath_ToolTip", "Shutter"); }
        }

        protected override void InitializeLightPathButtonInformation()
        {
            // The base setup runs first, and only the headline is then replaced.
            base.InitializeLightPathButtonInformation();
            this.LightPathButtonInformation.PopupHeadline = Localizer.Instance.GetString("YokogawaCSUShutterControl_Popup_Headline", "CSU Shutter");
        }
    }
}
