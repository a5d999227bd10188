/*
 * Configures the second reflector changer as a combined light-path button with the generic changer
 * popup, the reflector icon and advanced mode shown. SetIconVisibilities is overridden with an
 * empty body, so the base visibility handling does not run when the availability state changes.
 */
using System.Windows;

using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Devices.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
	/// <summary>
	/// View model of reflector changer 2
	/// </summary>
	[DeviceViewModel("MTBReflectorChanger2")]
	public class ReflectorChanger2ViewModel : ChangerViewModel
	{
		/// <summary>
		/// This method creates a image using the <see cref="PathOfLightReflector"/> class and 
		/// sets the icon source and the control source.
		/// </summary>
		protected override void InitializeLightPathButtonInformation()
		{
			// Advanced mode is visible, as for the objective changer.
			LightPathButtonInformation.AdvancedModeVisibility = Visibility.Visible;

			LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.CombinedLightPathButton;

			LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";
			// Same icon and headline as the first reflector changer, so the two buttons look
			// alike.
			LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightReflector");

			LightPathButtonInformation.PopupHeadline = "Reflector";
		}

        /// <summary>
        /// This method will be called, when the CanAvailableStateChanged event of the device is called
        /// </summary>
        protected override void SetIconVisibilities()            
        {
        }
	}
}
