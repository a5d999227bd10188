/*
 * Configures the reflected/transmitted light switch as a combined light-path button with the
 * generic changer popup and the halogen lamp icon. The base initialization is not called, so all
 * needed settings are made here.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
	/// <summary>
	/// Default implementation of a <see cref="ModuleViewModel">MTBRLTLSwitch</see>.
	/// </summary>
	[DeviceViewModel("MTBRLTLSwitch")]
	public class ReflectedTransmittedLightSwitchViewModel : ChangerViewModel
	{
        /// <summary>
        /// Initializes the buttons information
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
		{
 			LightPathButtonInformation.LightPathButtonBehaviour = Devices.ViewModels.LightPathButtonBehaviour.CombinedLightPathButton;

			LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";
			// The halogen lamp icon is used for this switch rather than a changer-specific icon.
			LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLampHalogen");

			LightPathButtonInformation.PopupHeadline = "RL/TL Switch";
		}
	}
}
