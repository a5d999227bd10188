/*
 * Adds focus-drive specifics to the axis view-model. Speed is recomputed from a speed magnitude,
 * the device's depth-of-field dependent speed and a high-speed factor whenever either setting
 * changes. A step size for stepwise moves is kept no smaller than the configured step width. The
 * step size lives in a static field shared by all instances, and a configuration change raises it
 * when it falls below the new step width. The light-path button is a spinner with a localised
 * label and headline.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Scripting;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// A view-model implementation for the Focus device.
    /// </summary>
    [DeviceViewModel(MicroDeviceTypeValues.MTBFocus)]
    public class FocusViewModel : AxisViewModel
    {
        #region Private members

        /// <summary>
        /// Static, so it is shared by every FocusViewModel instance, and a step size chosen in one
        /// view applies to all of them.
        /// </summary>
        private static double stepSize;
        /// <summary>
        /// Both feed the Speed formula; each setter recomputes Speed only when its own value
        /// actually changes.
        /// </summary>
        private double speedMagnitude;
        private bool isHighSpeed;

        #endregion Private members

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FocusViewModel"/> class.
        /// </summary>
        public FocusViewModel()
        {
        }

        #endregion Constructor

        #region Public properties

        /// <summary>
        /// Gets or sets the Focus device.
        /// </summary>
        /// <value>The device.</value>
        public new Focus Device
        {
            get
            {
                return (Focus)base.Device;
            }

            set
            {
                base.Device = value;
            }
        }

        /// <summary>
        /// Gets the configuration of the device.
        /// </summary>
        public FocusConfiguration Configuration
        {
            get { return this.Device.Configuration; }
        }

        public override string ToolTip
        {
            get
            {
                // Looked up through the localizer in the FocusControl group on every read.
                return Localizer.Instance.GetGroupedString("FocusControl", "FocusToolTip", "Focus");
            }
        }

        /// <summary>
        /// Gets or sets the speed magnitude.
        /// </summary>
        public override double SpeedMagnitude
        {
            get { return this.speedMagnitude; }
            set 
            {
                if (value != this.speedMagnitude)
                {
                    this.speedMagnitude = value;
                    // Speed is the magnitude times the depth-of-field speed times 100 in high
                    // speed, otherwise times 10; e.g. magnitude 0.5 and depth-of-field speed 2
                    // give 100 in high speed or 10 normally.
                    this.Speed = this.speedMagnitude * this.Device.DepthOfFieldDependentSpeed * (this.IsHighSpeed ? 100 : 10);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the state of the high speed is unlocked (true) or locked (false).
        /// </summary>
        public override bool IsHighSpeed
        {
            get { return this.isHighSpeed; }
            set 
            {
                if (value != this.isHighSpeed)
                {
                    this.isHighSpeed = value;
                    // Same formula as in SpeedMagnitude, reading the new flag through IsHighSpeed.
                    this.Speed = this.speedMagnitude * this.Device.DepthOfFieldDependentSpeed * (this.IsHighSpeed ? 100 : 10);
                }
            }
        }

        /// <summary>
        /// Gets or sets the step size used for step-wise movement with certain repeat buttons.
        /// </summary>
        public double StepSize
        {
            get
            {
                return stepSize;
            }

            set
            {
                // Lower bound only: with a step width of 0.1, a requested 0.05 becomes 0.1 while
                // 0.25 is kept; there is no upper limit.
                if (DoubleUtility.LessThan(value, this.Configuration.StepWidth))
                {
                    stepSize = this.Configuration.StepWidth;
                }
                else
                {
                    stepSize = value;
                }

                // Raised on every set, even when the stored value does not change.
                this.OnPropertyChanged("StepSize");
            }
        }

        #endregion Public properties

        #region Protected methods

        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);

            // Only a configuration change can raise the minimum; the step size is lifted to the
            // new step width but never lowered here.
            if (e.PropertyName == "Configuration" && DoubleUtility.LessThan(this.StepSize, this.Configuration.StepWidth))
            {
                this.StepSize = this.Configuration.StepWidth;
            }
        }

        protected override void InitializeLightPathButtonInformation()
        {
            this.LightPathButtonInformation.AdvancedModeVisibility = Visibility.Visible;
            this.LightPathButtonInformation.ShowIVDDWarningMessage = true;
            // Spinner button with advanced mode visible and the IVDD warning flag set; its text
            // label comes from the localizer.
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Spinner;
            this.LightPathButtonInformation.NoIconText = 
                Localizer.Instance.GetGroupedString("FocusControl", "Focus", "Focus");
            this.LightPathButtonInformation.ControlSource =
                "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.FocusControl";
            this.LightPathButtonInformation.AddIconSource(
                "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightSpecimen");
            // Takes the headline from the overridable GetPopupHeadline rather than a literal, so
            // an override in a subclass changes it too.
            this.LightPathButtonInformation.PopupHeadline = GetPopupHeadline();
        }

        protected override string GetPopupHeadline()
        {
            return Localizer.Instance.GetGroupedString("FocusControl", "Focus", "Focus");
        }

        #endregion Protected methods
    }
}
