/*
 * Wizard step in which the user aligns the channels on live view and that, on moving forward,
 * takes the two-channel snap the later calibration depends on. Entering the step resets the
 * success flag and lets the core start live view and apply the camera settings. Leaving forward
 * first starts the snap through the core and locks navigation. The completion handler then unlocks
 * it and, on a good two-channel image, calls MoveToNextStep itself. On that second pass
 * OnEndingStepCore sees the success flag and lets the step end without acquiring again.
 */
using System;
using System.Windows.Input;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;
using CyriTix;
using Zenlelio.Micro.Metadata;
using CyriTix.View;



namespace Zenlelio.Micro.Acquisition.Wizards
{
	/// <summary>
	/// The wizard step that acquires the snap image used for the dual camera channel alignment.
	/// </summary>
	public class DualCameraFirstCalibrationStep : WizardStepBase
	{
		#region Private fields

		/// <summary>
		/// The wizard core object. It will be used during the implementation for the data hiding and business logic for each step.
		/// </summary>
		private DualCameraCalibrationWizard dualCameraWizardBase;
		/// <summary>
		/// Shared with the other steps through the parent wizard, so live state and the snap image
		/// carry across steps.
		/// </summary>
		private DualCameraCalibrationWizardCore dualCameraWizardCore;
		private RelayCommand startLiveCommand;
		/// <summary>
		/// Set only by the completion handler, and reset on every entry to the step, so each
		/// forward pass from a fresh entry takes a new snap.
		/// </summary>
		private bool isSnapAcquiredSuccessfully = false;
		#endregion

		#region constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="DualCameraFirstCalibrationStep"/> class.
		/// </summary>
		/// <param name="parentWizard">Parent wizard.</param>
		/// <param name="control">Control of this step</param>
		/// <param name="title">Title to display in new experiment window</param>
		public DualCameraFirstCalibrationStep(WizardBase parentWizard, Type control, string title)
			: base(parentWizard, control, title)
		{
			// The step only works inside DualCameraCalibrationWizard with a core already set;
			// anything else throws ArgumentException at construction.
			dualCameraWizardBase = parentWizard as DualCameraCalibrationWizard;
			if (dualCameraWizardBase == null)
			{
				throw new ArgumentException(Localizer.Instance.GetString("DualCameraFirstCalibrationStep_WizardBase", "Unexpected parent wizard type."), "parentWizard");
			}

			dualCameraWizardCore = dualCameraWizardBase.WizardCore;
			if (dualCameraWizardCore == null)
			{
				throw new ArgumentException(Localizer.Instance.GetString("DualCameraFirstCalibrationStep_WizardCore", "Wizard core not set."), "parentWizard");
			}
			startLiveCommand = new RelayCommand(StartStopLiveExecuted);
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets the name of the step.
		/// </summary>
		public string Name
		{
			get { return "DualCameraFirstCalibrationStep"; }
		}

		/// <summary>
		/// Gets the dual camera wizard base.
		/// </summary>
		public DualCameraCalibrationWizard DualCameraWizardBase
		{
			get { return dualCameraWizardBase; }
		}

		/// <summary>
		/// Gets the start live command.
		/// </summary>
		/// <value>The start live command.</value>
		public ICommand StartStopLiveCommand
		{
			get { return startLiveCommand; }
		}
		#endregion

		#region Overrides

		/// <summary>
		/// Begins the step core.
		/// </summary>
		/// <param name="stepOptions">The step options.</param>
		protected override void BeginStepCore(WizardStepOptions stepOptions)
		{
			base.BeginStepCore(stepOptions);
			// Clearing the flag here means coming back to this step and moving forward again
			// always starts a new acquisition.
			isSnapAcquiredSuccessfully = false;

			if (stepOptions.StepDirection == WizardStepDirection.Forward)
			{
				// The IsFinishedEnabled is set to false, to sidestop the wizard on the first calibrationstep.
				// A user can maipulate this property with e.g. a start button on a Wizardpage. 
				ParentWizard.IsFinishEnabled = false;
				CanMoveToNextStep = true;
				dualCameraWizardCore.PreStepActions(DualCameraCalibrationWizardStep.ManualChannelAlignmentStep);
				// Removes a subscription left from an earlier forward attempt, so the completion
				// handler cannot run twice for one snap.
				dualCameraWizardCore.AcquisitionCompleted -= new EventHandler<FunctionCompletedEventArgs>(DualCameraCalibrationWizardCore_AcquisitionCompleted);
			}
			else if (stepOptions.StepDirection == WizardStepDirection.Backward)
			{
				ParentWizard.IsFinishEnabled = false;
				CanMoveToNextStep = true;
				dualCameraWizardCore.PreStepActions(DualCameraCalibrationWizardStep.ManualChannelAlignmentStep);
			}
		}

		/// <summary>
		/// Ends the step core.
		/// </summary>
		/// <param name="stepOptions">The step options.</param>
		protected override void EndStepCore(WizardStepOptions stepOptions)
		{
			if (stepOptions.StepDirection == WizardStepDirection.Backward)
			{
				ParentWizard.IsFinishEnabled = false;
			}
		}

		/// <summary>
		/// Called when [ending step core].
		/// </summary>
		/// <param name="stepOptions">The step options.</param>
		/// <returns></returns>
		protected override EndWizardStepResult OnEndingStepCore(WizardStepOptions stepOptions)
		{
			if (stepOptions.StepDirection == WizardStepDirection.Forward)
			{
				// This is the second pass started by MoveToNextStep in the completion handler
				// after a good snap; the step ends with false and no new acquisition starts.
				if (isSnapAcquiredSuccessfully)
				{
					return new EndWizardStepResult(false);
				}
				else
				{
					// Both directions are locked while the snap runs, and the completion handler
					// or the non-success branches below unlock them.
					CanMoveToPreviousStep = false;
					CanMoveToNextStep = false;


					// Subscribing before PostStepActions ensures the completion is seen even if
					// the acquisition finishes quickly.
					dualCameraWizardCore.AcquisitionCompleted += new EventHandler<FunctionCompletedEventArgs>(DualCameraCalibrationWizardCore_AcquisitionCompleted);
					EndWizardStepResult ret;
					switch (dualCameraWizardCore.PostStepActions(DualCameraCalibrationWizardStep.ManualChannelAlignmentStep))
					{
						case CompletionStatus.ErrorOccurred:
							// In this case "AcquisitionCompleted" will not fire, so we must unsubscribe here
							dualCameraWizardCore.AcquisitionCompleted -= new EventHandler<FunctionCompletedEventArgs>(DualCameraCalibrationWizardCore_AcquisitionCompleted);
							CanMoveToPreviousStep = true;
							CanMoveToNextStep = true;
							ret = new EndWizardStepResult(false);
							break;
						case CompletionStatus.Cancelled:
							// In this case "AcquisitionCompleted" will not fire, so we must unsubscribe here
							dualCameraWizardCore.AcquisitionCompleted -= new EventHandler<FunctionCompletedEventArgs>(DualCameraCalibrationWizardCore_AcquisitionCompleted);
							LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, Localizer.Instance.GetString("DualCameraFirstCalibrationStep_CameraCommunication", "Failed to communicate with camera.")));
							CanMoveToPreviousStep = true;
							CanMoveToNextStep = false;
							ret = new EndWizardStepResult(true);
							break;

						// The subscription is kept, because the completion handler restores
						// navigation and decides whether to move on.
						case CompletionStatus.Success:
							ret = new EndWizardStepResult(true);
							break;

						default:
							// In this case "AcquisitionCompleted" will not fire, so we must unsubscribe here
							dualCameraWizardCore.AcquisitionCompleted -= new EventHandler<FunctionCompletedEventArgs>(DualCameraCalibrationWizardCore_AcquisitionCompleted);
							CanMoveToPreviousStep = true;
							CanMoveToNextStep = false;
							ret = new EndWizardStepResult(true);
							break;
					}
					// Hide the progress bar later when all works are done.
					dualCameraWizardBase.HideProgress();
					return ret;
				}
			}
			else
			{
				return base.OnEndingStepCore(stepOptions);
			}
		}

