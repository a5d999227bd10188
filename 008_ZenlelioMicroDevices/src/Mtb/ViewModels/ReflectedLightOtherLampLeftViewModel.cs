/*
 * Other-lamp view model for the left position of the reflected-light lamp changer. It keeps the
 * base other-lamp setup and only replaces the headline.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// Multi-Contrast lamp slot view model. Use this viewmodel if this position has a multi contrast
    /// lamp mounted
    /// </summary>    
    [DeviceViewModel("MTBOtherLamp_MTBRLLampChanger_left")]
    public class ReflectedLightOtherLampLeftViewModel : OtherLampViewModel
    {        
        /// <summary>
        /// Initializes the buttons information
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Base setup first; the side is named in the headline to tell it from the right
            // position.
            base.InitializeLightPathButtonInformation();
            LightPathButtonInformation.PopupHeadline = "RL Other Lamp (left)";
        }
    }
}
