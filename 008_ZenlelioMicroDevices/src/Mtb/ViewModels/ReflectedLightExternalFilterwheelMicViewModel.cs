/*
 * Filter changer view model for an external filter wheel on the microscope side of the reflected
 * light path. Its tooltip shows the configured device name with a fixed fallback, and the popup
 * headline is set after the base setup.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
	/// <summary>
	/// This class represents an external filter wheel in the reflected light path on the microscope side
	/// </summary>
	[DeviceViewModel("MTBExtFilterwheel_RL_Mic")]
	public class ReflectedLightExternalFilterwheelMicViewModel : FilterChangerViewModel
	{
		/// <summary>
		/// Tooltip of the control
		/// </summary>
		/// <value>The name of the configured device, or a default text.</value>
		public override string ToolTip
		{
			get
			{
				// Both Device and its Configuration must be present; otherwise the same fixed text
				// as the lamp-side wheel is returned.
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
			// Base setup first, then the headline, so this headline remains.
			base.InitializeLightPathButtonInformation();
			LightPathButtonInformation.PopupHeadline = "External Filter Wheel";
		}
	}
}
