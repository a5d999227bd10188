/*
 * A changer view model registered under the MTBTLIlluminationSlider key; its only job is to
 * configure its light-path button.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;



namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel ( @"MTBTLIlluminationSlider" )]
    public class TransmittedLightIlluminationSliderViewModel : ChangerViewModel
    {
        /// <summary>
        /// Uses Advanced behaviour, opens ChangerControl, and shows the filter wheel icon with the
        /// TL Illumination Changer headline.
        /// </summary>
        protected override void InitializeLightPathButtonInformation ()
        {
            LightPathButtonInformation.LightPathButtonBehaviour = Devices.ViewModels.LightPathButtonBehaviour.Advanced;
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";
            LightPathButtonInformation.AddIconSource ( "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightFilterWheel" );
            LightPathButtonInformation.PopupHeadline = "TL Illumination Changer";
        }
    }
}
