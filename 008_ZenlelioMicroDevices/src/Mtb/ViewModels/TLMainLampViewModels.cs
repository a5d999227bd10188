/*
 * Two other-lamp view models, chosen by their DeviceViewModel keys: the plain key and a key with
 * an added suffix. Both keep the base button setup and only replace the popup headline.
 */
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// Default implementation of a <see cref="ModuleViewModel">MTBOtherLamp</see>.
    /// </summary>
    [DeviceViewModel("MTBOtherLamp")]
    public class OtherLampGeneralViewModel : OtherLampViewModel
    {
        /// <summary>
        /// Initializes the buttons information
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // The headline is set after the base setup, so this value is the one that remains.
            base.InitializeLightPathButtonInformation();
            LightPathButtonInformation.PopupHeadline = "Other Lamp";
        }
    }

    /// <summary>
    /// Implementation of an <see cref="ModuleViewModel">MTBOtherLamp</see> that is used in the VivaTome.
    /// </summary>
    [DeviceViewModel("MTBOtherLamp_MTBElnerioSD62")]
    public class OtherLampVivaTomeViewModel : OtherLampViewModel
    {
        /// <summary>
        /// Initializes the buttons information
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Same order as the plain variant: base setup first, then the headline that differs.
            base.InitializeLightPathButtonInformation();
            LightPathButtonInformation.PopupHeadline = "VivaTome Other Lamp";
        }
    }
}
