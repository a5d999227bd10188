/*
 * Infinity space port changer view model that keeps the base changer setup and only sets the popup
 * headline.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
	/// <summary>
	/// Infinity space port changer view model
	/// </summary>
	[DeviceViewModel("MTBInfinitySpacePortChanger")]
	public class InfinitySpaceportChangerViewModel : ChangerViewModel
	{
		protected override void InitializeLightPathButtonInformation()
		{
			// Base setup first, so this headline remains.
			base.InitializeLightPathButtonInformation();
			LightPathButtonInformation.PopupHeadline = "InfinitySpaceportChanger";
		}

	}
}
