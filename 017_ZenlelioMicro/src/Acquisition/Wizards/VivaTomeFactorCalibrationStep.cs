/*
 * Wizard step that lets the user decide whether a new shading correction is created, storing the
 * decision in the core's CreateNewShadingCorrection. When the core reports no shading correction
 * available, the core value is forced to true. The user's own choice is kept in
 * trueIsNewShadingChecked. When availability changes, that remembered choice is passed through the
 * property setter again, so it takes effect once shading becomes available. Moving forward and
 * backward from this step is always allowed.
 */
using Zenlelio.Micro.Application.Wizards;


namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// This is the actual factor calibration step for the VIVATOME Wizard.
    /// Here can newly acquired shading corrections applied to the ApoTome factors and be centered with the brightest pixels of the shading correction.
    /// </summary>
    public class VivaTomeFactorCalibrationStep : VivaTomeImageAcquisitionStep
    {
        #region Private fields
        /// <summary>
        /// Indicates whether the consumer of the wizard chose that a new shading correction should be created.
        /// This field should mirror the input of the user (Checkbox UI)
        /// </summary>
        private bool trueIsNewShadingChecked;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="VivaTomeFactorCalibrationStep" /> class.
        /// </summary>
        /// <param name="parentWizard">The wizard.</param>
        /// <param name="control">The control type.</param>
        /// <param name="title">The title.</param>
        public VivaTomeFactorCalibrationStep(WizardBase parentWizard, System.Type control, string title)
            : base(parentWizard, control, title, VivaTomeCalibrationWizardStep.FactorCalibration)
        {

        }

        /// <summary>
        /// Gets the name of the step.
        /// </summary>
        public override string Name { get { return "VivaTomeFactorCalibrationStep"; } }

        #region Properties
        /// <summary>
        /// Consumer of the wizard may refuse the shading creation.
        /// </summary>
        public bool IsNewShadingChecked
        {
            // The getter reads the core, so the checkbox shows true whenever the core value has
            // been forced.
            get { return this.VivaTomeWizardCore.CreateNewShadingCorrection; }

            set
            {
                // When shading is available, the user's choice goes straight to the core. A change
                // notification is raised only if the core value actually changes.
                if (this.IsShadingCorrectionAvailable)
                {
                    this.trueIsNewShadingChecked = value;

                    if (this.VivaTomeWizardCore.CreateNewShadingCorrection != value)
                    {
                        this.VivaTomeWizardCore.CreateNewShadingCorrection = value;
                        this.OnPropertyChanged("IsNewShadingChecked");
                    }
                }
                else if (this.trueIsNewShadingChecked != value || !this.VivaTomeWizardCore.CreateNewShadingCorrection)
                {
                    // Remark: the getter for this property actually returns the value of the wizard core instead of this private field:
                    this.trueIsNewShadingChecked = value; 
                    // Trace: the user unchecks while shading is available, so the core and field
                    // are both false. Availability then drops, and the same false is set again.
                    // The field matches, but the core is false, so this branch forces the core to
                    // true and notifies. When availability returns, false is re-applied and the
                    // core becomes false again.
                    this.VivaTomeWizardCore.CreateNewShadingCorrection = true;
                    this.OnPropertyChanged("IsNewShadingChecked");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether it is shading correction available.
        /// The ApoTome "shades in" the pattern into the image, if this filter is not present the pattern is backprojected into the image without shading correction.
        /// </summary>
        public bool IsShadingCorrectionAvailable { get { return this.VivaTomeWizardCore.IsShadingCorrectionAvailable; } }
        #endregion

        #region Inherited Methods
        /// <summary>
        /// Begins the step.
        /// </summary>
        /// <param name="stepOptions">The options.</param>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            // After the base setup, the remembered choice is seeded from the core. A later
            // availability change therefore re-applies the core's current value rather than a
            // default.
            base.BeginStepCore(stepOptions);

            // Initialize with the value from the core:
            this.trueIsNewShadingChecked = this.VivaTomeWizardCore.CreateNewShadingCorrection;
        }
        #endregion

        #region Wizard Logic
        /// <summary>
        /// Sets the allowed step directions from this step.
        /// </summary>
        protected override void SetAllowedStepDirections()
        {
            // Allow to skip this step. The calibration might be completed in the beginning (complete or classical calibration)
            this.CanMoveToPreviousStep = this.CanMoveToNextStep = true;
        }

        /// <summary>
        /// Only availability changes are handled here. The UI is notified, and the remembered
        /// choice is run through the setter so the core value matches the new availability.
        /// </summary>
        protected override void VivaTomeCalibrationWizardCore_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsShadingCorrectionAvailable", System.StringComparison.Ordinal))
            {
                this.OnPropertyChanged("IsShadingCorrectionAvailable");
                this.IsNewShadingChecked = trueIsNewShadingChecked;
            }
        }
        #endregion
    }
}
