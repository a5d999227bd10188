/*
 * Configures the two-camera changer as a combined light-path button with the generic changer popup
 * and the dual camera adapter icon. The base initialization is not called. The inherited
 * IconCreated handler is subscribed before the icon source is added, because this class does not
 * override it.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// MTB2TVCamerasChanger view model
    /// </summary>
    [DeviceViewModel("MTB2TVCamerasChanger")]
    public class TwoTVCamerasChangerViewModel : ChangerViewModel
    {    
        protected override void InitializeLightPathButtonInformation()
		{
			LightPathButtonInformation.LightPathButtonBehaviour = Devices.ViewModels.LightPathButtonBehaviour.CombinedLightPathButton;

			LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";

			// Removing before adding keeps one subscription if initialization runs more than once.
			LightPathButtonInformation.IconCreated -= LightPathButtonInformation_IconCreated;
			LightPathButtonInformation.IconCreated += LightPathButtonInformation_IconCreated;  

			// Added after the subscription, so an icon created from this source can reach the
			// handler.
			LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightDualCameraAdapter");

			LightPathButtonInformation.PopupHeadline = "TwoTVCamerasChanger";
		}
    }
}
