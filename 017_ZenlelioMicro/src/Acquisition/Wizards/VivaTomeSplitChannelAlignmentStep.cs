/*
 * Runs the split channel alignment page. On entry it starts live view and shows the calibration
 * pattern and the wizard's overlays, and the user moves a center line, stored on the wizard,
 * within the camera frame. Moving forward without a snapped image holds the move and starts a
 * snap. OnSnap then stores the image as the wizard's pattern image and advances the wizard, or
 * restarts live view if the snap failed. On exit the overlays and pattern are hidden and the
 * current snap is handed to the wizard.
 */
using System.Threading;
using System.Windows;

using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;


namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// VivaTomeSplitChannelAlignmentStep.
    /// </summary>
    public class VivaTomeSplitChannelAlignmentStep : VivaTomeWizardStep
    {
        #region Constants

        private const int Timeout = 10000; // millis

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="VivaTomeSplitChannelAlignmentStep"/> class.
        /// </summary>
        /// <param name="parentWizard">The parent wizard.</param>
        public VivaTomeSplitChannelAlignmentStep(WizardBase parentWizard)
            : base(parentWizard, typeof(VivaTomeSplitChannelAlignmentStepControl), "VivaTome Split Channel Alignment Step")
        {
            // The slider step sizes, in the same units as the camera frame rectangle: 1 for a
            // small step and 5 for a large one.
            SmallChangeCenterLinePosition = 1.0;
            LargeChangeCenterLinePosition = 5.0;

            // The command can always run, and it delegates the reset to the wizard.
            ResetCenterLineCommand = new RelayCommand(o => ResetCenterLineExecuted(), o => CanResetCenterLineExecute());
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the reset center line command.
        /// </summary>
        /// <value>The reset center line command.</value>
        public RelayCommand ResetCenterLineCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the center line position.
        /// </summary>
        public double CenterLinePosition
        {
            // The value lives on the wizard, so it survives leaving and re-entering the step; the
            // setter raises a change even when the value is the same.
            get { return ParentWizard.CenterLinePosition; }
            set
            {
                ParentWizard.CenterLinePosition = value;
                OnPropertyChanged("CenterLinePosition");
            }
        }

        /// <summary>
        /// Gets the minimum center line position.
        /// </summary>
        public double MinCenterLinePosition
        {
            // The frame edge is cast to int, which truncates: a Left of 12.7 gives a minimum of
            // 12, and a Right of 1023.9 gives a maximum of 1023.
            get { return (int)Devices.Camera.FrameRectangle.Left; }
        }

        /// <summary>
        /// Gets the maximum center line position.
        /// </summary>
        public double MaxCenterLinePosition
        {
            get { return (int)Devices.Camera.FrameRectangle.Right; }
        }

        /// <summary>
        /// Gets the small change center line position.
        /// </summary>
        public double SmallChangeCenterLinePosition { get; private set; }

        /// <summary>
        /// Gets the large change center line position.
        /// </summary>
        public double LargeChangeCenterLinePosition { get; private set; }
        #endregion

        #region Methods

        /// <summary>
        /// Called when automation is requested to perform this step.
        /// </summary>
        /// <param name="message">When false, a human readable message indicating the failure in automation.</param>
        /// <returns>True, if the step automation was successful, otherwise false.</returns>
        internal override bool OnAutomation(out string message)
        {
            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Performs additional work on beginning of the step.
        /// </summary>
        /// <param name="stepOptions">The step options.</param>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            base.BeginStepCore(stepOptions);

            StartLive();
            Devices.ShowCalibrationPattern();
            ParentWizard.ShowCalibrationOverlays();
        }

        /// <summary>
        /// Performs additional work on ending of the step.
        /// </summary>
        /// <param name="stepOptions">The step options.</param>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            ParentWizard.HideCalibrationOverlays();
            Devices.HideCalibrationPattern();

            // When leaving backward without a snap, SnapDocument is null, because BeginStepCore
            // cleared it, so the wizard's pattern image is cleared too.
            ParentWizard.PatternImage = SnapDocument;

            base.EndStepCore(stepOptions);
        }

        /// <summary>
        /// Performs additional work on ending of the step.
        /// </summary>
        /// <param name="stepOptions">The step options.</param>
        /// <returns><see cref="EndWizardStepResult"/> which indicates what happened during the event.</returns>
        protected override EndWizardStepResult OnEndingStepCore(WizardStepOptions stepOptions)
        {
            // A cancel from the base takes priority and is returned unchanged.
            EndWizardStepResult result = base.OnEndingStepCore(stepOptions);
            if (result.Cancel)
            {
                return result;
            }

            // The first forward attempt without an image starts a snap and returns a result built
            // with true, holding the move. After a successful snap, OnSnap calls MoveToNextStep,
            // this check is reached again with SnapDocument set, and the move goes through.
            if (stepOptions.StepDirection == WizardStepDirection.Forward && SnapDocument == null)
            {
                StartSnap();
                return new EndWizardStepResult(true);
            }

            return new EndWizardStepResult();
        }

        /// <summary>
        /// Called when snap has completed.
        /// </summary>
        protected override void OnSnap()
        {
            base.OnSnap();

            // A failed or cancelled snap clears the pattern image and restarts the live view that
            // StartSnap stopped, so the user can try again.
            if (SnapDocument == null)
            {
                ParentWizard.PatternImage = null;
                StartLive();
            }
            else
            {
                ParentWizard.PatternImage = SnapDocument;
                // The base completion handler has already re-enabled navigation, so this
                // MoveToNextStep can pass the check in OnEndingStepCore.
                ParentWizard.MoveToNextStep();
            }
        }

        /// <summary>
        /// Resetting the center line is always allowed.
        /// </summary>
        private bool CanResetCenterLineExecute()
        {
            return true;
        }

        private void ResetCenterLineExecuted()
        {
            ParentWizard.ResetCenterLine();
        }
        #endregion
    }
}
