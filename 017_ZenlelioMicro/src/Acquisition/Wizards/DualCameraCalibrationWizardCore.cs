/*
 * Holds the hardware and camera state for the dual-camera channel alignment wizard and drives live
 * view and a two-channel snap acquisition for its steps. Initialize reserves a hardware context
 * and picks a camera: either the live camera of the active acquisition channel, with its exposures
 * copied from that channel's track, or the device manager's camera. PreStepActions and
 * PostStepActions are called around each step. The snap runs asynchronously, and its result comes
 * back through AcquisitionCompleted, which then chooses between the snap image and live data.
 * Reset cancels any running work and gives the hardware back, and Initialize cannot succeed again
 * after it because the context is then null.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.Wizards
{
	/// <summary>
	/// This class contains the core logic used in the various calibration steps of 
	/// the two camera alignment wizard. 
	/// 
	/// <remarks> The class is the workhorse for camera and processing hardware handling. </remarks>
	/// </summary>
	public class DualCameraCalibrationWizardCore : BindableObject, IDualCameraAcquisitionCallback, IHardwareContextDelegate
	{
		#region Private fields

		/// <summary>
		/// Created once in the constructor with this object as its delegate, and set to null by
		/// ReleaseHardwareContext, after which Initialize always reports the context as
		/// inaccessible.
		/// </summary>
		private HardwareContext hardwareContext;
		private Camera camera;

		/// <summary>
		/// Non-null only while a snap is running; AbortSnapAcquisition and CameraFunction_Completed
		/// clear it, and both check or use it on that basis.
		/// </summary>
		private CameraFunction snapFunction;
		private ImageDocument snapImage;
		private ImageProcessingFunction currenCalibrationFunction;
		private bool useSnapImage;
		private int processingProgress;
		/// <summary>
		/// The wizard's own record of live view, kept apart from Camera.IsLiveRunning and only
		/// changed when this class actually starts or stops the camera.
		/// </summary>
		private bool isLiveRunning = false;
		private bool isWorkingInChannelContext = false;
		private HardwareExperiment activeExperiment;
		/// <summary>
		/// Stays null when the live channel has no owning TrackViewModel or when not working in
		/// channel context, and AdaptCameraToMatchChannels then does nothing.
		/// </summary>
		private TrackSetup acquisitionTrack;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="DualCameraCalibrationWizardCore"/> class.
		/// </summary>
		public DualCameraCalibrationWizardCore()
		{
			// Create the hardware context used for this wizard
			hardwareContext = new HardwareContext(this);
		}

		#region Events

		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

		/// <summary>
		/// Occurs when an acquisition operation has completed.
		/// </summary>
		public event EventHandler<FunctionCompletedEventArgs> AcquisitionCompleted;

		#endregion

		#region Internal properties

		/// <summary>
		/// Camera device used by the wizard
		/// </summary>
		internal Camera Camera
		{
			get { return camera; }
			private set
			{
				camera = value;
			}
		}

		/// <summary>
		/// Indicates wether the camera image is continuously updated.
		/// </summary>
		internal bool IsLiveRunning
		{
			get
			{
				return isLiveRunning;
			}
			set
			{
				isLiveRunning = value;
				OnPropertyChanged("IsLiveRunning");
			}
		}

		internal bool IsWorkingInChannelContext
		{
			get
			{
				return isWorkingInChannelContext;
			}
		}

		internal TrackSetup AcquisitionTrack
		{
			get
			{
				return acquisitionTrack;
			}
		}

		internal HardwareExperiment ActiveExperiment
		{
			get
			{
				return activeExperiment;
			}
		}

		/// <summary>
		/// The image acquired by the snap acquisition. This 
		/// image is used as a source during the image processing calibration phase. 
		/// <remarks>
		/// The image is only available when the snap acquisition has been completed sucessfully.
		/// </remarks>
		/// </summary>
		internal ImageDocument SnapImage
		{
			get { return snapImage; }
			set
			{
				snapImage = value;
				// Notification is raised only for a non-null image with exactly two display
				// channels, so storing null or a one-channel image changes the value without
				// telling bindings.
				if ((snapImage != null) && (snapImage.Metadata.DisplaySetting.Channels.Count == 2))
					OnPropertyChanged("SnapImage");
			}
		}

		internal bool UseSnapImage
		{
			get { return useSnapImage; }
			set
			{
				useSnapImage = value;
				OnPropertyChanged("UseSnapImage");
			}
		}

		/// <summary>
		/// The percent of the snap acqusition progress status.
		/// </summary>
		internal int ProcessingProgress
		{
			get { return processingProgress; }
			set
			{
				// Raises the notification only on a real change, so repeated reports of the same
				// percentage such as 40, 40 produce one update.
				if (processingProgress != value)
				{
					processingProgress = value;
					OnPropertyChanged("ProcessingProgress");
				}
			}
		}

		/// <summary>
		/// Returns the current image processing OneClickFunction.
		/// </summary>
		internal ImageProcessingFunction CurrentCalibrationFunction
		{
			get { return currenCalibrationFunction; }
			set
			{
				currenCalibrationFunction = value;
			}
		}
		#endregion

		#region IDualCameraAcquisitionCallback interface 

		/// <summary>
		/// Called during the acqusition process.
		/// </summary>
		public void Error(Exception e)
		{
		}

		public void Finished()
		{
		}

		/// <summary>
		/// Called during the acqusition process.
		/// </summary>
		public void Progress(int progressPercentage)
		{
			// Acquisition progress from the dual-camera callback goes through the property, so
			// bindings see it only when the percentage changes.
			ProcessingProgress = progressPercentage;
		}


		#endregion

		#region IHardwareContextDelegate

		public void ActiveStateChanged(bool newState)
		{
		}

		/// <summary>
		/// Determines whether the specified hardware context can assume control over all the devices controlled by this one.
		/// Returning <c>true</c> does not determine the actual release of the current context, merely the willingness
		/// for releasing it. Therefore, this method should be implemented by taking into account only the inner state of the 
		/// context client, without any side effects (such as blanking a window, configuring a device, etc.).
		/// </summary>
		/// <param name="newContext">The new context object.</param>
		/// <returns>
		/// <c>true</c> if the specified hardware context can assume control over all the devices controlled by this one; otherwise, <c>false</c>.
		/// </returns>
		public bool CanReleaseTo(HardwareContext newContext)
		{
			// Always refuses, so while the wizard holds its context it never declares itself
			// willing to hand its devices to another context.
			return false;
		}
		#endregion

		#region Internal methods

		/// <summary>
		/// Executes activities that are specific for a certain wizard step before this step takes control.
		/// </summary>
		/// <param name="wizardStep">The specific wizard step.</param>
		internal void PreStepActions(DualCameraCalibrationWizardStep wizardStep)
		{
			switch (wizardStep)
			{
				case DualCameraCalibrationWizardStep.ManualChannelAlignmentStep:
					// Live view is started without re-hooking the camera handler, because
					// SetCameraParameters right after removes and re-adds it and then applies the
					// settings.
					StartCameraLive(false);
					SetCameraParameters();

					UseSnapImage = false;
					break;

				case DualCameraCalibrationWizardStep.FunctionCalibrationStep:

					// Without a snap image live view keeps running and UseSnapImage keeps its old
					// value, so this step works on live data.
					if (SnapImage != null)
					{
						StopCameraLive(false);
						UseSnapImage = true;
					}
					break;
			}
		}

		/// <summary>
		/// Executes activities that are specific for a certain wizard step before this step hands over control.
		/// </summary>
		/// <param name="wizardStep">The specific wizard step.</param>
		/// <returns>The completion status of the activities.</returns>
		internal CompletionStatus PostStepActions(DualCameraCalibrationWizardStep wizardStep)
		{
			switch (wizardStep)
			{
				case DualCameraCalibrationWizardStep.ManualChannelAlignmentStep:
					// The field is set directly and the out argument overwrites it with the new,
					// still empty document, so no SnapImage notification is raised here; the image
					// is filled asynchronously.
					snapImage = null;
					StartSnapAcquisition(out snapImage);

					break;
				case DualCameraCalibrationWizardStep.FunctionCalibrationStep:
					break;
				default:
					break;
			}

			// Always Success, because the snap only starts here; the caller learns its real
			// outcome later from AcquisitionCompleted.
			return CompletionStatus.Success;
		}

		/// <summary>
		/// Resets the dual camera wizard core and releases all the acquired resources.
		/// </summary>
		internal void Reset()
		{
			// The snap is cancelled first so its handlers are detached before the hardware context
			// is released and disposed.
			AbortSnapAcquisition();
			AbortCalibration();
			ReleaseHardwareContext();

		}

		/// <summary>
		/// Initializes this this instance.
		/// </summary>
		/// <returns></returns>
		internal InitializeWizardResult Initialize()
		{
			// Saving state stays disabled while the wizard owns the hardware;
			// ReleaseHardwareContext turns it back on.
			Options.Instance.SetValue("IsSaveStateAllowed", false);
			if (hardwareContext == null || !HardwareAllocator.Instance.TryActivate(hardwareContext))
			{
				return new InitializeWizardResult(WizardCallerHint.InapplicableItem, "The hardware context cannot be accessed.");
			}

			InitializeCamera();

			// Check if required camera exists.
			if (camera == null || camera.slaveCamera == null)
			{
				// Reset releases the context activated just above and turns saving state back on
				// before the failure is reported.
				Reset();
				return new InitializeWizardResult(WizardCallerHint.InapplicableItem, "The DualCamera is not available.");
			}

			return new InitializeWizardResult();
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Starts the cameras live display.
		/// </summary>
		internal void StartCameraLive(bool resetEventHandlerHook)
		{
			if (resetEventHandlerHook)
			{
				// Removing before adding keeps exactly one subscription, since removing a handler
				// that is not attached does nothing.
				Camera.PropertyChanged -= new PropertyChangedEventHandler(Camera_PropertyChanged);
				Camera.PropertyChanged += new PropertyChangedEventHandler(Camera_PropertyChanged);
			}

			// If the camera was already live, the wizard's IsLiveRunning flag is left as it was.
			if (!Camera.IsLiveRunning)
			{
				Camera.StartLive();
				IsLiveRunning = true;
			}
		}

		/// <summary>
		/// Stops the cameras live display.
		/// </summary>
		/// <param name="unhookEventHandler">if set to <c>true</c> the event [un]hook event handler.</param>
		internal void StopCameraLive(bool unhookEventHandler)
		{
			// reset event subscription for camera paramters tracking
			if (unhookEventHandler)
			{
				Camera.PropertyChanged -= new PropertyChangedEventHandler(Camera_PropertyChanged);
			}

			// May be called from other classes, so checks are required
			if (Camera.IsLiveRunning)
			{
				Camera.StopLive();
				IsLiveRunning = false;
			}
		}

		/// <summary>
		/// Sets the cameras acquisition parameters.
		/// </summary>
		internal void SetCameraParameters()
		{
			Camera.PropertyChanged -= new PropertyChangedEventHandler(Camera_PropertyChanged);
			Camera.PropertyChanged += new PropertyChangedEventHandler(Camera_PropertyChanged);

			Camera.Apply();
		}

		private void ResetCameraParameters()
		{
			Camera camera = Camera;
		}

		/// <summary>
		/// Initializes the current camera with the active channel camera settings.
		/// </summary>
		private void InitializeCamera()
		{
			// Channel context is chosen when the left tool area shows the acquisition item or its
			// data context equals the experiment view model key, and only then is the camera taken
			// from the active experiment.
			if (ConfigurationManager.Instance.UIConfiguration.LeftToolArea.CurrentItem.Name == "Acquisition" ||
				ConfigurationManager.Instance.UIConfiguration.LeftToolArea.CurrentItem.DataContext == "TransactedExperimentViewModel")
			{
				isWorkingInChannelContext = true;
			}
			else
			{
				isWorkingInChannelContext = false;
			}

			if (isWorkingInChannelContext)
			{
				// Get active acquisition track from active acquisition experiment
				ObjectDataProvider dataProvider = ObjectNamespaceDictionary.Instance["TransactedExperimentViewModel"] as ObjectDataProvider;
				TransactedExperimentViewModel currentModel = (TransactedExperimentViewModel)dataProvider.Data;
				activeExperiment = currentModel.HardwareExperiment;

				ChannelViewModel currentChannel = currentModel.MultiTrackViewModel.GetLiveCameraChannel();
				if (currentChannel != null)
				{
					TrackViewModel currentTrack = currentChannel.OwnerViewModel as TrackViewModel;
					if (currentTrack != null)
					{
						acquisitionTrack = currentTrack.Setup;
					}

					// The camera device that is used by the channel
					Camera currentCamera = currentModel.AcquisitionModeViewModel.GetAcquisitionLiveCamera(currentChannel.SelectedImagingDevice) as Camera;
					// The camera stays unset when the channel's imaging device is not a Camera,
					// and Initialize then reports the dual camera as unavailable.
					if (currentCamera != null)
					{
						currentCamera.ConnectComplete();
						AdaptCameraToMatchChannels(currentCamera, acquisitionTrack);
						Camera = currentCamera;
					}
				}
			}
			else
			{
				Camera = AcquisitionDeviceManager.Instance.CameraOnly;
			}
		}

		/// <summary>
		/// Adapts the camera to match channel.
		/// </summary>
		/// <param name="camera">The camera.</param>
		/// <param name="track">The track.</param>
		private void AdaptCameraToMatchChannels(Camera camera, TrackSetup track)
		{
			if (camera == null || track == null)
				return;

			// Each channel with a camera frame setup sends its exposure to the master or the slave
			// camera by matching the device id. For example, channel A on the master id and
			// channel B on the slave id give each camera its own exposure. If two channels pick
			// the same camera, the later one wins, and channels matching neither camera are
			// skipped.
			foreach (ChannelSetup setup in track.Channels)
			{
				CameraFrameSetup frameSetup = setup.DataGrabberSetup as CameraFrameSetup;

				if (frameSetup != null)
				{
					if (frameSetup.SelectedImagingDevice == camera.ComponentId)
					{
						camera.ExposureTime = frameSetup.ExposureTime;
						camera.Apply();
					}
					else if (camera.SlaveCamera != null &&
							 //The "frameSetup.SelectedImagingDevice" is not the obvious as a slave camera.
							 //The block is inside a special case statement, where we are sure, that a slave camera and a master exists.
							 //The camera is a slave camera in a dual camera systems, and therefore the get camera component id return cam1 and cam2. The name is descriptive
							 frameSetup.SelectedImagingDevice == camera.SlaveCamera.ComponentId)
					{
						camera.SlaveCamera.ExposureTime = frameSetup.ExposureTime;
						camera.SlaveCamera.Apply();
					}
				}
			}
		}

		/// <summary>
		/// Starts the snap acquisition.
		/// </summary>
		/// <param name="acquiredImage">The acquired image.</param>
		private void StartSnapAcquisition(out ImageDocument acquiredImage)
		{
			// Any earlier snap is cancelled and detached first, so at most one acquisition
			// function reports back to this class.
			AbortSnapAcquisition();

			acquiredImage = new ImageDocument();

			snapFunction = camera.CreateAcquisitionFunction(acquiredImage);

			// Handlers are attached before ExecuteAsync so that an early completion or progress
			// report is not missed.
			snapFunction.Completed += CameraFunction_Completed;
			snapFunction.ProgressChanged += new UpdateProgressChangedEventHandler(CameraFunction_ProgressChanged);

			snapFunction.ExecuteAsync();
		}

		/// <summary>
		/// Aborts the snap acqusition.
		/// </summary>
		private void AbortSnapAcquisition()
		{
			if (snapFunction != null)
			{
				// Handlers are detached before Cancel, so anything the cancelled function raises
				// afterwards does not reach this class.
				snapFunction.Completed -= CameraFunction_Completed;
				snapFunction.ProgressChanged -= new UpdateProgressChangedEventHandler(CameraFunction_ProgressChanged);

				snapFunction.Cancel();
				snapFunction = null;
			}
		}

		/// <summary>
		/// Aborts the current calibration execution.
		/// </summary>
		private void AbortCalibration()
		{
			if (currenCalibrationFunction != null)
				CurrentCalibrationFunction.Cancel();
		}

		/// <summary>
		/// Handles the PropertyChanged event of the camera object.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void Camera_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Cameras the function_ completed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The e.</param>
		private void CameraFunction_Completed(object sender, FunctionCompletedEventArgs e)
		{
			// The function is cleared before listeners are notified, so a later Reset or
			// AbortSnapAcquisition does not cancel a finished acquisition.
			snapFunction.Completed -= CameraFunction_Completed;
			snapFunction.ProgressChanged -= new UpdateProgressChangedEventHandler(CameraFunction_ProgressChanged);
			snapFunction = null;

			OnAcquisitionCompleted(e);
		}

		/// <summary>
		/// Cameras the function_ progress changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="Zenlelio.Micro.Utilities.UpdateProgressChangedEventArgs"/> instance containing the event data.</param>
		private void CameraFunction_ProgressChanged(object sender, UpdateProgressChangedEventArgs e)
		{
			// The update arguments derive from ProgressChangedEventArgs, so they are passed on to
			// listeners unchanged.
			OnProgressChanged(e);
		}

		/// <summary>
		/// Called when [acquisition completed].
		/// </summary>
		/// <param name="e">The <see cref="Zenlelio.Micro.FunctionCompletedEventArgs"/> instance containing the event data.</param>
		private void OnAcquisitionCompleted(FunctionCompletedEventArgs e)
		{
			// The choice between snap image and live data only happens when someone has
			// subscribed, and subscribers run first, so they see SnapImage before UseSnapImage
			// changes.
			if (AcquisitionCompleted != null)
			{
				AcquisitionCompleted(this, e);

				// A result counts as usable only when the snap image has exactly two display
				// channels, one per camera; anything else falls back to live data.
				if (SnapImage != null && SnapImage.Metadata.DisplaySetting.Channels.Count == 2)
				{
					StopCameraLive(false);
					UseSnapImage = true; //The second calibration is recomended as default alignment mode
				}
				else
				{
					UseSnapImage = false; // If for any reason the snap acquisition fails live data is used as default for the channel alignment
					new UserInformation(UserInformationType.Warning, Localizer.Instance.GetString("DualCameraWizardCore_SnapAcquisitionFailed", "The snap acquisition failed. Please try again!"));
				}
			}
		}

		/// <summary>
		/// Called when [progress updated].
		/// </summary>
		/// <param name="e">The <see cref="System.ComponentModel.ProgressChangedEventArgs"/> instance containing the event data.</param>
		private void OnProgressChanged(ProgressChangedEventArgs e)
		{
			if (ProgressChanged != null)
			{
				ProgressChanged(this, e);
			}
		}

		/// <summary>
		/// Releases the hardware context.
		/// </summary>
		private void ReleaseHardwareContext()
		{
			if (hardwareContext != null)
			{
				// The context is returned to the allocator before it is disposed, and setting it
				// to null makes a second Reset skip this block.
				HardwareAllocator.Instance.Release(hardwareContext);
				hardwareContext.Dispose();
				hardwareContext = null;
			}
			// Runs even when the context was already released, so saving state is always turned
			// back on.
			Options.Instance.SetValue("IsSaveStateAllowed", true);
		}
		#endregion
	}
}
