/*
 * Final wizard step that runs the calibration calculation and shows its status, an error message
 * and the resulting image size. On entry it subscribes to the core's calibration started and
 * completed events, sets the status to Waiting and calls PreStepActions. The started event moves
 * the status to Running, or, when it carries text, records that text as a failure. The completion
 * event sets the final status and enables Finish only on success. Each handler detaches itself
 * after one call, and leaving the step detaches both.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Wizards;
using Zenlelio.Micro.Application.Wizards;


namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Class for the calibration calculation step.
    /// </summary>
    public class VivaTomeCalculationStep : WizardStepBase
    {
		#region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="VivaTomeCalculationStep"/> class.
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
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.ArgumentException.#ctor(System.String,System.String)", Justification = "Logger needs English.")]
        public VivaTomeCalculationStep(WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            // The as-cast yields null for any other wizard type, so a wrong parent fails here with
            // an ArgumentException.
            this.vivaTomeWizardBase = parentWizard as VivaTomeCalibrationWizard;

            if (this.vivaTomeWizardBase == null)
            {
                throw new ArgumentException("Unexpected parent wizard type.", "parentWizard");
            }

            // Kept for the lifetime of the step; all subscriptions and step actions go through
            // this instance.
            this.vivaTomeWizardCore = vivaTomeWizardBase.WizardCore;
            if (this.vivaTomeWizardCore == null)
            {
                throw new ArgumentException("Wizard core not set.", "parentWizard");
            }
        }
        #endregion constructors

        #region properties
        /// <summary>
        /// Gets the name of this Step
        /// </summary>
        public static string Name
        {
            get
            {
                return "VivaTomeCalculationStep";
            }
        }

        /// <summary>
        /// Gets the current status of the calibration calculation.
        /// </summary>
        public VivaTomeCalibrationWizardExecutionStatus CalibrationStatus
        {
            get
            {
                return this.calibrationStatus;
            }

            private set
            {
                // Notifies only on a real change. CalibrationStatusText is not announced here, so
                // UpdateStatus raises it separately.
                if (this.calibrationStatus != value)
                {
                    this.calibrationStatus = value;
                    this.OnPropertyChanged("CalibrationStatus");
                }
            }
        }

        /// <summary>
        /// Gets the a string representing the current status of the calibration calculation.
        /// </summary>
        public string CalibrationStatusText
        {
            get
            {
                // The text is looked up in a list built once from the enum; a status with no entry
                // gives an empty string rather than null.
                MetadataListItem item = statusCollection.GetAtValue(this.CalibrationStatus);

                if (item == null)
                {
                    return string.Empty;
                }
                else
                {
                    return item.Text;
                }
            }
        }

        /// <summary>
        /// Gets the error message if something went wrong.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }

            private set
            {
                // String != compares contents, so setting the same message twice raises no second
                // notification.
                if (this.errorMessage != value)
                {
                    this.errorMessage = value;
                    this.OnPropertyChanged("ErrorMessage");
                }
            }
        }

        /// <summary>
        /// Gets the size of the last acquired image.
        /// </summary>
        /// <value>The size of the image.</value>
        public Size ImageSize
        {
            get
            {
                return this.imageSize;
            }

            private set
            {
                // Size equality compares width and height, so repeated updates to 0 by 0 raise no
                // notification.
                if (this.imageSize != value)
                {
                    this.imageSize = value;
                    this.OnPropertyChanged("ImageSize");
                }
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

            // Cleared on every entry so that a message from an earlier failed run is not shown for
            // the new one.
            this.ErrorMessage = string.Empty;

            // Finish and both directions start disabled; only the completion handler enables
            // Finish, and going back is reopened at the end of this method.
            vivaTomeWizardBase.IsFinishEnabled = false;
            this.CanMoveToPreviousStep = false;
            this.CanMoveToNextStep = false;

            // Remove-then-add keeps one subscription per event when the step is re-entered. Both
            // events are attached before PreStepActions, so events raised during that call are
            // caught.
            this.vivaTomeWizardCore.CalibrationCompleted -= new EventHandler<VivaTomeCalibrationCompletedEventArgs>(this.VivaTomeWizardCore_CalibrationCompleted);
            this.vivaTomeWizardCore.CalibrationCompleted += new EventHandler<VivaTomeCalibrationCompletedEventArgs>(this.VivaTomeWizardCore_CalibrationCompleted);

            this.vivaTomeWizardCore.CalibrationStarted -= new EventHandler<Micro.EventArgs<string>>(this.VivaTomeWizardCore_CalibrationStarted);
            this.vivaTomeWizardCore.CalibrationStarted += new EventHandler<Micro.EventArgs<string>>(this.VivaTomeWizardCore_CalibrationStarted);

            // The status starts at Waiting with a zero size; UpdateStatus would zero the size
            // anyway for any status except Successful.
            this.UpdateStatus(VivaTomeCalibrationWizardExecutionStatus.Waiting, new Size());

            this.vivaTomeWizardCore.PreStepActions(VivaTomeCalibrationWizardStep.Calculation);

            // Only going back is reopened; CanMoveToNextStep stays false everywhere in this class.
            this.CanMoveToPreviousStep = true;
        }

        /// <summary>
        /// Finishes the work done for the step
        /// </summary>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            base.EndStepCore(stepOptions);

            this.DeleteStepData();
        }

        /// <summary>
        /// Called when returning from the step.
        /// </summary>
        /// <returns>
        /// A value of <see cref="EndWizardStepResult"/> that specifies whether the wizard should actually move to the new step,
        /// as well options to specify the new wizard step.
        /// </returns>
        protected override EndWizardStepResult OnEndingStepCore(WizardStepOptions stepOptions)
        {
            // Backward moves keep the base behaviour and skip PostStepActions.
            if (stepOptions.StepDirection != WizardStepDirection.Forward)
            {
                return base.OnEndingStepCore(stepOptions);
            }

            // The core's result is not inspected, and the forward move is always passed with
            // false.
            this.vivaTomeWizardCore.PostStepActions(VivaTomeCalibrationWizardStep.Calculation);

            return new EndWizardStepResult(false);
        }

        /// <summary>
        /// VivaTome wizard core calibration completed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// A <see cref="Zenlelio.Micro.FunctionCompletedEventArgs"/> that contains additional information.
        /// </param>
        private void VivaTomeWizardCore_CalibrationCompleted(object sender, VivaTomeCalibrationCompletedEventArgs e)
        {
            // One-shot: detached first, so a second completion cannot change the reported status.
            this.vivaTomeWizardCore.CalibrationCompleted -= new EventHandler<VivaTomeCalibrationCompletedEventArgs>(this.VivaTomeWizardCore_CalibrationCompleted);
            this.vivaTomeWizardBase.HideProgress();

            // Cancellation takes precedence, so a cancelled run reports Canceled even if it also
            // carries an error, and Finish is left as it was.
            if (e.Cancelled == false)
            {
                if (e.Error == null)
                {
                    this.vivaTomeWizardBase.IsFinishEnabled = true;
                    // Only this path enables Finish and keeps the reported image size.
                    this.UpdateStatus(VivaTomeCalibrationWizardExecutionStatus.Successful, e.ImageSize);
                }
                else
                {
                    this.vivaTomeWizardBase.IsFinishEnabled = false;
                    // The message is set first, so it is already in place when the Failed status
                    // is announced.
                    this.ErrorMessage = e.Error.Message;
                    // The size in the arguments is dropped, because UpdateStatus stores 0 by 0 for
                    // any status except Successful.
                    this.UpdateStatus(VivaTomeCalibrationWizardExecutionStatus.Failed, e.ImageSize);
                }
            }
            else
            {
                this.UpdateStatus(VivaTomeCalibrationWizardExecutionStatus.Canceled, e.ImageSize);
            }
        }

        /// <summary>
        /// VivaTome wizard core calibration started.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// A <see cref="Zenlelio.Micro.Utilities.EventArgs"/> that contains additional information.
        /// </param>
        private void VivaTomeWizardCore_CalibrationStarted(object sender, Zenlelio.Micro.EventArgs<string> e)
        {
            // One-shot, like the completion handler.
            this.vivaTomeWizardCore.CalibrationStarted -= new EventHandler<Zenlelio.Micro.EventArgs<string>>(this.VivaTomeWizardCore_CalibrationStarted);
            // A null or empty message means the calculation started normally; any other text is
            // treated as the reason it failed to start.
            if (string.IsNullOrEmpty(e.Data))
            {
                this.UpdateStatus(VivaTomeCalibrationWizardExecutionStatus.Running, new Size());
            }
            else
            {
                // The completion handler is removed so that no later completion can overwrite the
                // Failed status with another result.
                this.vivaTomeWizardCore.CalibrationCompleted -= new EventHandler<VivaTomeCalibrationCompletedEventArgs>(this.VivaTomeWizardCore_CalibrationCompleted);
                this.ErrorMessage = e.Data;
                this.UpdateStatus(VivaTomeCalibrationWizardExecutionStatus.Failed, new Size());
                // Shown through the wizard as well as stored in ErrorMessage for the step's own
                // display.
                this.vivaTomeWizardBase.DisplayError(this.ErrorMessage);
            }
        }

        /// <summary>
        /// Updates the wizard's view on the step status (calibration status plus image size).
        /// </summary>
        /// <param name="newStatus">
        /// The new status.
        /// </param>
        /// <param name="size">
        /// The image size.
        /// </param>
        private void UpdateStatus(VivaTomeCalibrationWizardExecutionStatus newStatus, Size size)
        {
            // Status, size and text are updated together so the step's view always shows a
            // matching set.
            this.CalibrationStatus = newStatus;
            if (newStatus == VivaTomeCalibrationWizardExecutionStatus.Successful)
            {
                // Negative dimensions are raised to 0. For example, Size.Empty, whose width and
                // height are negative infinity, becomes 0 by 0, while 1024 by 768 passes
                // unchanged.
                this.ImageSize = new Size(Math.Max(size.Width, 0), Math.Max(size.Height, 0));
            }
            else
            {
                this.ImageSize = new Size(0, 0);
            }

            // Raised every time, even when the status did not change, because the text is derived
            // and has no setter to notify from.
            this.OnPropertyChanged("CalibrationStatusText");
        }

        /// <summary>
        /// Removes any event handlers.
        /// </summary>
        private void DeleteStepData()
        {
            // Both removals are harmless when a one-shot handler has already detached itself.
            this.vivaTomeWizardCore.CalibrationStarted -= new EventHandler<Zenlelio.Micro.EventArgs<string>>(this.VivaTomeWizardCore_CalibrationStarted);
            this.vivaTomeWizardCore.CalibrationCompleted -= new EventHandler<VivaTomeCalibrationCompletedEventArgs>(this.VivaTomeWizardCore_CalibrationCompleted);
        }
        #endregion

        #region fields
        /// <summary>
        /// Static and built once from the enum's values; all instances share it for the status text
        /// lookup.
        /// </summary>
        private static MetadataListItemCollection statusCollection = MetadataListItemCollection.ForEnum(typeof(VivaTomeCalibrationWizardExecutionStatus));
        private VivaTomeCalibrationWizard vivaTomeWizardBase;
        private VivaTomeCalibrationWizardCore vivaTomeWizardCore;
        /// <summary>
        /// Holds the enum's zero value until BeginStepCore sets Waiting.
        /// </summary>
        private VivaTomeCalibrationWizardExecutionStatus calibrationStatus;
        private Size imageSize;
        /// <summary>
        /// Null until BeginStepCore clears it to an empty string.
        /// </summary>
        private string errorMessage;
        #endregion fields
    } // VivaTomeCalculationStep
} // namespace Zenlelio.Micro.Acquisition.Wizards
