/*
 * Lamp view model for the reflected-light halogen lamp; it keeps the base lamp button setup and
 * only changes the popup headline.
 */
using System.Windows;

using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.GUI.Controls;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// Default implementation of an <see cref="ModuleViewModel">MTBRLHalogenLamp</see>.
    /// </summary>
    [DeviceViewModel("MTBRLHalogenLamp")]
    public class ReflectedLightLampViewModel : LampViewModel
    {
        /// <summary>
        /// Initializes the buttons information
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Base setup first, so the headline set next remains.
            base.InitializeLightPathButtonInformation();
            LightPathButtonInformation.PopupHeadline = "RL Lamp";
        }
    }
}
