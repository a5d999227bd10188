/*
 * Shutter view model for the reflected-light shutter; it keeps the base shutter button setup and
 * only replaces the popup headline.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
	/// <summary>
	/// This class demonstrates a module which controls a light source lamp in reflected light mode
	/// </summary>
	[DeviceViewModel("MTBRLShutter")]
	public class ReflectedLightShutterViewModel : LightShutterViewModel
	{
		/// <summary>
		/// Initializes the buttons information
		/// </summary>
		protected override void InitializeLightPathButtonInformation()
		{
			// Base setup first, so the headline set next remains.
			base.InitializeLightPathButtonInformation();
			LightPathButtonInformation.PopupHeadline = "RL Shutter";
		}
	}
}
