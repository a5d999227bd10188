/*
 * Shows and sets the position of a DIC servo. An abstract base holds the device access, the
 * position setter that applies changes, and a header built from the actual position and the
 * configured unit. Device notifications for the actual position or a new configuration refresh the
 * derived values. Two registered subclasses, azimuth and shift, reuse all of this and only add a
 * word to the header and a headline to the popup. The abstract base itself carries no device key.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    #region DICAzimuthViewModel

    /// <summary>
    /// Represents the DICAzimuth view model
    /// </summary>
    [DeviceViewModel("MTBDICAzimuth")]
    public class DICAzimuthViewModel : DICServoViewModel
    {
        #region Variables

        /// <summary>
        /// Private constants, so each class in this file keeps its own copy. Rounding to two places
        /// first and then formatting with "0" leaves a whole number: 12.345 rounds to 12.35 and
        /// prints as 12.
        /// </summary>
        private const int DecimalPlaces = 2;
        private const string Format = "0";

        #endregion Variables

        #region LightPathDeviceViewModel overridden

        /// <summary>
        /// Gets the header text.
        /// </summary>
        public override string Header => Math.Round(ActualPosition, DecimalPlaces).ToString(Format) + " " + Device.Configuration.PositionUnit + " Azimuth";

        #endregion LightPathDeviceViewModel overridden

        #region ViewModelBase

        /// <summary>
        /// Initializes the light path button information (icons, toggle buttons, etc.).
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Same button as the base, except for the headline.
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.OwnButton;
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.DICServoControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightPrism");

            LightPathButtonInformation.PopupHeadline = "DIC Azimuth";
        }

        #endregion ViewModelBase
    }

    #endregion DICAzimuthViewModel

    #region DICServoViewModel

    /// <summary>
    /// Represents the DICServo view model
    /// </summary>
    public abstract class DICServoViewModel : LightPathDeviceViewModel
    {
        #region Variables

        /// <summary>
        /// Header example: an ActualPosition of 7.6 rounds to 7.6, formats as 8, and is followed by
        /// a space and the configured unit text.
        /// </summary>
        private const int DecimalPlaces = 2;
        private const string Format = "0";

        #endregion Variables

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        protected DICServoViewModel()
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the device
        /// </summary>
        public Servo Device
        {
            // The cast assumes the assigned device is a Servo, as the setter below enforces by its
            // type.
            get => (Servo)base.Device;

            set => base.Device = value;
        }

        /// <summary>
        /// Gets the device configuration
        /// </summary>
        public ServoConfiguration Configuration => Device.Configuration;

        /// <summary>
        /// Gets the header text.
        /// </summary>
        public override string Header => Math.Round(ActualPosition, DecimalPlaces).ToString(Format) + " " + Device.Configuration.PositionUnit;

        /// <summary>
        /// Gets or sets the present position in mm
        /// </summary>
        public double Position
        {
            get => Device.Position;

            set
            {
                // Uses an exact double comparison, so only a value that differs in any bit is
                // written and applied.
                if (Device.Position != value)
                {
                    Device.Position = value;
                    // The hardware receives the requested Position, while the header keeps
                    // tracking ActualPosition until the device reports the move.
                    ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets the actual servo position.
        /// </summary>
        public double ActualPosition => Device.ActualPosition;

        /// <summary>
        /// Gets the position small change in mm.
        /// </summary>
        public double PositionSmallChange => 1.0;

        /// <summary>
        /// Gets a value indicating whether the position of the servo is changeable.
        /// </summary>
        public bool IsPositionChangeable => Device.Configuration.Motorization == DeviceConfiguration.MotorizationMode.Motorized;

        #endregion Properties

        #region LightPathDeviceViewModel

        /// <summary>
        /// Handles the Device's PropertyChanged event
        /// </summary>
        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base handling runs before the servo-specific notifications.
            base.Device_PropertyChanged(sender, e);

            // Matches the name "ActualPosition", built from nameof(Position). This notification is
            // what refreshes the header text as the servo moves.
            if (e.PropertyName.Equals(string.Format("Actual{0}", nameof(Position)), StringComparison.Ordinal))
            {
                OnPropertyChanged(nameof(Header));
            }
            else if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
            {
                // A new configuration can change the unit shown in the header and the motorization
                // read by IsPositionChangeable. PositionSmallChange is a constant, but it is
                // raised too.
                OnPropertyChanged(nameof(Header));
                OnPropertyChanged(nameof(PositionSmallChange));
                OnPropertyChanged(nameof(IsPositionChangeable));
            }
        }

        #endregion LightPathDeviceViewModel

        #region LightPathButtonInformation

        /// <summary>
        /// Initializes the information for the light path buttons that are displayed in the Zenlelio Micro ribbon.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Subclasses override this method without calling it, so this setup and its "DIC
            // Servo" headline apply only to a servo model that does not override it.
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.OwnButton;
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.DICServoControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightPrism");

            LightPathButtonInformation.PopupHeadline = "DIC Servo";
        }

        #endregion LightPathButtonInformation
    }

    #endregion DICServoViewModel

    #region DICShiftViewModel

    /// <summary>
    /// Represents the DICShift view model
    /// </summary>
    [DeviceViewModel("MTBDICShift")]
    public class DICShiftViewModel : DICServoViewModel
    {
        #region Variables

        /// <summary>
        /// Header example: an ActualPosition of 3.2 prints as 3, then the unit text, then "Shift".
        /// </summary>
        private const int DecimalPlaces = 2;
        private const string Format = "0";

        #endregion Variables

        #region LightPathDeviceViewModel overridden

        /// <summary>
        /// Gets the header text.
        /// </summary>
        public override string Header => Math.Round(ActualPosition, DecimalPlaces).ToString(Format) + " " +
                                         Device.Configuration.PositionUnit + " Shift";

        #endregion LightPathDeviceViewModel overridden

        #region ViewModelBase

        /// <summary>
        /// Initializes the information for the light path buttons that are displayed in the Zenlelio Micro ribbon.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Same button as the base, except for the headline.
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.OwnButton;
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.DICServoControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightPrism");

            LightPathButtonInformation.PopupHeadline = "DIC Shift";
        }

        #endregion ViewModelBase
    }

    #endregion DICShiftViewModel
}
