/*
 * Registers five external filter-wheel view models, one per device key: left sideport, right
 * sideport, tube top, and two unknown positions. All reuse the filter-changer behaviour unchanged.
 * Each adds the same two things: a tooltip taken from the configuration name, and a fixed popup
 * headline set after the base setup. The five classes are otherwise identical, so a change to one
 * usually has to be copied to the others.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    #region ExternalFilterwheelSideportLeftViewModel

    /// <summary>
    /// Represents the ExternalFilterwheelSideportChangerLeft view model
    /// </summary>
    [DeviceViewModel("MTBExtFilterwheel_CAM_Left")]
    public class ExternalFilterwheelSideportChangerLeftViewModel : FilterChangerViewModel
    {
        #region Properties

        /// <summary>
        /// The tooltip is the configuration name when both a device and its configuration exist,
        /// and fixed text otherwise. It never reads the selected filter, unlike the header.
        /// </summary>
        public override string ToolTip
        {
            get
            {
                // Both checks are needed: the model can exist before a device is attached, and an
                // attached device may still lack a configuration.
                if ((Device != null) && (Device.Configuration != null))
                {
                    return Device.Configuration.Name;
                }
                return "External Filter Wheel";
            }
        }

        #endregion Properties

        /// <summary>
        /// Initializes the light path button information (icons, toggle buttons, etc.).
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            // This fixed headline holds only until a configuration change renames the popup.
            LightPathButtonInformation.PopupHeadline = "External Filter Wheel";
        }
    }

    #endregion ExternalFilterwheelSideportLeftViewModel

    #region ExternalFilterwheelSideportRightViewModel

    /// <summary>
    /// Represents the ExternalFilterwheelSideportChangerRight view model
    /// </summary>
    [DeviceViewModel("MTBExtFilterwheel_CAM_Right")]
    public class ExternalFilterwheelSideportChangerRightViewModel : FilterChangerViewModel
    {
        #region Properties

        /// <summary>
        /// Uses the same null-guarded tooltip as the left sideport model.
        /// </summary>
        public override string ToolTip
        {
            get
            {
                if ((Device != null) && (Device.Configuration != null))
                {
                    return Device.Configuration.Name;
                }
                return "External Filter Wheel";
            }
        }

        #endregion Properties

        /// <summary>
        /// Initializes the light path button information (icons, toggle buttons, etc.).
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            // Same fixed headline as the other external wheels, so the popup does not name the
            // port.
            LightPathButtonInformation.PopupHeadline = "External Filter Wheel";
        }
    }

    #endregion ExternalFilterwheelSideportRightViewModel

    #region ExternalFilterwheelTubeTopViewModel

    /// <summary>
    /// Represents the ExternalFilterwheelTubeTop view model
    /// </summary>
    [DeviceViewModel("MTBExtFilterwheel_CAM_Top")]
    public class ExternalFilterwheelTubeTopViewModel : FilterChangerViewModel
    {
        #region Properties

        /// <summary>
        /// Uses the same null-guarded tooltip, with the same fallback text.
        /// </summary>
        public override string ToolTip
        {
            get
            {
                if ((Device != null) && (Device.Configuration != null))
                {
                    return Device.Configuration.Name;
                }
                return "External Filter Wheel";
            }
        }

        #endregion Properties

        /// <summary>
        /// Initializes the light path button information (icons, toggle buttons, etc.).
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            // Same fixed headline as the other external wheels until a configuration name replaces
            // it.
            LightPathButtonInformation.PopupHeadline = "External Filter Wheel";
        }
    }

    #endregion ExternalFilterwheelTubeTopViewModel

    /// <summary>
    /// Represents the UNKNOWN external filterwheel view model
    /// </summary>
    [DeviceViewModel("MTBExtFilterwheel_UNKNOWN")]
    public class ExternalFilterwheelViewModel : FilterChangerViewModel
    {
        #region Properties

        /// <summary>
        /// Same tooltip rule, for the first unknown-position key.
        /// </summary>
        public override string ToolTip
        {
            get
            {
                if ((Device != null) && (Device.Configuration != null))
                {
                    return Device.Configuration.Name;
                }
                return "External Filter Wheel";
            }
        }

        #endregion Properties

        /// <summary>
        /// Initializes the light path button information (icons, toggle buttons, etc.).
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            // Same fixed headline as the other external wheels.
            LightPathButtonInformation.PopupHeadline = "External Filter Wheel";
        }
    }

    #region ExternalFilterwheel2ViewModel

    /// <summary>
    /// Represents the UNKNOWN 2 external filterwheel view model
    /// </summary>
    [DeviceViewModel("MTBExtFilterwheel_UNKNOWN2")]
    public class ExternalFilterwheel2ViewModel : FilterChangerViewModel
    {
        #region Properties

        /// <summary>
        /// Same tooltip rule, for the second unknown-position key.
        /// </summary>
        public override string ToolTip
        {
            get
            {
                if ((Device != null) && (Device.Configuration != null))
                {
                    return Device.Configuration.Name;
                }
                return "External Filter Wheel";
            }
        }

        #endregion Properties

        /// <summary>
        /// Initializes the light path button information (icons, toggle buttons, etc.).
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            base.InitializeLightPathButtonInformation();
            // Same fixed headline as the other external wheels.
            LightPathButtonInformation.PopupHeadline = "External Filter Wheel";
        }
    }

    #endregion ExternalFilterwheel2ViewModel
}
