/*
 * Serves as the base for lamps shown by name only. The header is the popup headline, so a subclass
 * changes both by overriding InitializeLightPathButtonInformation, calling the base and replacing
 * the Other Lamp headline set here.
 */
using Zenlelio.Micro.Devices.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// A base view-model implementation for other lamps whose header shows the popup headline.
    /// </summary>
    public abstract class OtherLampViewModel : LightPathDeviceViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OtherLampViewModel"/> class.
        /// </summary>
        protected OtherLampViewModel()
        {
        }

        /// <summary>
        /// Gets the header.
        /// </summary>
        /// <value>The header.</value>
        public override string Header
        {
            get
            {
                // Reads the headline on every call, so it shows whatever the most derived
                // initialiser set last.
                return base.LightPathButtonInformation.PopupHeadline;
            }
        }

        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            base.LightPathButtonInformation.AddIconSource(
                "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLampHalogen");
            base.LightPathButtonInformation.PopupHeadline = "Other Lamp";
        }
    }
}
