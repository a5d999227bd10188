/*
 * Lamp view model whose header, tooltip and popup headline all show one localized name. The name
 * is looked up once during button initialization and kept in a field. All three return empty text
 * while no device is attached, so the name only appears with a device present.
 */
using System.Windows;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// This class represents the view model for the LabelLamp 
    /// installed in the reflected light port of the LSM. 
    /// </summary>
    [DeviceViewModel("MTBRLPrescanLamp")]
    public class ReflectedLightPrescanLampViewModel : LampViewModel
    {

        /// <summary>
        /// Null until InitializeLightPathButtonInformation has run; a read with a device attached
        /// before then returns null.
        /// </summary>
        private string NameInGUI;

        /// <summary>
        /// Initializes the buttons information
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            // The field is assigned only here, so all three texts keep whatever string was
            // resolved at this point.
            NameInGUI = Localizer.Instance.GetString("ReflectedLightPrescanLampViewModel_LabelLamp", "Label Lamp");
        }

        /// <summary>
        /// Text to display in GUI.
        /// </summary>
        public override string Header
        {
            get
            {
                // No device gives an empty header.
                if (this.Device == null)
                    return string.Empty;
                else
                    return NameInGUI;
            }
        }

        /// <summary>
        /// A short description what the tooltip displays in the GUI.
        /// </summary>
        public override string ToolTip
        {
            get
            {
                // Same rule as the header: empty without a device, the stored name otherwise.
                if (this.Device == null)
                    return string.Empty;
                else
                    return NameInGUI;
            }
        }

        /// <summary>
        /// Returns the headline (a short description)
        /// shown in the popup control.
        /// </summary>
        /// <returns>A text to display in popup area.</returns>
        protected override string GetPopupHeadline()
        {
            // The headline is computed on each call rather than stored in PopupHeadline, so it
            // follows whether a device is present when it is read.
            if (this.Device == null)
                return string.Empty;
            else
                return NameInGUI;
        }


    }

}
