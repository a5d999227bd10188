/*
 * Exposes a motorized stage to the UI by reading and writing a Stage device and applying each
 * change. Position setters write the commanded target. SpeedMagnitude, Angle and IsHighSpeed are
 * turned into per-axis SpeedX and SpeedY by CalculateAxisSpeed, which scales them by the active
 * imaging device's image size. Continual speed is shown in percent. It is converted through
 * continualSpeedFactorUnitToPercent, which is recomputed whenever the device or its Configuration
 * changes. Both calibrations are toggles: a call starts a function, a second call cancels it, and
 * the Completed handler clears the field so the next call starts a new run.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
  using System;
  using System.ComponentModel;
  using Zenlelio.Micro.Devices.ViewModels;
  using Zenlelio.Micro.Reflection;
  using Rect = System.Windows.Rect;

    /// <summary>
    /// Represents the StageViewModel class. This class provides positioning X and Y to a Microscope stage device
    /// </summary>
    [DeviceViewModel("MTBStage")]
    public class StageViewModel : SubsettableDeviceViewModel
    {
        /// <summary>
        /// minimum magnification dependent speed x.
        /// </summary>
        private const double MinimumMagnificationDependentSpeedX = 100;

        /// <summary>
        /// minimum magnification dependent speed y.
        /// </summary>
        private const double MinimumMagnificationDependentSpeedY = 100;

        /// <summary>
        /// The speed magnitude.
        /// </summary>
        private double speedMagnitude;

        /// <summary>
        /// The angle.
        /// </summary>
        private double angle;

        /// <summary>
        /// A value indicating whether high speed is enabled.
        /// </summary>
        private bool isHighSpeed;

        /// <summary>
        /// The auto calibration function.
        /// </summary>
        private HardwareFunction autoCalibrationFunction;

        /// <summary>
        /// The manual calibration function.
        /// </summary>
        private HardwareFunction manualCalibrationFunction;

        /// <summary>
        /// factor for continual speed unit in %.
        /// </summary>
        private double continualSpeedFactorUnitToPercent;

        /// <summary>
        /// Gets or sets the underlying Stage device
        /// </summary>
        public new Stage Device
        {
            get
            {
                return (Stage)base.Device;
            }

            set
            {
                base.Device = value;
            }
        }

        /// <summary>
        /// Gets the underlying Stage configuration.
        /// </summary>
        public StageConfiguration Configuration
        {
            get
            {
                // Dereferences Device without a null check, so a device must be set before this is
                // read. MinContinualSpeed and MaxContinualSpeed guard against a null device, but
                // this property does not.
                return this.Device.Configuration;
            }
        }

        /// <summary>
        /// Gets the Header for this ViewModel
        /// </summary>
        public override string Header
        {
            get
            {
                // The stage supplies an empty header.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the ToolTip for this ViewModel
        /// </summary>
        public override string ToolTip
        {
            get
            {
                return Localizer.Instance.GetGroupedString("StageControl", "StageToolTip", "Stage");
            }
        }

        /// <summary>
        /// Gets or sets the speed magnitude. Either SpeedMagnitude or SpeedX and SpeedY
        /// properties should be used to control the stage.
        /// </summary>
        public double SpeedMagnitude
        {
            get
            {
                return this.speedMagnitude;
            }

            set
            {
                // Only a real change recomputes the axis speeds, so rebinding the same value sends
                // no new speeds to the device.
                if (value != this.speedMagnitude)
                {
                    this.speedMagnitude = value;
                    // CalculateAxisSpeed assigns through the SpeedX and SpeedY setters, and each
                    // of those applies the device only if its own value changed.
                    this.CalculateAxisSpeed();
                }
            }
        }

        /// <summary>
        /// Gets or sets the angle. Either SpeedMagnitude and Angle or SpeedX and SpeedY
        /// properties should be used to control the stage.
        /// </summary>
        public double Angle
        {
            get
            {
                return this.angle;
            }

            set
            {
                if (value != this.angle)
                {
                    this.angle = value;
                    // Same as SpeedMagnitude: the angle takes effect only through the recomputed
                    // axis speeds.
                    this.CalculateAxisSpeed();
                }
            }
        }

        /// <summary>
        /// Gets or sets the X axis position of the microscope stage
        /// </summary>
        public double PositionX
        {
            get
            {
                return this.Device.PositionX;
            }

            set
            {
                // Compares with the commanded position, not ActualPositionX, so writing the
                // current target again does nothing even while the stage is still moving.
                if (this.Device.PositionX != value)
                {
                    this.Device.PositionX = value;
                    // The device property is written first so that the apply acts on the new
                    // target.
                    this.ApplyDevice();
                }
            }
        }

        /// <summary>
        /// Gets the physical X axis position of the microscope stage
        /// </summary>
        public double ActualPositionX
        {
            get
            {
                // Read-only physical position, which can differ from PositionX while a move is
                // under way.
                return this.Device.ActualPositionX;
            }
        }

        /// <summary>
        /// Gets or sets the Y axis position of the microscope stage
        /// </summary>
        public double PositionY
        {
            get
            {
                return this.Device.PositionY;
            }

            set
            {
                if (this.Device.PositionY != value)
                {
                    this.Device.PositionY = value;
                    this.ApplyDevice();
                }
            }
        }

        /// <summary>
        /// Gets the physical Y axis position of the microscope stage
        /// </summary>
        public double ActualPositionY
        {
            get
            {
                return this.Device.ActualPositionY;
            }
        }

        /// <summary>
        /// Gets or sets the X axis speed of the microscope stage
        /// </summary>
        public double SpeedX
        {
            get
            {
                return this.Device.SpeedX;
            }

            set
            {
                if (this.Device.SpeedX != value)
                {
                    this.Device.SpeedX = value;
                    // Speed changes call ApplyDevice(true), while position changes use the
                    // parameterless overload.
                    this.ApplyDevice(true);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Y axis speed of the microscope stage
        /// </summary>
        public double SpeedY
        {
            get
            {
                return this.Device.SpeedY;
            }

            set
            {
                if (this.Device.SpeedY != value)
                {
                    this.Device.SpeedY = value;
                    this.ApplyDevice(true);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether high speed is enabled.
        /// Either IsHighSpeed and SpeedMagnitude or SpeedX and SpeedY
        /// properties should be used to control the stage.
        /// </summary>
        public bool IsHighSpeed
        {
            get
            {
                return this.isHighSpeed;
            }

            set
            {
                // There is no change check, so every assignment, even of the same value,
                // recomputes and may reapply the axis speeds.
                this.isHighSpeed = value;
                this.CalculateAxisSpeed();
            }
        }

        /// <summary>
        /// Gets or sets the Speed if (X, Y) moves in circle
        /// </summary>
        public double ContinualSpeed
        {
            get
            {
                // When both axes are configured in "%", device values are already percent and are
                // returned as they are. In either case the larger of the two axes is reported.
                if (this.Device.Configuration.ContinualSpeedUnitX == "%" && this.Device.Configuration.ContinualSpeedUnitY == "%")
                {
                    return Math.Max(this.Device.ActualContinualSpeedX, this.Device.ActualContinualSpeedY);
                }

                // convert units from µm/s to percent (depending on the configured min/max values)
                return Math.Max(this.Device.ActualContinualSpeedX, this.Device.ActualContinualSpeedY) * this.continualSpeedFactorUnitToPercent;
            }

            set
            {
                // convert units from percent to µm/s or % (depending on configuration and device configuration)
                if (this.Device.Configuration.ContinualSpeedUnitX == "%" && this.Device.Configuration.ContinualSpeedUnitY == "%")
                {
                    // Percent mode: the same value goes to both axes unchanged.
                    this.Device.ContinualSpeedX = value;
                    this.Device.ContinualSpeedY = value;
                }
                else
                {
                    // Other units: divides by the percent factor. For example, with a factor of
                    // 0.01, 50 % becomes 5000 on both axes. Both axes get the same absolute value,
                    // so 100 % means the smaller axis maximum.
                    this.Device.ContinualSpeedX = value * (1.0 / this.continualSpeedFactorUnitToPercent);
                    this.Device.ContinualSpeedY = value * (1.0 / this.continualSpeedFactorUnitToPercent);
                }

                // Applied once, after both axes have been written.
                this.ApplyDevice(true);
            }
        }

        /// <summary>
        /// Gets the minimum Continual Speed
        /// </summary>
        public double MinContinualSpeed
        {
            get
            {
                // With no device there is no range, so 0 is returned as the bound.
                if (this.Device == null)
                {
                    return 0;
                }

                // Unknown units or a zero maximum return 0 before the percent conversion below,
                // which would otherwise divide by zero.
                if (this.Device.Configuration.ContinualSpeedUnitX == null || this.Device.Configuration.ContinualSpeedUnitY == null || Math.Min(this.Device.Configuration.MaxContinualSpeedX, this.Device.Configuration.MaxContinualSpeedY) == 0)
                {
                    return 0d;
                }

                // The larger minimum is taken so that the lower bound is valid for both axes. In
                // other units the result is converted to percent: minima 100 and 50 with maxima
                // 20000 and 10000 give 100 / 10000 * 100 = 1 %.
                if (this.Device.Configuration.ContinualSpeedUnitX == "%" && this.Device.Configuration.ContinualSpeedUnitY == "%")
                {
                    return Math.Max(this.Device.Configuration.MinContinualSpeedX, this.Device.Configuration.MinContinualSpeedY);
                }

                // convert units from µm/s to percent (depending on the configured min/max values)
                return Math.Max(this.Device.Configuration.MinContinualSpeedX, this.Device.Configuration.MinContinualSpeedY) / Math.Min(this.Device.Configuration.MaxContinualSpeedX, this.Device.Configuration.MaxContinualSpeedY) * 100;
            }
        }

        /// <summary>
        /// Gets the maximum Continual Speed
        /// </summary>
        public double MaxContinualSpeed
        {
            get
            {
                if (this.Device == null)
                {
                    return 0;
                }

                if (this.Device.Configuration.ContinualSpeedUnitX == null || this.Device.Configuration.ContinualSpeedUnitY == null)
                {
                    return 0d;
                }

                // Percent mode uses the smaller maximum so that the upper bound is valid for both
                // axes.
                if (this.Device.Configuration.ContinualSpeedUnitX == "%" && this.Device.Configuration.ContinualSpeedUnitY == "%")
                {
                    return Math.Min(this.Device.Configuration.MaxContinualSpeedX, this.Device.Configuration.MaxContinualSpeedY);
                }

                // In absolute units the setter maps 100 % to the smaller axis maximum, so the
                // range ends at 100.
                return 100;
            }
        }

        /// <summary>
        /// Gets the unit of continual speed
        /// </summary>
        public string ContinualSpeedUnit
        {
            get
            {
                // Returns a composite format string rather than a bare unit, so a speed is shown
                // as a whole-number percent.
                return "{0:0} %";
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the x axis is precise.
        /// </summary>
        public bool IsPreciseX
        {
            get
            {
                return this.Device.IsPreciseX;
            }

            set
            {
                // currently the precise mode is unavailable
                this.Device.IsPreciseX = true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the y axis is precise.
        /// </summary>
        public bool IsPreciseY
        {
            get
            {
                return this.Device.IsPreciseY;
            }

            set
            {
                // currently the precise mode is unavailable
                this.Device.IsPreciseY = true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether there is a stage in the microscope and it can 
        /// be controlled.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                // Evaluated in order. A missing device disables the control first. After that the
                // control is enabled if the device manager is a HardwareSetting or if motorization
                // is Forced or Engine. Every other motorization mode disables it.
                return 
                    this.Device != null && 
                    (this.Device.DeviceManagerObject is Zenlelio.Micro.Devices.HardwareSetting || 
                        this.Device.Configuration.Motorization == Zenlelio.Micro.Devices.DeviceConfiguration.MotorizationMode.Forced || 
                        this.Device.Configuration.Motorization == Zenlelio.Micro.Devices.DeviceConfiguration.MotorizationMode.Engine);
            }
        }

        /// <summary>
        /// Stop all movements of the stage
        /// </summary>
        public void StopStage()
        {
            // Stops all movement on the device directly; the view-model speed fields are left
            // unchanged.
            this.Device.Stop();
        }

        /// <summary>
        /// Starts the stage automatic calibration.
        /// </summary>
        public void StartStageAutoCalibration()
        {
            // A null field means no run is active. The field is cleared only by
            // AutoCalibrationFunction_Completed, so while a run is in progress every call takes
            // the cancel branch.
            if (this.autoCalibrationFunction == null)
            {
                this.autoCalibrationFunction = this.Device.AutoCalibrate();

                this.autoCalibrationFunction.Name = Localizer.Instance.GetString("StageControl_AutoCalibrationFunctionName", "Stage Calibration");
                // The handler is attached before ExecuteAsync, so it is in place before the
                // function can complete.
                this.autoCalibrationFunction.Completed += new EventHandler<FunctionCompletedEventArgs>(this.AutoCalibrationFunction_Completed);
                this.autoCalibrationFunction.ExecuteAsync();
            }
            else
            {
                // Cancel leaves the field set; the field becomes null only when Completed fires.
                this.autoCalibrationFunction.Cancel();
            }
        }

        /// <summary>
        /// Start the Manual calibration. You need to select three reference positions
        /// on the specimen.
        /// </summary>
        public void StartStageManualCalibration() 
        {
            if (this.manualCalibrationFunction == null)
            {
                // Same toggle as auto calibration, but the function gets no display name.
                this.manualCalibrationFunction = this.Device.ManuallyCalibrate();
                this.manualCalibrationFunction.Completed += new EventHandler<FunctionCompletedEventArgs>(this.ManualCalibrationFunction_Completed);
                this.manualCalibrationFunction.ExecuteAsync();
            }
            else
            {
                this.manualCalibrationFunction.Cancel();
            }
        }

        /// <summary>
        /// Prepares the LightPathButton information.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            this.LightPathButtonInformation.AdvancedModeVisibility = System.Windows.Visibility.Visible;
            this.LightPathButtonInformation.ShowIVDDWarningMessage = true;
            // Shows the stage as a toolbar entry, with advanced mode visible and the IVDD warning
            // enabled.
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Toolbar;
            this.LightPathButtonInformation.NoIconText = Localizer.Instance.GetGroupedString("StageControl", "Stage", "Stage");
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.StageControl";
            this.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightSpecimen");
            this.LightPathButtonInformation.PopupHeadline = Localizer.Instance.GetGroupedString("StageControl", "Stage", "Stage");
        }

        /// <summary>
        /// When the Device changes, this method will be invoked
        /// </summary>
        protected override void OnDeviceChanged()
        {
            // After the base update, the percent factor is recomputed before anything reads
            // ContinualSpeed for the new device, because both its getter and setter use the
            // factor.
            base.OnDeviceChanged();

            this.SetContinualUnitConversionFactors();

            // These derived properties have no backing fields, so bindings have to be told to read
            // them again when the device changes.
            base.OnPropertyChanged("IsEnabled");
            base.OnPropertyChanged("MinContinualSpeed");
            base.OnPropertyChanged("MaxContinualSpeed");
            base.OnPropertyChanged("ContinualSpeedUnit");
        }

        /// <summary>
        /// Invoked when the device property changed.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The property changed event arguments</param>
        protected override void Device_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);

            // A new Configuration can change units and maxima, so it gets the same refresh as a
            // device change.
            if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
            {
                this.SetContinualUnitConversionFactors();

                base.OnPropertyChanged("IsEnabled");
                base.OnPropertyChanged("MinContinualSpeed");
                base.OnPropertyChanged("MaxContinualSpeed");
                base.OnPropertyChanged("ContinualSpeedUnit");
            }
            else if (e.PropertyName.Equals("DeviceManagerObject", StringComparison.Ordinal))
            {
                // The manager object affects only IsEnabled.
                base.OnPropertyChanged("IsEnabled");
            }
            else if (e.PropertyName.Contains("ContinualSpeed"))
            {
                base.OnPropertyChanged("ContinualSpeed");
            }
        }

        /// <summary>
        /// Fill the subsettableParameters
        /// </summary>
        protected override void FillSubsettableParameters()
        {
            // Base entries are filled first. Without a device or configuration the method returns
            // early, and CompleteFillSubsettableParameters is not reached.
            base.FillSubsettableParameters();

            if (this.Device == null || this.Configuration == null)
            {
                return;
            }

            // x axis
            if (this.Configuration.XAxis != null && this.Configuration.XAxis.IsAvailable)
            {
                // An axis gets an entry only if it is configured and available and a parameter
                // group exists for its component id; otherwise it is left out.
                var collection = this.Device.TargetParameterGroup.Find(Zenlelio.Micro.Devices.ComponentIds.StageAxisX);

                if (collection != null)
                {
                    SubsettableParameters["X axis"] = new ParametersSubset(collection);
                }
            }

            // y axis
            if (this.Configuration.YAxis != null && this.Configuration.YAxis.IsAvailable)
            {
                var collection = this.Device.TargetParameterGroup.Find(Zenlelio.Micro.Devices.ComponentIds.StageAxisY);

                if (collection != null)
                {
                    this.SubsettableParameters["Y axis"] = new ParametersSubset(collection);
                }
            }
            
            // Called once, after both axis entries have been considered.
            CompleteFillSubsettableParameters();
        }

        /// <summary>
        /// Calculate axis speed in X and Y.
        /// </summary>
        private void CalculateAxisSpeed()
        {
            // The angle is in degrees. X uses sine and Y uses negative cosine, so 0° drives only
            // Y, with a negative speed, and 90° drives only X. Low speed scales the result by 0.2.
            // For example, angle 0, magnitude 0.5, low speed and a Y base of 1000 give SpeedY =
            // -Round(1 * 0.5 * 1000 * 0.2) = -100. Math.Round uses banker's rounding here.
            SpeedX = Math.Round(Math.Sin(this.angle * (Math.PI / 180)) * this.speedMagnitude * this.GetMagnificationDependentSpeedX() * (this.IsHighSpeed ? 1.0 : 0.2));
            SpeedY = -Math.Round(Math.Cos(this.angle * (Math.PI / 180)) * this.speedMagnitude * this.GetMagnificationDependentSpeedY() * (this.IsHighSpeed ? 1.0 : 0.2));
        }

        /// <summary>
        /// Auto calibration function completed handler
        /// </summary>
        /// <param name="sender">sender parameter</param>
        /// <param name="e">argument object</param>
        private void AutoCalibrationFunction_Completed(object sender, FunctionCompletedEventArgs e)
        {
            // The handler is detached and the field cleared, so the next StartStageAutoCalibration
            // creates a new run instead of cancelling.
            this.autoCalibrationFunction.Completed -= new EventHandler<FunctionCompletedEventArgs>(this.AutoCalibrationFunction_Completed);            
            this.autoCalibrationFunction = null;            
        }

        /// <summary>
        /// Manual calibration function completed handler
        /// </summary>
        /// <param name="sender">sender parameter</param>
        /// <param name="e">argument object</param>
        private void ManualCalibrationFunction_Completed(object sender, FunctionCompletedEventArgs e)
        {
            // Same reset as for auto calibration, so the manual toggle starts a new run on its
            // next call.
            this.manualCalibrationFunction.Completed -= new EventHandler<FunctionCompletedEventArgs>(this.ManualCalibrationFunction_Completed);
            this.manualCalibrationFunction = null;            
        }
     
        /// <summary>
        /// Gets the magnification dependent speed in X from the scaled image width of the active imaging device
        /// </summary>
        /// <returns>
        /// Scaled width of the image in µm, limited by the configured continual speed range
        /// </returns>
        private double GetMagnificationDependentSpeedX()
        {
            // Checks Microscope.Instance but then reads AcquisitionDeviceManager.Instance. The
            // image width is used as a speed only when the X unit is "µm/s", so a full-magnitude
            // high-speed move covers about one image width per second. The width is clamped to the
            // configured range: a width of 350 with a range of 10–20000 gives 350, and a width of
            // 50000 gives 20000.
            if (Microscope.Instance != null
            && AcquisitionDeviceManager.Instance.ActiveImagingDevice != null)
            {
                Rect imageRect = AcquisitionDeviceManager.Instance.ActiveImagingDevice.ScaledImageRectangle;

                if (imageRect.Width > 0 && this.Configuration.ContinualSpeedUnitX == "µm/s")
                {
                    return Math.Max(this.Configuration.MinContinualSpeedX, (Math.Min(AcquisitionDeviceManager.Instance.ActiveImagingDevice.ScaledImageRectangle.Width, this.Configuration.MaxContinualSpeedX)));
                }
            }

            // Without a usable image or µm/s units, the speed falls back to 10 % of the maximum,
            // but never less than 100. A maximum of 20000 gives 2000, and a maximum of 500 gives
            // 100.
            return Math.Max(MinimumMagnificationDependentSpeedX, this.Configuration.MaxContinualSpeedX * 0.1);
        }

        /// <summary>
        /// Gets the magnification dependent speed in Y from the scaled image height of the active imaging device
        /// </summary>
        /// <returns>
        /// Scaled height of the image in µm, limited by the configured continual speed range
        /// </returns>
        private double GetMagnificationDependentSpeedY()
        {
            // Mirrors the X method, using the image height and the Y unit and range.
            if (Microscope.Instance != null
            && AcquisitionDeviceManager.Instance.ActiveImagingDevice != null)
            {
                Rect imageRect = AcquisitionDeviceManager.Instance.ActiveImagingDevice.ScaledImageRectangle;

                if (imageRect.Height > 0 && this.Configuration.ContinualSpeedUnitY == "µm/s")
                {
                    return Math.Max(this.Configuration.MinContinualSpeedY, (Math.Min(AcquisitionDeviceManager.Instance.ActiveImagingDevice.ScaledImageRectangle.Height, this.Configuration.MaxContinualSpeedY)));
                }
            }

            // Same fallback as X: 10 % of the Y maximum, with at least 100.
            return Math.Max(MinimumMagnificationDependentSpeedY, this.Configuration.MaxContinualSpeedY * 0.1);
        }

        /// <summary>
        /// Set Continual Unit Conversion Factors
        /// </summary>
        private void SetContinualUnitConversionFactors()
        {
            // A factor of 0 marks that there is no usable conversion.
            if (this.Device == null)
            {
                this.continualSpeedFactorUnitToPercent = 0;
                return;
            }

            // A zero maximum would make the division below divide by zero, so the factor is set to
            // 0 instead.
            if (Math.Min(this.Device.Configuration.MaxContinualSpeedX, this.Device.Configuration.MaxContinualSpeedY) == 0)
            {
                this.continualSpeedFactorUnitToPercent = 0;
                return;
            }

            // Percent per unit of the smaller axis maximum. Maxima of 20000 and 10000 give 100 /
            // 10000 = 0.01, so an actual speed of 5000 is shown as 50 %.
            this.continualSpeedFactorUnitToPercent = 100 / Math.Min(this.Device.Configuration.MaxContinualSpeedX, this.Device.Configuration.MaxContinualSpeedY);
        }
    }
}
