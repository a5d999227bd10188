/*
 * Beamsplitter changer view model that opens a changer control in advanced mode and shows one
 * reflector icon, which stays the same whatever position the changer is in.
 */
using System.Windows;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    [DeviceViewModel("MTBBeamsplitterChanger")]
    public class BeamsplitterChangerViewModel : ChangerViewModel
    {
        #region implementation stuff

        protected override void InitializeLightPathButtonInformation()
        {
            // Base initialization is not called, so every button setting the popup needs is
            // assigned here.
            LightPathButtonInformation.AdvancedModeVisibility = Visibility.Visible;
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.ControlContent;
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightReflector");
            LightPathButtonInformation.PopupHeadline = "Beamsplitter";
        }

        protected override void SetIconVisibilities()
        {
            // do not change images by position of device!
        }
        #endregion
    }
}
