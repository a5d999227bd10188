/*
 * Shows the observation mode changer as a combined light-path button that uses the generic changer
 * popup and the optovar icon, with advanced mode hidden. The header is the name of the selected
 * item and is empty while nothing is selected.
 */
using System.Windows;

using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Devices.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
	/// <summary>
	/// View model of observation mode changer
	/// </summary>
	[DeviceViewModel("MTBObservationModeChanger")]
	public class ObservationModeChangerViewModel : ChangerViewModel
	{
		/// <summary>
		/// The image on the head content of the turret changer displays a icon, that represents the
		/// selected item of the changer. It shows the name of the selected observation mode.
		/// </summary>
		/// <value>A string, that represents the selected list item</value>
		public override string Header
		{
			get
			{
				// With no selection the header is empty.
				if (SelectedChangerItem != null)
				{
					// Both branches read Name: through the ObservationModeConfiguration type when
					// the item is one, otherwise through the changer item itself.
					var selectedObservationMode = SelectedChangerItem as ObservationModeConfiguration;
					if (selectedObservationMode != null)
						return selectedObservationMode.Name;
					return SelectedChangerItem.Name;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// This method creates a image using the <see cref="PathOfLightOptovar"/> class and 
		/// sets the icon source and the control source.
		/// </summary>
		protected override void InitializeLightPathButtonInformation()
		{
			LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.CombinedLightPathButton;

			LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";
			// The optovar icon is reused for this changer.
			LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightOptovar");

			LightPathButtonInformation.AdvancedModeVisibility = Visibility.Collapsed;
			LightPathButtonInformation.PopupHeadline = "Observation Mode";
		}
	}

}
