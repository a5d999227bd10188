/*
 * Drives the confocal unit's spinning disk from the light-path panel. The button header shows the
 * actual speed or "Off", and the view model lets the user switch rotation and auto-sync, set the
 * exposure and run a sync command. Changed settings are written to the device and applied with
 * ApplyDevice(true), while the sync command applies with false. Exposure is also offered on a
 * base-2 log scale and clamped to the configured range when written back. Device property changes
 * are passed on as changes of the header and the relative exposure properties that are derived
 * from them.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Windows.Input;
    using Zenlelio.Micro.Localization;
    using Devices.ViewModels;
    using Reflection;
    using Resources.Icons;

    [DeviceViewModel("MTBCSUDiskSpeed")]
    public class YokogawaCSUSpinningDiskViewModel : LightPathDeviceViewModel
    {
        /// <summary>
        /// Created once in the constructor. It can always execute, and running it calls
        /// SyncCommandExecuted.
        /// </summary>
        private RelayCommand syncCommand;

        public YokogawaCSUSpinningDiskViewModel()
        {
            this.syncCommand = new RelayCommand(c => this.SyncCommandExecuted(), c => this.SyncCommandCanExecute());
        }

        public ICommand SyncCommand
        {
            get { return this.syncCommand; }
        }

        /// <summary>
        /// Typed view of base.Device; the cast throws if a device of another type was assigned.
        /// </summary>
        public new YokogawaCSUSpinningDisk Device
        {
            get { return (YokogawaCSUSpinningDisk)base.Device; }
            set { base.Device = value; }
        }

        public new SpinningDiskConfiguration Configuration
        {
            // Null while no device is attached; IsMotorized checks for that before reading the
            // motorization mode.
            get { return this.Device != null ? this.Device.Configuration : null; }
        }

        /// <summary>
        /// Gets the header for the PathOfLight.
        /// </summary>
        public override string Header
        {
            get
            {
                if (this.Device == null)
                {
                    return string.Empty;
                }

                // "Off" takes precedence over any speed. Otherwise the speed is formatted with no
                // decimals by the default pattern, so 4998.6 reads as "4999 rpm".
                if (this.Device.ActualIsRotationOff)
                {
                    return Localizer.Instance.GetString("YokogawaCSUSpinningDiskControl_LightPath_Header_Off", "Off");
                }

                return Localizer.Instance.GetStringFormat("YokogawaCSUSpinningDiskControl_LightPath_Header_RPM", "{0:0} rpm", this.Device.ActualRotationSpeed);
            }
        }

        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        public override string ToolTip
        {
            get { return Localizer.Instance.GetString("YokogawaCSUSpinningDiskControl_LightPath_ToopTip", "Spinning Disk"); }
        }

        /// <summary>
        /// Gets the value indicating whether the device is motorized.
        /// </summary>
        public bool IsMotorized
        {
            get
            {
                if (this.Configuration == null)
                {
                    return false;
                }

                // Only MotorRequired counts as motorized; any other mode, or no configuration,
                // gives false.
                return this.Configuration.Motorization == DeviceConfiguration.MotorizationMode.MotorRequired;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the disk is off.
        /// </summary>
        public bool IsRotationOff
        {
            // IsRotationOff and ActualIsRotationOff read two separate device properties, and only
            // this one can be set.
            get { return base.Device != null && this.Device.IsRotationOff; }
            set
            {
                // The device is written only on a real change, so binding the same value again
                // does not call ApplyDevice.
                if (this.Device != null && this.Device.IsRotationOff != value)
                {
                    this.Device.IsRotationOff = value;
                    this.ApplyDevice(true);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the disk rotation is actually off.
        /// </summary>
        public bool ActualIsRotationOff
        {
            get { return base.Device != null && this.Device.ActualIsRotationOff; }
        }

        /// <summary>
        /// Gets the current rotation state of the device
        /// </summary>
        public double ActualRotationSpeed
        {
            get
            {
                // 0.0 when no device is attached. The header never shows it, because the header
                // returns empty text first.
                if (this.Device == null)
                {
                    return 0.0;
                }

                return this.Device.ActualRotationSpeed;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the disk is synced automatically.
        /// </summary>
        public bool IsAutoSync
        {
            get { return base.Device != null && this.Device.IsAutoSync; }
            set
            {
                // Same pattern as IsRotationOff: write only on change, then apply with true.
                if (this.Device != null && this.Device.IsAutoSync != value)
                {
                    this.Device.IsAutoSync = value;
                    this.ApplyDevice(true);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the device is synced automatically at the moment.
        /// </summary>
        public bool ActualIsAutoSync
        {
            get { return base.Device != null && this.Device.ActualIsAutoSync; }
        }

        /// <summary>
        /// Gets or sets the exposure time in [ms] as exponent of base 2.
        /// </summary>
        public double ExposureTimeRelative
        {
            get
            {
                // The logarithm of zero or a negative time is undefined, so such values map to 0.
                // Examples: 8 ms gives 3 and 0.5 ms gives -1.
                if (this.ExposureTime <= 0.0)
                {
                    return 0.0;
                }

                return Math.Log(this.ExposureTime, 2.0);
            }

            set
            {
                // Trace: 5.3 → 2^5.3 ≈ 39.4 → rounded to 39 → clamped to the configured minimum
                // and maximum → 39 when it lies within them. Rounding comes before clamping, so a
                // limit that is not a whole number passes through unrounded.
                double exposure = Math.Pow(2.0, value);
                double exposureRounded = Math.Round(exposure, 0);
                exposureRounded = Math.Max(exposureRounded, this.Configuration.MinExposureTime);
                exposureRounded = Math.Min(exposureRounded, this.Configuration.MaxExposureTime);
                // This goes through the ExposureTime setter, so the device is written only when
                // the clamped value differs from the current one.
                this.ExposureTime = exposureRounded;
            }
        }

        /// <summary>
        /// Gets the actual exposure time in [ms] as exponent of base 2.
        /// </summary>
        public double ActualExposureTimeRelative
        {
            get
            {
                // Same guard as ExposureTimeRelative: zero or a negative actual time reads as 0
                // and not as a logarithm.
                if (this.ActualExposureTime <= 0.0)
                {
                    return 0.0;
                }

                double exposure = Math.Log(this.ActualExposureTime, 2.0);
                return exposure;
            }
        }

        /// <summary>
        /// Gets the minimum exposure time in [ms] as exponent of base 2.
        /// </summary>
        public double MinExposureTimeRelative
        {
            get
            {
                // The !(x > 0) test maps zero, negative and NaN limits to 0 before any logarithm
                // is taken.
                if (this.Device == null || !(this.Configuration.MinExposureTime > 0.0))
                {
                    return 0.0;
                }

                return Math.Log(this.Configuration.MinExposureTime, 2.0);
            }
        }

        /// <summary>
        /// Gets the maximum exposure time in [ms] as exponent of base 2.
        /// </summary>
        public double MaxExposureTimeRelative
        {
            get
            {
                if (this.Device == null || !(this.Configuration.MaxExposureTime > 0.0))
                {
                    // Same guard as the minimum, applied to the maximum exposure limit.
                    return 0.0;
                }

                return Math.Log(this.Configuration.MaxExposureTime, 2.0);
            }
        }

        /// <summary>
        /// Gets or sets the exposure time.
        /// </summary>
        public double ExposureTime
        {
            get { return this.Device != null ? this.Device.ExposureTime : 0.0; }
            set
            {
                // The new time is written only when it differs. It is applied with true only when
                // the configuration offers auto-sync; otherwise it is just set on the device.
                if (this.Device != null && this.Device.ExposureTime != value)
                {
                    this.Device.ExposureTime = value;

                    if (this.Configuration.IsAutoSyncAvailable)
                    {
                        this.ApplyDevice(true);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the actual exposure time.
        /// </summary>
        public double ActualExposureTime
        {
            get { return this.Device != null ? this.Device.ActualExposureTime : 0.0; }
        }

        /// <summary>
        /// Gets the current status of the disk
        /// </summary>
        public string ActualDiskStatus
        {
            get
            {
                // No device reads as Stopped. Any status other than the four listed falls through
                // to "Unknown".
                SpinningDiskStatus diskStatus = this.Device != null ? this.Device.ActualDiskStatus : SpinningDiskStatus.Stopped;

                switch (diskStatus)
                {
                    case SpinningDiskStatus.Stopped:
                        return Localizer.Instance.GetGroupedString("YokogawaCSUSpinningDiskControl", "DiskStatus_Stopped", "Stopped");

                    case SpinningDiskStatus.Stopping:
                        return Localizer.Instance.GetGroupedString("YokogawaCSUSpinningDiskControl", "DiskStatus_Stopping", "Stopping");

                    case SpinningDiskStatus.Syncing:
                        return Localizer.Instance.GetGroupedString("YokogawaCSUSpinningDiskControl", "DiskStatus_Syncing", "Syncing");

                    case SpinningDiskStatus.Synced:
                        return Localizer.Instance.GetGroupedString("YokogawaCSUSpinningDiskControl", "DiskStatus_Synced", "Synced");

                    default:
                        return Localizer.Instance.GetGroupedString("YokogawaCSUSpinningDiskControl", "DiskStatus_Unknown", "Unknown");
                }
            }
        }

        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);

            // The header and the relative exposures are derived values, so changes to their
            // sources are raised again under the derived names. Other properties get only the base
            // handling.
            if (e.PropertyName.Equals("ActualRotationSpeed", StringComparison.Ordinal) || e.PropertyName.Equals("ActualIsRotationOff", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("Header");
            }
            else if (e.PropertyName.Equals("ActualExposureTime", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("ActualExposureTimeRelative");
            }
            else if (e.PropertyName.Equals("ExposureTime", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("ExposureTimeRelative");
            }
        }

        protected override void InitializeLightPathButtonInformation()
        {
            // The base setup is not called; the popup hosts the spinning-disk control with its own
            // icon and localized headline.
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.IndividualPopup;
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.SpinningDiskControl";
            this.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightYokogawaDisk");
            this.LightPathButtonInformation.PopupHeadline = Localizer.Instance.GetString("YokogawaCSUSpinningDiskControl_Popup_Headline", "CSU Spinning Disk");
        }

        private bool SyncCommandCanExecute()
        {
            return true;
        }

        private void SyncCommandExecuted()
        {
            // Applies with false, unlike the property setters, which apply with true.
            this.ApplyDevice(false);
        }
    }
}
