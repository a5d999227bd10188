/*
 * Shows the optovar changer as a combined light-path button with the generic changer popup, the
 * optovar icon and advanced mode hidden. The header gives the selected optovar's magnification
 * with an "x" suffix and falls back to the item name for other item types. SetIconVisibilities is
 * overridden with an empty body, so the base visibility handling is not run for this button.
 */
using System.Windows;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Devices.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// View model of optovar changer
    /// </summary>
    [DeviceViewModel("MTBOptovarChanger")]
    public class OptovarViewModel : ChangerViewModel
    {
        /// <summary>
        /// The image on the head content of the turret changer displays a icon, that represents the
        /// selected item of the changer. It shows the magnification of the selected optovar.
        /// </summary>
        /// <value>A string, that represents the selected list item</value>
        public override string Header
        {
            get
            {
                // With no selection the header is empty.
                if (SelectedChangerItem != null)
                {
                    // An optovar whose magnification gives the invariant string "1.6" shows
                    // "1.6x"; unlike the objective header there is no mounted check.
                    var optovarConfiguration = SelectedChangerItem as OptovarConfiguration;
                    if (optovarConfiguration != null)
                        return string.Format("{0}", string.Format("{0}{1}", PropertyConverter.GetInvariantStringFromDouble(optovarConfiguration.Magnification), "x"));
                    // Items that are not OptovarConfiguration show their Name instead.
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
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightOptovar");

            // Collapsed here, whereas the objective and reflector buttons make advanced mode
            // visible.
            LightPathButtonInformation.AdvancedModeVisibility = Visibility.Collapsed;
            LightPathButtonInformation.PopupHeadline = "Optovar";
        }

        /// <summary>
        /// This method will be called, when the CanAvailableStateChanged event of the device is called
        /// </summary>
        protected override void SetIconVisibilities()
        {
        }
    }

}
