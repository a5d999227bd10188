/*
 * View model for the object device that shows no light-path button. The header is always empty,
 * and only the button behaviour is set.
 */
using System.Windows;

using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Devices.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
	[DeviceViewModel("MTBObject")]
	public class SpecimenViewModel : LightPathDeviceViewModel
	{
		public override string Header
		{
			get
			{
				return string.Empty;
			}
		}

		protected override void InitializeLightPathButtonInformation()
		{
			// No control, icon or headline is configured, since the behaviour is set to show no
			// button.
			LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.NoLightPathButton;
		}
	}
}
