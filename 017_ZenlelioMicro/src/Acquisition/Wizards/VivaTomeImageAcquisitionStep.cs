/*
 * Runs one image-acquisition step of the calibration wizard and is shared by the alignment and
 * factor calibration steps, which supply the navigation rules and the property-change handling. On
 * entry it resets the success flag, asks the wizard core to prepare for its step type and listens
 * to core property changes. A forward move first asks the core to finish the step. When
 * acquisition still has to run, the move is held; the one-shot completion handler then records
 * success and calls MoveToNextStep, which re-enters OnEndingStepCore and now lets the move
 * through. Leaving the step removes every core subscription.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

using Zenlelio.Micro.Application.Wizards;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Class for snap image acquisition steps of the VivaTome wizard.
    /// </summary>
    public abstract class VivaTomeImageAcquisitionStep : WizardStepBase
    {
        #region constructors
        /// <summary>
        /// Initializes a new instance of the class <see cref="VivaTomeImageAcquisitionStep"/>.
        /// </summary>
        /// <param name="parentWizard">
        /// The base wizard this wizard step belongs to.
        /// </param>    
        /// <param name="control">
        /// The control corresponding to this wizard step.
        /// </param>  
        /// <param name="title">
        /// The Title of this wizard Step.
        /// </param>    
        /// <param name="stepType">
        /// The wizard step type.
        /// </param> 
        public VivaTomeImageAcquisitionStep(WizardBase parentWizard, Type control, string title, VivaTomeCalibrationWizardStep stepType)
            : base(parentWizard, control, title)
        {
            // Only the two acquisition step types are accepted, because this value goes to the
            // core's PreStepActions and PostStepActions for the whole life of the step.
            if (stepType != VivaTomeCalibrationWizardStep.AlignmentCalibration && stepType != VivaTomeCalibrationWizardStep.FactorCalibration)
            {
                throw new ArgumentOutOfRangeException("stepType", "Must be one of 'AlignmentCalibration' or 'FactorCalibration'.");
            }

            this.WizardStepType = stepType;
            // The as-cast yields null for any other wizard type, so the check below turns a wrong
            // parent into an ArgumentException instead of a later NullReferenceException.
            this.VivaTomeWizardBase = parentWizard as VivaTomeCalibrationWizard;

            if (this.VivaTomeWizardBase == null)
            {
                throw new ArgumentException("Unexpected parent wizard type.", "parentWizard");
            }

            // The core is read once and kept, so every later call and subscription goes to this
            // same instance.
            this.VivaTomeWizardCore = this.VivaTomeWizardBase.WizardCore;
            if (this.VivaTomeWizardCore == null)
            {
                throw new ArgumentException("Wizard core not set.", "parentWizard");
            }
        }
        #endregion constructors

        #region properties
        /// <summary>
        /// Gets or sets the vivaTome wizard.
        /// </summary>
        /// <value>The vivaTome wizard.</value>
        public VivaTomeCalibrationWizard VivaTomeWizardBase { get; private set; }

        /// <summary>
        /// Gets the core of the VivaTome wizard.
        /// </summary>
        protected VivaTomeCalibrationWizardCore VivaTomeWizardCore { get; private set; }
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

            // Cleared on every entry, so re-entering the step (for example after going back) needs
            // a fresh acquisition before a forward move passes unchecked.
            this.isSnapAcquiredSuccessfully = false;
            this.VivaTomeWizardBase.IsFinishEnabled = false;

            // Set options for moving forward and backward
            this.SetAllowedStepDirections();

            // hide any (perhaps old from the interruption) progress bars.
            this.VivaTomeWizardBase.HideProgress();

            // prepare core
            this.VivaTomeWizardCore.PreStepActions(this.WizardStepType);

            // Removing before adding leaves exactly one subscription when the step is entered
            // again; delegate removal matches by target and method, so a new delegate instance
            // removes the earlier one.
            this.VivaTomeWizardCore.PropertyChanged -= new PropertyChangedEventHandler(this.VivaTomeCalibrationWizardCore_PropertyChanged);
            this.VivaTomeWizardCore.PropertyChanged += new PropertyChangedEventHandler(this.VivaTomeCalibrationWizardCore_PropertyChanged);

            // Drops a completion handler left over from an interrupted earlier pass, so an old
            // acquisition that finishes late cannot move the wizard on; OnEndingStepCore attaches
            // it again.
            this.VivaTomeWizardCore.AcquisitionCompleted -= new EventHandler<FunctionCompletedEventArgs>(this.VivaTomeCalibrationWizardCore_AcquisitionCompleted);
        }

        /// <summary>
        /// Finishes the work done for the step
        /// </summary>
        /// <param name="stepOptions">
        /// An instance of the class <see cref="WizardStepOptions"/> that contains non-specific step information.
        /// </param> 
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            // Base cleanup runs first, then DeleteStepData, which derived steps extend with their
            // own teardown.
            base.EndStepCore(stepOptions);

             // remove any previously executed snap command - if necessary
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
            // Backward or other moves need no acquisition and keep the base behaviour.
            if (stepOptions.StepDirection != WizardStepDirection.Forward)
            {
                return base.OnEndingStepCore(stepOptions);
            }

            // The completion handler sets this flag just before it calls MoveToNextStep, so that
            // re-entry passes with false, the same value the Normal case returns.
            if (this.isSnapAcquiredSuccessfully)
            {
                return new EndWizardStepResult(false);
            }

            // Navigation is blocked and the handler is attached before PostStepActions, so a
            // completion raised while that call is still running is not missed, and the user
            // cannot move while acquisition runs.
            this.CanMoveToPreviousStep = this.CanMoveToNextStep = false;
            this.VivaTomeWizardCore.AcquisitionCompleted += new EventHandler<FunctionCompletedEventArgs>(this.VivaTomeCalibrationWizardCore_AcquisitionCompleted);

            VivaTomeCalibrationWizardResult postResult = this.VivaTomeWizardCore.PostStepActions(this.WizardStepType);
   
            switch (postResult.Status)
            {
                case VivaTomeCalibrationWizardStatus.Normal:
                    // remove the ready event handler
                    this.VivaTomeWizardCore.AcquisitionCompleted -= new EventHandler<FunctionCompletedEventArgs>(this.VivaTomeCalibrationWizardCore_AcquisitionCompleted);
                    this.SetAllowedStepDirections();
                    return new EndWizardStepResult(false);
                // Unknown means acquisition has only been started. The handler stays attached,
                // navigation stays blocked, and true holds the wizard on this step until the
                // handler fires.
                case VivaTomeCalibrationWizardStatus.Unknown:
                    // acquisition not yet started and now we wait for completion
                    return new EndWizardStepResult(true);
                
                // Warnings and errors both show the message and fall through to the shared cleanup
                // below, which also handles any status not listed here.
                case VivaTomeCalibrationWizardStatus.Warning:
                case VivaTomeCalibrationWizardStatus.Error:
                    this.VivaTomeWizardBase.DisplayError(postResult.Message);
                    
                    break;
            }

            // Reached on Warning, Error or any unlisted status: the handler is detached,
            // navigation is restored, progress is hidden, and true keeps the wizard on this step.
            this.VivaTomeWizardCore.AcquisitionCompleted -= new EventHandler<FunctionCompletedEventArgs>(this.VivaTomeCalibrationWizardCore_AcquisitionCompleted);

            this.SetAllowedStepDirections(); // after the core is done the direction can change

            // nope snap is done. hide progress bar and indicate error if possible.
            this.VivaTomeWizardBase.HideProgress();
            return new EndWizardStepResult(true);
		} // OnEndingStepCore

        /// <summary>
        /// Removes any completion event handlers.
        /// </summary>
        protected virtual void DeleteStepData()
        {
            // Both removals are harmless when no handler is attached; overrides must call this
            // base method so the subscriptions are still dropped.
            this.VivaTomeWizardCore.AcquisitionCompleted -= new EventHandler<FunctionCompletedEventArgs>(this.VivaTomeCalibrationWizardCore_AcquisitionCompleted);
            this.VivaTomeWizardCore.PropertyChanged -= new PropertyChangedEventHandler(this.VivaTomeCalibrationWizardCore_PropertyChanged);
        }

        /// <summary>
        /// Handles the completion of the acquisition and moves to the next step on success.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The completion information.</param>
        private void VivaTomeCalibrationWizardCore_AcquisitionCompleted(object sender, FunctionCompletedEventArgs e)
        {
            // One-shot: detached first, so a later acquisition cannot trigger this handler unless
            // OnEndingStepCore attaches it again.
            this.VivaTomeWizardCore.AcquisitionCompleted -= new EventHandler<FunctionCompletedEventArgs>(this.VivaTomeCalibrationWizardCore_AcquisitionCompleted);

            // Restores the navigation that OnEndingStepCore blocked before the acquisition
            // started.
            this.SetAllowedStepDirections();

            this.VivaTomeWizardBase.HideProgress();

            // Cancellation is checked before the error, so a cancelled run is reset silently even
            // if it carries an error; only an uncancelled failure is shown to the user.
            if (e.Cancelled)
            {
                // reset 
                isSnapAcquiredSuccessfully = false;
            }
            else if (e.Error != null)
            {
                // nope not all done. Note the error.
                this.isSnapAcquiredSuccessfully = false;
                this.VivaTomeWizardBase.DisplayError(e.Error.Message);
            }
            else
            {
                // all done
                this.isSnapAcquiredSuccessfully = true;
                // Re-enters OnEndingStepCore in the forward direction; the flag set just above
                // makes it return without starting another acquisition.
                this.VivaTomeWizardBase.MoveToNextStep();
            }
        }
        #endregion

        #region fields
        /// <summary>
        /// Fixed at construction to one of the two acquisition step types.
        /// </summary>
        private readonly VivaTomeCalibrationWizardStep WizardStepType;

        /// <summary>
        /// True only between a successful completion and the next entry into the step; cancelled or
        /// failed runs leave it false.
        /// </summary>
        private bool isSnapAcquiredSuccessfully;
        #endregion fields

		#region abstracts
        /// <summary>
        /// The part of the method VivaTomeCalibrationWizardCore_PropertyChanged that is the same for all steps.
        /// </summary>
        /// <param name="sender">
        /// The proposed sender
        /// </param>
        /// <param name="e">
        /// The proposed new data.
        /// </param>
        protected abstract void VivaTomeCalibrationWizardCore_PropertyChanged(object sender, PropertyChangedEventArgs e);
		
        /// <summary>
		/// Sets the allowed step directions.
		/// </summary>
		protected abstract void SetAllowedStepDirections();

        /// <summary>
        /// Gets the name of this Step
        /// </summary>
        public abstract string Name { get; }
		#endregion
    } // VivaTomeImageAcquisitionStep
} // namespace Zenlelio.Micro.Acquisition.Wizards
