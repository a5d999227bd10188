/*
 * Configures the transmitted-light cold light lamp as a combined light-path button with the lamp
 * popup control and the cold light icon. The base initialization is not called, so all needed
 * settings are made here.
 */
using Zenlelio.Micro.GUI.Controls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
	/// <summary>
    /// Default implementation of an <see cref="ModuleViewModel">MTBReoTLLamp</see>. 
	/// </summary>
	[DeviceViewModel("MTBReoTLLamp")]
	public class ReoTransmittedLightLampViewModel : LampViewModel
	{
		/// <summary>
		/// Initializes the buttons information
		/// </summary>
		protected override void InitializeLightPathButtonInformation()
		{
			LightPathButtonInformation.LightPathButtonBehaviour = Devices.ViewModels.LightPathButtonBehaviour.CombinedLightPathButton;

			LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.LampControl";
			// Shares its icon with the reflected-light cold light; the headline differs.
			LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLampColdLight");

			LightPathButtonInformation.PopupHeadline = "TL Cold Light";
		}
	}
}
