/*
 * Filter changer view model for an external filter wheel on the lamp side of the reflected light
 * path. The tooltip shows the configured device name, with fixed text as fallback, and the popup
 * headline is set after the base setup.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
	/// <summary>
	/// This class represents an external filter wheel in the reflected light path on the lamp side
	/// </summary>
	[DeviceViewModel("MTBExtFilterwheel_RL_Lamp")]
	public class ReflectedLightExternalFilterwheelLampViewModel : FilterChangerViewModel
	{	
		/// <summary>
		/// Tooltip of the control
		/// </summary>
		/// <value>The name of the configured device, or a default text.</value>
		public override string ToolTip
		{
			get
			{
				// Both Device and its Configuration must be present to use the configured name;
				// otherwise the fixed text is returned.
				if (Device != null && Device.Configuration != null)
						return Device.Configuration.Name;
				return "External Filter Wheel";
			}
		}
		/// <summary>
		/// Initializes the buttons information
		/// </summary>
		protected override void InitializeLightPathButtonInformation()
		{
			// Base setup first, then the headline, so this headline is the one that remains.
			base.InitializeLightPathButtonInformation();
			LightPathButtonInformation.PopupHeadline = "External Filter Wheel";
		}
	}
}
