/*
 * Configures the reflected-light aperture stop button with the servo stop popup control and the
 * vertical aperture icon. The base initialization is not called, so every button setting it needs
 * is set here.
 */
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
	/// <summary>
	/// Default implementation of a <see cref="ModuleViewModel">MTBRLApertureStop</see>.
	/// </summary>
	[DeviceViewModel("MTBRLApertureStop")]
	public class ReflectedLightApertureStopViewModel : ServoStopViewModel
	{
		/// <summary>
		/// Initializes the buttons information
		/// </summary>
		protected override void InitializeLightPathButtonInformation()
		{
			LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.CombinedLightPathButton;

			// Like the icon source, the control source names an assembly and a type separated by a
			// semicolon.
			LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ServoStopControl";
			LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightApertureVertical");

			LightPathButtonInformation.PopupHeadline = "RL Aperture Stop";
		}
	}
}
