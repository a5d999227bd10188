/*
 * Acquisition step for alignment calibration, in which the user places the reflection axis within
 * the current camera frame. The position, its bounds and the warning flag are read directly from
 * the wizard core. Core change notifications are turned into notifications for these step
 * properties so bound controls refresh. Raster activation and graphics are switched on when the
 * step begins and off when its data is deleted, and a command centers the axis through the
 * graphics handler.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

using Zenlelio.Micro.Acquisition.Wizards;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Class for the alignment calibration step of the VivaTome wizard.
    /// </summary>
    public class VivaTomeAlignmentCalibrationStep : VivaTomeImageAcquisitionStep
    {
        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="VivaTomeAlignmentCalibrationStep"/> class.
        /// </summary>
        /// <param name="parentWizard">
        /// The <see cref="VivaTomeCalibrationWizard"/> to use as parent.
        /// </param>
        /// <param name="control">
        /// The control to use for the user interface.
        /// </param>
        /// <param name="title">
        /// The step title
        /// </param>
        public VivaTomeAlignmentCalibrationStep(WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title, VivaTomeCalibrationWizardStep.AlignmentCalibration)
        {
            // Taken from the parent wizard once; a null handler fails construction because the
            // command and the on/off toggles all use it.
            this.graphicsHandler = this.VivaTomeWizardBase.GraphicsHandler;

            if (this.graphicsHandler == null)
            {
                throw new ArgumentException("Graphics handler core not set.", "parentWizard");
            }

            // The command parameter is ignored, so executing the command always centers the axis.
            this.centerReflectionAxisCommand = new RelayCommand((param) => this.CenterReflectionAxisCommandHandler());
        }
        #endregion constructors

        #region properties
        /// <summary>
        /// Gets a small change to use in the user interface.
        /// </summary>
        /// <value>A small change.</value>
        public static int ReflectionAxisPositionSmallChange
        {
            // A constant fine step that does not depend on any zoom; it pairs with the large
            // change of 5 below.
            get
            {
                // We don't need zooming here.
                return 1;
            }
        }

        /// <summary>
        /// Gets a large change to use in the user interface.
        /// </summary>
        /// <value>A large change.</value>
        public static int ReflectionAxisPositionLargeChange
        {
            get
            {
                // We don't need zooming here.
                return 5;
            }
        }

        /// <summary>
        /// Gets the name of this Step
        /// </summary>
        public override string Name
        {
            get { return "VivaTomeAlignmentCalibrationStep"; }
        }

        /// <summary>
        /// Gets the center mirror position command.
        /// </summary>
        /// <value>The center mirror position command.</value>
        public ICommand CenterReflectionAxisCommand
        {
            get { return this.centerReflectionAxisCommand; }
        }

        /// <summary>
        /// Gets the minimal center mirror position.
        /// </summary>
        /// <value>The minimal center mirror position.</value>
        public int MinimalReflectionAxisPosition
        {
            // The bounds come from the frame's edges with the fractional part truncated toward
            // zero, so a frame with Left 10.7 and Right 650.4 gives the range 10 to 650.
            get { return (int)VivaTomeWizardCore.CurrentCameraFrame.Left; }
        }

        /// <summary>
        /// Gets the maximal center mirror position.
        /// </summary>
        /// <value>The maximal center mirror position.</value>
        public int MaximalReflectionAxisPosition
        {
            get { return (int)VivaTomeWizardCore.CurrentCameraFrame.Right; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is warning shown.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is warning shown; otherwise, <c>false</c>.
        /// </value>
        public bool IsWarningShown
        {
            get
            {
                // Mirrors the core's check of the current center line position; its changes are
                // announced on the CenterLinePosition and CurrentCameraFrame notifications handled
                // below.
                return this.VivaTomeWizardCore.IsCenterLinePositionInvalid;
            }
        }

        /// <summary>
        /// Gets or sets the center mirror position.
        /// </summary>
        /// <value>The center mirror position.</value>
        public int ReflectionAxisPosition
        {
            get
            {
                // The core's position is truncated to an int on read, and writes pass whole
                // numbers, so through this property the axis only takes whole-unit positions.
                return (int)this.VivaTomeWizardCore.CenterLinePosition;
            }
            set
            {
                this.VivaTomeWizardCore.CenterLinePosition = value;
            }
        }
		#endregion
        #region methods
        /// <summary>
        /// Prepares the work done for the step
        /// </summary>
        /// <param name="stepOptions">
        /// An instance of the class <see cref="WizardStepOptions"/> that contains non-specific step initialization information.
        /// </param> 
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            base.BeginStepCore(stepOptions);

            // Switched on here and off in DeleteStepData, which runs when the step ends, so both
            // stay enabled only while this step is active.
            this.VivaTomeWizardBase.IsRasterActivationEnabled = true;
            this.graphicsHandler.IsGraphicsEnabled = true;
        }

        /// <summary>
        /// Finishes the work done for the step
        /// </summary>
        protected override void DeleteStepData()
        {
            base.DeleteStepData();

            this.VivaTomeWizardBase.IsRasterActivationEnabled = false;
            this.graphicsHandler.IsGraphicsEnabled = false;
        }

        /// <summary>
        /// Going back is always refused from this step and going forward is allowed; the base class
        /// reapplies this after each acquisition attempt.
        /// </summary>
        protected override void SetAllowedStepDirections()
        {
            this.CanMoveToPreviousStep = false;
            this.CanMoveToNextStep = true;
        }

        /// <summary>
        /// The part of the method VivaTomeCalibrationWizardCore_PropertyChanged that is the same for all steps.
        /// </summary>
        /// <param name="sender">
        /// The proposed sender
        /// </param>
        /// <param name="e">
        /// The proposed new data.
        /// </param>
        protected override void VivaTomeCalibrationWizardCore_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps core property names to this step's property names so bindings on the step
            // refresh; any other name is ignored.
            if (e.PropertyName.Equals("CenterLinePosition", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("ReflectionAxisPosition");
                this.OnPropertyChanged("IsWarningShown");
            }
            else if (e.PropertyName.Equals("CurrentCameraFrame", StringComparison.Ordinal))
            {
                // A frame change moves both bounds, so the position and the warning are announced
                // with them and consumers read all four against the same frame.
                this.OnPropertyChanged("MinimalReflectionAxisPosition");
                this.OnPropertyChanged("MaximalReflectionAxisPosition");
                this.OnPropertyChanged("ReflectionAxisPosition");
                this.OnPropertyChanged("IsWarningShown");
            }
        }

        /// <summary>
        /// Center center mirror line.
        /// </summary>
        private void CenterReflectionAxisCommandHandler()
        {
            // Centering is handed entirely to the graphics handler.
            this.graphicsHandler.CenterReflectionAxis();
        }
        #endregion

        #region fields
        /// <summary>
        /// Assigned only in the constructor, where a null value fails construction.
        /// </summary>
        private VivaTomeCalibrationWizardGraphicsHandler graphicsHandler;
        private RelayCommand centerReflectionAxisCommand;
        #endregion fields
    } // VivaTomeAlignmentCalibrationStep
} // namespace Zenlelio.Micro.Acquisition.Wizards
