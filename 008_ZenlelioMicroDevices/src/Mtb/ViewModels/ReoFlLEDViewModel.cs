/*
 * Lamp view model for the fluorescence LED; it keeps the base lamp setup and only replaces the
 * popup headline.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
	/// <summary>
    /// Default implementation of a <see cref="ModuleViewModel">MTBReoFlLED</see>.
	/// </summary>
	[DeviceViewModel("MTBReoFlLED")]
	public class ReoFlLEDViewModel : LampViewModel
	{
     	/// <summary>
		/// Initializes the buttons information
		/// </summary>
		protected override void InitializeLightPathButtonInformation()
		{
            // Base setup first, so the headline set next is the one that remains.
            base.InitializeLightPathButtonInformation();            
            LightPathButtonInformation.PopupHeadline = "SteREO Fluorescence LED";
		}

	}
}
