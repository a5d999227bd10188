/*
 * Registers the excitation filter changer under its key, reusing all filter-changer behaviour and
 * only giving the popup a fixed headline.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    #region ExcitationFilterChangerViewModel

    /// <summary>
    /// Represents the ExcitationFilterChanger view model
    /// </summary>
    [DeviceViewModel("MTBExcitationFilterChanger")]
    public class ExcitationFilterChangerViewModel : FilterChangerViewModel
    {
        /// <summary>
        /// Initializes the light path button information (icons, toggle buttons, etc.).
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // The base sets up the button first, and the headline is then replaced with this text.
            base.InitializeLightPathButtonInformation();
            LightPathButtonInformation.PopupHeadline = "Excitation Filter Changer";
        }
    }

    #endregion ExcitationFilterChangerViewModel
}
