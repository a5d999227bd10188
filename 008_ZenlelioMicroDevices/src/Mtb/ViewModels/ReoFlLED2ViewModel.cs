/*
 * Lamp view model for the second fluorescence LED; it keeps the base lamp setup and only replaces
 * the popup headline.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
	/// <summary>
    /// Default implementation of a <see cref="ModuleViewModel">MTBReoFlLED2</see>.
	/// </summary>
	[DeviceViewModel("MTBReoFlLED2")]
	public class ReoFlLED2ViewModel : LampViewModel
	{
     	/// <summary>
		/// Initializes the buttons information
		/// </summary>
		protected override void InitializeLightPathButtonInformation()
		{
            // Base setup first; the headline matches the other LED's, so both show the same text.
            base.InitializeLightPathButtonInformation();            
            LightPathButtonInformation.PopupHeadline = "SteREO Fluorescence LED";
		}
	}
}
