/*
 * A shared rear-port changer view model sets the popup headline on top of the base changer setup.
 * Four empty subclasses register it under different device keys, so each of those changers gets
 * the same button.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
	/// <summary>
	/// Carries no DeviceViewModel attribute; the subclasses below supply the keys.
	/// </summary>
	public class RearportChangerViewModel : ChangerViewModel
	{
		protected override void InitializeLightPathButtonInformation()
		{
			// Base setup first, so the headline set next is the one that remains.
			base.InitializeLightPathButtonInformation();
			LightPathButtonInformation.PopupHeadline = "RearportChanger";
		}
	}

	/// <summary>
	/// Empty subclass whose only content is its device key.
	/// </summary>
	[DeviceViewModel("MTBRearportChanger")]
	public class RearportViewModel : RearportChangerViewModel
	{
	}

	[DeviceViewModel("MTBRLRearportChanger")]
	public class RLRearportViewModel : RearportChangerViewModel
	{
	}

	[DeviceViewModel("MTBRLPortLSMChanger")]
	public class ReflectedLightPortLSMChangerViewModel : RearportChangerViewModel
	{
	}

	[DeviceViewModel("MTBTLPortLSMChanger")]
	public class TransmittedLightPortLSMChangerViewModel : RearportChangerViewModel
	{
	}

}
