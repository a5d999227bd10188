/*
 * Prescan lamp view model whose header, tooltip and popup headline all show one localized name.
 * All three return empty text while no device is attached.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Localization;
    using Reflection;

    [DeviceViewModel("MTBTLPrescanLamp")]
    public class TransmittedLightPrescanLampViewModel : LampViewModel
    {
        /// <summary>
        /// Set only in InitializeLightPathButtonInformation, so it stays null until that override
        /// has run.
        /// </summary>
        private string NameInGUI;

        /// <summary>
        /// Initializes the light path button information.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            // The name is localized once here and then reused by the header, the tooltip and the
            // headline on every read.
            this.NameInGUI = Localizer.Instance.GetString("TransmittedLightPrescanLampViewModel_PreviewLamp", "Preview Lamp");
        }

        /// <summary>
        /// Gets the header for the PathOfLight.
        /// </summary>
        public override string Header
        {
            get
            {
                // With no device the header is empty and not the name; the tooltip and the popup
                // headline below follow the same rule.
                if (this.Device == null)
                {
                    return string.Empty;
                }

                return this.NameInGUI;
            }
        }

        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        public override string ToolTip
        {
            get
            {
                if (this.Device == null)
                {
                    return string.Empty;
                }

                return this.NameInGUI;
            }
        }

        protected override string GetPopupHeadline()
        {
            if (this.Device == null)
            {
                return string.Empty;
            }

            return this.NameInGUI;
        }
    }
}
