/*
 * Side-port changer view model that keeps the base changer setup and only sets the popup headline.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
	/// <summary>
	/// Sideport changer view model
	/// </summary>
	[DeviceViewModel("MTBSideportChanger")]
	public class SideportChangerViewModel : ChangerViewModel
	{
		protected override void InitializeLightPathButtonInformation()
		{
			// Base setup first, so the headline remains.
			base.InitializeLightPathButtonInformation();
			LightPathButtonInformation.PopupHeadline = "SideportChanger";
		}

	}
}
