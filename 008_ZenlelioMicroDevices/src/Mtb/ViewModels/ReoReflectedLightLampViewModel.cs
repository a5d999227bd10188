/*
 * Configures the reflected-light cold light lamp as a combined light-path button with the lamp
 * popup control and the cold light icon. The base initialization is not called, so all needed
 * settings are made here.
 */
using System.Windows;

using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.GUI.Controls;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
	/// <summary>
    /// Default implementation of an <see cref="ModuleViewModel">MTBReoRLLamp</see>.
	/// </summary>
	[DeviceViewModel("MTBReoRLLamp")]
	public class ReoReflectedLightLampViewModel : LampViewModel
	{
		/// <summary>
		/// Initializes the buttons information
		/// </summary>
		protected override void InitializeLightPathButtonInformation()
		{
			LightPathButtonInformation.LightPathButtonBehaviour = Devices.ViewModels.LightPathButtonBehaviour.CombinedLightPathButton;

			LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.LampControl";
			// The same icon as the transmitted-light cold light; only the headline tells the two
			// apart.
			LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLampColdLight");

			LightPathButtonInformation.PopupHeadline = "RL Cold Light";
		}
	}
}
