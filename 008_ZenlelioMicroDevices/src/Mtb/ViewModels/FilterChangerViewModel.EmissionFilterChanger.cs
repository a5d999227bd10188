/*
 * Registers the emission filter changer under its key, reusing all filter-changer behaviour and
 * only giving the popup a fixed headline.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    #region EmissionFilterChangerViewModel

    /// <summary>
    /// Represents the EmissionFilterChanger view model
    /// </summary>
    [DeviceViewModel("MTBEmissionFilterChanger")]
    public class EmissionFilterChangerViewModel : FilterChangerViewModel
    {
        /// <summary>
        /// Initializes the light path button information (icons, toggle buttons, etc.).
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // The base sets up the button first, and the headline is then replaced with this text.
            base.InitializeLightPathButtonInformation();
            LightPathButtonInformation.PopupHeadline = "Emission Filter Changer";
        }
    }

    #endregion EmissionFilterChangerViewModel
}
