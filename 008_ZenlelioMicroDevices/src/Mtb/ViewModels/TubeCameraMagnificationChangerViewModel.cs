/*
 * Magnification changer in front of the tube camera. Its header shows the selected position as a
 * magnification, and its button opens its own popup with the changer control and an optovar icon.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Localization;
    using Devices.ViewModels;
    using Reflection;
    using Utilities;

    [DeviceViewModel("MTBTubeCameraMagnificationChanger")]
    public class TubeCameraMagnificationChangerViewModel : ChangerViewModel
    {
        /// <summary>
        /// Gets the header for the PathOfLight.
        /// </summary>
        public override string Header
        {
            get
            {
                if (this.SelectedChangerItem != null)
                {
                    // Optovar positions show their magnification, formatted by
                    // GetInvariantStringFromDouble, followed by "x". Any other item shows its
                    // name, and no selection gives an empty header.
                    if (this.SelectedChangerItem is OptovarConfiguration opto)
                    {
                        return opto.Magnification.GetInvariantStringFromDouble() + "x";
                    }
                    
                    return this.SelectedChangerItem.Name;
                }
                
                return string.Empty;
            }
        }

        /// <summary>
        /// Initializes the light path button information.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // The base setup is not called, so behaviour, control, icon and headline all come only
            // from here.
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.IndividualPopup;
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightOptovar");
            LightPathButtonInformation.PopupHeadline = "Magnification Changer";
        }
    }
}
