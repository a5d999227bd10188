/*
 * Adapts the condenser focus axis for the screen. A speed magnitude and a high/low speed flag are
 * combined into the axis Speed, and the button step size is kept no smaller than the configured
 * step width. That floor is applied again whenever the device reports a new configuration. Because
 * either speed setter recomputes Speed from both stored values, they can be set in any order. The
 * light-path entry opens a dialog holding the focus control, with a text label and a specimen
 * icon.
 */
using System.ComponentModel;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// Represents the CondenserFocus view model
    /// </summary>
    [DeviceViewModel("MTBCondenserFocus")]
    public class CondenserFocusViewModel : AxisViewModel
    {
        #region Variables

        /// <summary>
        /// Static, so every instance of this view model shares one step size. Setting it through
        /// one instance changes it for all, but only the instance that was set raises
        /// PropertyChanged.
        /// </summary>
        private static double stepSize;

        private double speedMagnitude;

        private bool isHighSpeed;

        #endregion Variables

        #region Properties

        /// <summary>
        /// Gets or sets the device
        /// </summary>
        public CondenserFocus Device
        {
            get => (CondenserFocus)base.Device;

            set => base.Device = value;
        }

        /// <summary>
        /// Gets or sets the speed magnitude.
        /// </summary>
        /// <value>
        /// The speed magnitude.
        /// </value>
        public override double SpeedMagnitude
        {
            get => this.speedMagnitude;

            set
            {
                this.speedMagnitude = value;
                // Speed is the magnitude times 200 in high-speed mode, or times 20 otherwise. For
                // example, a magnitude of 0.5 gives 100 when fast and 10 when slow.
                Speed = this.speedMagnitude * (IsHighSpeed ? 200 : 20);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is high speed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is high speed; otherwise, <c>false</c>.
        /// </value>
        public override bool IsHighSpeed
        {
            get => this.isHighSpeed;

            set
            {
                this.isHighSpeed = value;
                // Uses the same formula as the SpeedMagnitude setter, so Speed always matches the
                // latest pair of values, whichever of the two was set last.
                Speed = this.speedMagnitude * (IsHighSpeed ? 200 : 20);
            }
        }

        /// <summary>
        /// Gets or sets the size of the step to be done if moving that axis with buttons.
        /// </summary>
        public double StepSize
        {
            get => stepSize;

            set
            {
                // Values below the configured step width are raised to it. With a step width of
                // 0.1, a request of 0.05 stores 0.1, while 0.25 is stored as given.
                if (value.LessThan(Configuration.StepWidth))
                {
                    stepSize = Configuration.StepWidth;
                }
                else
                {
                    stepSize = value;
                }
                // Raised on every assignment, even when the stored value ends up unchanged.
                OnPropertyChanged(nameof(StepSize));
            }
        }

        #endregion Properties

        #region DeviceViewModel

        /// <summary>
        /// Handles the Device's PropertyChanged event.
        /// </summary>
        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);
            // A replaced configuration may carry a larger step width. A step size now below it is
            // pulled up through the setter, which also notifies the view.
            if (e.PropertyName == "Configuration" && StepSize.LessThan(Configuration.StepWidth))
            {
                StepSize = Configuration.StepWidth;
            }
        }

        #endregion DeviceViewModel

        #region ViewModelBase

        /// <summary>
        /// Initializes the information for the light path buttons that are displayed in the Zenlelio Micro ribbon.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.OwnDialog;
            LightPathButtonInformation.NoIconText = "Condenser Focus";
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.FocusControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightSpecimen");
            LightPathButtonInformation.PopupHeadline = "Condenser Focus";
        }

        #endregion ViewModelBase
    }
}
