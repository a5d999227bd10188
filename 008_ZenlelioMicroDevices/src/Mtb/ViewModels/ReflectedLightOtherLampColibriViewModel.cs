/*
 * Other-lamp view model registered under the key that combines the other lamp with the
 * fluorescence LED shutter. It keeps the base other-lamp button setup and replaces only the popup
 * headline with fixed English text.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// Implementation of an <see cref="ModuleViewModel">MTBOtherLamp</see> that is used to switch ON
    /// or OFF the fluorescence LED AND the LSM scan-head's DiCWL cut-off laser.<para/>
    /// Even though this would seem tempting, we do NOT use <see cref="Localizer"/>
    /// strings to make this MockViewModel more readable, because there are configuration issues
    /// for which language pack (Default en-ens) a new string should be given (which file, etc.) -
    /// for simplicity we hardcode now, and maybe in the future an "not translatable" command can
    /// make our lives a lot easier...
    /// </summary>
    [DeviceViewModel("MTBOtherLamp_MTBFLLEDShutter")]
    public class ReflectedLightOtherLampColibriViewModel : OtherLampViewModel
    {
        /// <summary>
        /// Initializes the buttons information
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // The base setup runs first; the literal headline set afterwards is the value that
            // remains and is not passed through the localizer.
            base.InitializeLightPathButtonInformation();
            LightPathButtonInformation.PopupHeadline = "Colibri Other Lamp";
        }
    }
}
