/*
 * Configures the reflected-light field stop button with the servo stop popup control and the same
 * vertical aperture icon as the aperture stop. The base initialization is not called, so all
 * needed settings are made here.
 */
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
	/// <summary>
	/// Default implementation of an <see cref="ModuleViewModel">MTBRLFieldStop</see>.
	/// </summary>
	[DeviceViewModel("MTBRLFieldStop")]
	public class ReflectedLightFieldStopViewModel : ServoStopViewModel
	{
		/// <summary>
		/// Initializes the buttons information
		/// </summary>
		protected override void InitializeLightPathButtonInformation()
		{
			LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.CombinedLightPathButton;

			// The same control as the aperture stop; the two buttons differ only in their
			// headline.
			LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ServoStopControl";
			LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightApertureVertical");

			LightPathButtonInformation.PopupHeadline = "RL Field Stop";
		}
	}
}