		/// <summary>
		/// Starts/Stops live acqussition.
		/// </summary>
		/// <param name="sender">The Button command parameter.</param>
		/// <remarks>We could use the StartButtonEventArgs but it is too specific.</remarks>
		private void StartStopLiveExecuted(object sender)
		{
			// The choice follows the camera's own live flag, not the core's IsLiveRunning, so a
			// camera started elsewhere is stopped here.
			if (dualCameraWizardCore.Camera.IsLiveRunning)
			{
				dualCameraWizardCore.StopCameraLive(false);
				// At this point you can decide if the user should continue the execution of the wizard 
				// or it should stay on this step until a valid condition is acchieved.
				CanMoveToNextStep = false;
			}
			else
			{
				dualCameraWizardCore.StartCameraLive(false);
				CanMoveToNextStep = true;
			}
		}

		/// <summary>
		/// Dualcameras the calibration wizard core_ acquisition completed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The e as <see cref="FunctionCompletedEventArgs"/>.</param>
		private void DualCameraCalibrationWizardCore_AcquisitionCompleted(object sender, FunctionCompletedEventArgs e)
		{
			// We have to unsubscribe, when this handler handles the event, 
			// otherwise it'll loops to this handler with every wizard step we traverse.
			dualCameraWizardCore.AcquisitionCompleted -= new EventHandler<FunctionCompletedEventArgs>(DualCameraCalibrationWizardCore_AcquisitionCompleted);
			// Going back is allowed again whatever the outcome.
			CanMoveToPreviousStep = true;

			//Progress, indeterminat wait should be hidden now.
			dualCameraWizardBase.HideProgress();

			if (e.Cancelled)
			{
				// A cancelled snap still lets the user go forward, but the flag stays false, so
				// the next forward press starts a new acquisition.
				CanMoveToNextStep = true;
				isSnapAcquiredSuccessfully = false;
			}
			else if (e.Error != null)
			{
				// An error blocks Next and is logged; the user can only go back or start live view
				// again through the toggle command.
				CanMoveToNextStep = false;
				isSnapAcquiredSuccessfully = false;

				LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, Localizer.Instance.GetString("DualCameraCalibrationFirstStep_SnapAcqusitionError", "The snap acqusition ended with error")));
			}
			else
			{
				if ((dualCameraWizardCore.SnapImage != null) && (dualCameraWizardCore.SnapImage.Metadata.DisplaySetting.Channels.Count == 2))
				{
					CanMoveToNextStep = true;
					// The flag is set before MoveToNextStep, because that call re-enters
					// OnEndingStepCore, which must see the success to let the step end.
					isSnapAcquiredSuccessfully = true;
					dualCameraWizardBase.MoveToNextStep();
				}
				else
				{
					// A completed snap without exactly two channels leaves Next enabled so that
					// the user can retry, and the flag stays false.
					CanMoveToNextStep = true;
					isSnapAcquiredSuccessfully = false;
				}
			}
		}
		#endregion
	}
}
