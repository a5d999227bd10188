/*
 * Filter changer of the spinning-disk unit, opened as its own popup with the changer control.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Localization;
    using Devices.ViewModels;
    using Reflection;
    using Resources.Icons;

    [DeviceViewModel("MTBElnerioSD62FilterChanger")]
    public class VivaTomeFilterChangerViewModel : ChangerViewModel
    {
        protected override void InitializeLightPathButtonInformation()
        {
            // The base setup is skipped, so everything is set here, including the advanced mode
            // shown in the popup and a popup that cannot float.
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.IndividualPopup;
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";
            this.LightPathButtonInformation.ShowAdvancedMode = true;
            this.LightPathButtonInformation.IsFloatable = false;
            this.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightVivaTomeFilterWheels");
            this.LightPathButtonInformation.PopupHeadline = "VivaTome Filter Changer";
        }
    }
}
