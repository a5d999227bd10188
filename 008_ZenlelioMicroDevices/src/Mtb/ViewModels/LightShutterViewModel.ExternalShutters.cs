/*
 * Registers two external shutter view models, one per device key, on top of the light shutter
 * model. Each exposes the device configuration as a changer configuration and shows the configured
 * name as its tooltip, falling back to fixed text. After the base button setup, each sets a fixed
 * popup headline. The two classes are identical apart from their keys.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    #region ExternalShutterViewModel

    /// <summary>
    /// Represents the ExtShutter_UNKNOWN view model
    /// </summary>
    [DeviceViewModel("MTBExtShutter_UNKNOWN")]
    public class ExternalShutterViewModel : LightShutterViewModel
    {
        #region Properties

        /// <summary>
        /// A shortcut to the device's configuration, typed as ChangerConfiguration.
        /// </summary>
        public ChangerConfiguration Configuration
        {
            get
            {
                return Device.Configuration;
            }
        }

        public override string ToolTip
        {
            get
            {
                // Both a device and a configuration must exist before the name is shown; otherwise
                // the fixed text is used.
                if ((Device != null) && (Device.Configuration != null))
                {
                    return Device.Configuration.Name;
                }
                return "External Shutter";
            }
        }

        #endregion Properties

        /// <summary>
        /// Initializes the light path button information (icons, toggle buttons, etc.).
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // The base sets up the shutter button first, and this only replaces the headline.
            base.InitializeLightPathButtonInformation();
            LightPathButtonInformation.PopupHeadline = "External Shutter";
        }
    }

    #endregion ExternalShutterViewModel

    #region ExternalShutter2ViewModel

    /// <summary>
    /// Represents the ExtShutter_UNKNOWN2 view model
    /// </summary>
    [DeviceViewModel("MTBExtShutter_UNKNOWN2")]
    public class ExternalShutter2ViewModel : LightShutterViewModel
    {
        #region Properties

        /// <summary>
        /// Same configuration shortcut as the first external shutter model.
        /// </summary>
        public ChangerConfiguration Configuration
        {
            get
            {
                return Device.Configuration;
            }
        }

        public override string ToolTip
        {
            get
            {
                // Same null-guarded tooltip rule as the first external shutter model.
                if ((Device != null) && (Device.Configuration != null))
                {
                    return Device.Configuration.Name;
                }
                return "External Shutter";
            }
        }

        #endregion Properties

        /// <summary>
        /// Initializes the light path button information (icons, toggle buttons, etc.).
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // The base sets up the button first, and this only replaces the headline.
            base.InitializeLightPathButtonInformation();
            LightPathButtonInformation.PopupHeadline = "External Shutter";
        }
    }

    #endregion ExternalShutter2ViewModel
}
