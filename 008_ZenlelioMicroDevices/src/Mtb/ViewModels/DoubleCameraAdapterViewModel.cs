/*
 * Shows the double camera adapter as a passive light-path entry. The header and tooltip are both
 * the configured name, and the button has no behaviour or popup control of its own, only an icon.
 * The Device property is read-only here, so this view model never assigns a device itself.
 */
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// Represents the DoubleCameraAdapter device
    /// </summary>
    [DeviceViewModel("MTBDoubleCameraAdapter")]
    public class DoubleCameraAdapterViewModel : LightPathDeviceViewModel
    {
        #region Properties

        /// <summary>
        /// Gets the double camera adapter device
        /// </summary>
        public DoubleCameraAdapter Device => (DoubleCameraAdapter)base.Device;

        /// <summary>
        /// Gets the header text.
        /// </summary>
        public override string Header
        {
            get
            {
                // A missing configuration yields an empty header, and therefore an empty tooltip,
                // instead of failing.
                Devices.DeviceConfiguration configuration = Device.Configuration;
                return configuration== null ? string.Empty : configuration.Name;
            }
        }

        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        public override string ToolTip => Header;

        #endregion Properties

        #region DeviceViewModelBase overridden

        /// <summary>
        /// Initializes the light path button information (icons, toggle buttons, etc.).
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Behaviour None with no control source: the icon appears, but this model sets up no
            // popup or dialog for it.
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.None;
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightDualCameraAdapter");
        }

        #endregion DeviceViewModelBase overridden
    }
}
