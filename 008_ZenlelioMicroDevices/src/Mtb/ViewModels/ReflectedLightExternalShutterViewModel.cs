/*
 * Shutter view model for an external shutter in the reflected light path. It exposes the device's
 * configuration, shows the configured name as tooltip with a fixed fallback, and sets its popup
 * headline after the base setup.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
	/// <summary>
	/// This class represents an external shutter in the reflected light path
	/// </summary>
	[DeviceViewModel("MTBExtShutter_RL")]
	public class ReflectedLightExternalShutterViewModel : LightShutterViewModel
	{
		/// <summary>
		/// Configuration
		/// </summary>
		public ChangerConfiguration Configuration
		{
			get
			{
				// Reads Device without a check, so this property requires a device to be set;
				// ToolTip below checks Device and Configuration first.
				return Device.Configuration;
			}
		}

		/// <summary>
		/// Tooltip of the control
		/// </summary>

		public override string ToolTip
		{
			get
			{
				// Without a device or configuration the fixed text is returned instead of a name.
				if (Device != null && Device.Configuration != null)
						return Device.Configuration.Name;
				return "External Shutter";
			}
		}

		/// <summary>
		/// Initializes the buttons information
		/// </summary>
		protected override void InitializeLightPathButtonInformation()
		{
			// The headline is set after the base setup so it is the value that remains.
			base.InitializeLightPathButtonInformation();
			LightPathButtonInformation.PopupHeadline = "External Shutter";
		}
	}
}
