/*
 * Shared base for light-path devices driven by a Servo. It exposes the target and actual position,
 * formats them by the configuration's unit, and keeps the target inside the configured range. The
 * unit string selects the same number of decimals in Header, PositionSmallChange and
 * PositionStringFormat, so those three must change together. When the device or its configuration
 * changes, the unit-based properties are refreshed and EnforceValues clamps an out-of-range
 * target. Subclasses supply the tooltip, headline and button setup.
 */
using System;
using System.ComponentModel;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Devices.ViewModels;
    using Zenlelio.Micro.Utilities;

    public abstract class ServoStopViewModel : LightPathDeviceViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServoStopViewModel" />class.
        /// </summary>
        protected ServoStopViewModel()
        {
        }

        #region Properties

        public Servo Device
        {
            get
            {
                return (Servo)base.Device;
            }

            set
            {
                base.Device = value;
            }
        }

        public ServoConfiguration Configuration
        {
            get
            {
                return Device.Configuration;
            }
        }

        /// <summary>
        /// Rounds the actual position to the unit's decimals before formatting: NA uses two, mm
        /// one, and any other unit zero with the general format. For example, 0.456 with NA gives
        /// 0.46 NA, and 12.34 with mm gives 12.3 mm. Math.Round uses banker's rounding, so 12.5 in
        /// another unit becomes 12.
        /// </summary>
        public override string Header
        {
            get
            {
                int intRndNumber = 0;
                string strFormat = string.Empty;

                if (Device.Configuration.PositionUnit.Equals("NA"))
                {
                    intRndNumber = 2;
                    strFormat = "0.00";
                }
                else if (Device.Configuration.PositionUnit.Equals("mm"))
                {
                    intRndNumber = 1;
                    strFormat = "0.0";
                }
               
                return Math.Round(ActualPosition, intRndNumber).ToString(strFormat) + " " + Device.Configuration.PositionUnit;
            }
        }


        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        public double Position
        {
            get
            {
                return Device.Position;
            }

            set
            {
                // Only a changed value is written and applied.
                if (Device.Position != value)
                {
                    Device.Position = value;
                    ApplyDevice(true);
                }
            }
        }

        /// <summary>
        /// Gets the actual position.
        /// </summary>
        /// <value>The actual position.</value>
        public double ActualPosition
        {
            get
            {
                return Device.ActualPosition;
            }
        }

        /// <summary>
        /// Gets the Position SmallChange.
        /// </summary>
        /// <value>The Position SmallChange.</value>
        public double PositionSmallChange
        {
            // The step size matches Header's decimals: 0.01 for NA, 0.1 for mm and 1 otherwise.
            // Unit names are compared ordinally.
            get
            {
                if (Configuration.PositionUnit.Equals("NA", StringComparison.Ordinal))
                {
                    return 0.01;
                }
                else if (Configuration.PositionUnit.Equals("mm", StringComparison.Ordinal))
                {
                    return 0.1;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// Gets the Position StringFormat.
        /// </summary>
        /// <value>The Position StringFormat.</value>
        public string PositionStringFormat
        {
            get
            {
                // Uses the same unit choice as PositionSmallChange: F2, F1 or unformatted.
                if (Configuration.PositionUnit.Equals("NA", StringComparison.Ordinal))
                {
                    return "{0:F2}";
                }
                else if (Configuration.PositionUnit.Equals("mm", StringComparison.Ordinal))
                {
                    return "{0:F1}";
                }
                else
                {
                    return "{0}";
                }
            }
        }

        /// <summary>
        /// Gets the position is changeable.
        /// </summary>
        /// <value>The position is changeable.</value>
        public bool IsPositionChangeable
        {
            get
            {
                // Motorized and ForceMotorized both report true; any other motorization mode
                // reports false.
                return Device.Configuration.Motorization == DeviceConfiguration.MotorizationMode.Motorized
                    || Device.Configuration.Motorization == DeviceConfiguration.MotorizationMode.ForceMotorized;
            }
        }

        #endregion

        /// <summary>
        /// After the base switch, the unit-based properties are refreshed when a configuration
        /// exists, and the target is re-clamped for the new device.
        /// </summary>
        protected override void OnDeviceChanged()
        {
            base.OnDeviceChanged();

            if (Device == null)
            {
                return;
            }

            if (Device != null && Device.Configuration != null)
            {
                OnPropertyChanged("PositionSmallChange");
                OnPropertyChanged("PositionStringFormat");
                OnPropertyChanged("IsPositionChangeable");
            }

            EnforceValues();
        }

        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);

            // Actual position has changed
            if (e.PropertyName.Equals(string.Format("Actual{0}", "Position"), StringComparison.Ordinal))
            {
                OnPropertyChanged("Header");
            }
            // Device changed
            else if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
            {
                // A new configuration can change the unit and the range, so everything derived
                // from it is refreshed and the target re-clamped.
                OnPropertyChanged("Header");
                OnPropertyChanged("PositionSmallChange");
                OnPropertyChanged("PositionStringFormat");
                OnPropertyChanged("IsPositionChangeable");

                EnforceValues();
            }
        }

        /// <summary>
        /// Runs only when the device is alive and the microscope is initialized. An out-of-range
        /// target is clamped into MinPosition to MaxPosition: with a range of 0 to 1, a target of
        /// 1.3 becomes 1 and -0.2 becomes 0. The corrected value is written as a string into both
        /// Position parameters that FindParameter returns for a last argument of false and true,
        /// and each is marked InternallyChanged. A parameter that is not found is skipped.
        /// </summary>
        private void EnforceValues()
        {
            if (IsAlive && DeviceManager.Instance.IsMicroscopeInitialized)
            {
                if (Position < Configuration.MinPosition || Position > Configuration.MaxPosition)
                {
                    double positionCorrected = Math.Max(Configuration.MinPosition, Math.Min(Position, Configuration.MaxPosition));
                    Parameter parameter = Device.FindParameter(Device.ComponentId, "Position", false);
                    if (parameter != null)
                    {
                        parameter.Value = PropertyConverter.GetInvariantStringFromDouble(positionCorrected);
                        parameter.Status = ParameterStatus.InternallyChanged;
                    }

                    Parameter actualParameter = Device.FindParameter(Device.ComponentId, "Position", true);
                    if (actualParameter != null)
                    {
                        actualParameter.Value = PropertyConverter.GetInvariantStringFromDouble(positionCorrected);
                        actualParameter.Status = ParameterStatus.InternallyChanged;
                    }
                }
            }
        }
    }
}
