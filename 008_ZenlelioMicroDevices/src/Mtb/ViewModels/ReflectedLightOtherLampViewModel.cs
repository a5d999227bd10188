/*
 * Other-lamp view model for the reflected-light lamp port. It keeps the base other-lamp setup and
 * only replaces the popup headline.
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
    [DeviceViewModel("MTBOtherLamp_MTBRLLampPort")]
    public class ReflectedLightOtherLampViewModel : OtherLampViewModel
    {        
        /// <summary>
        /// Initializes the buttons information
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // The headline is set after the base setup so it is the value that remains.
            base.InitializeLightPathButtonInformation();
            LightPathButtonInformation.PopupHeadline = "RL Other Lamp";
        }
    }
}
