/*
 * Decides whether each kind of acquisition run is active by combining the shared ExperimentManager
 * state with its own experimentType and running or paused flags. Each start method first stops the
 * modes that conflict with it, then passes a derived experiment and the matching ExperimentType to
 * StartExperimentInternal. The standard start path guards against re-entry with
 * IsStartExperimentClicked, checks disk space and can ask the user whether to go on. Live view
 * swaps the active camera, rewires the live document's event handlers and copies each track
 * channel's display settings. While the Recorder is recording and no panorama is running, starts
 * are recorded as asynchronous method calls so they can be replayed, and some starts also lock the
 * recorder.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Utilities;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
namespace Zenlelio.Micro.Acquisition.ViewModels
{
	public partial class TransactedExperimentViewModel : ExtendedViewModelBase, IHardwareContextDelegate, ICloseable
	{
		/// <summary>
		/// True only when the manager reports a running experiment, the last started type is Snap,
		/// and the local isExperimentRunning flag is set. If a run of another type is active, this
		/// returns false, and the next two properties work the same way for their own types.
		/// </summary>
		public bool IsSnapRunning
		{
			get
			{
				if (ExperimentManager.Instance.IsExperimentRunning && experimentType == ExperimentType.Snap)
				{
					return isExperimentRunning;
				}
				return false;
			}
		}

		public bool IsPreviewScanRunning
		{
			get
			{
				if (ExperimentManager.Instance.IsExperimentRunning && experimentType == ExperimentType.PreviewScan)
				{
					return isExperimentRunning;
				}
				return false;
			}
		}

		public bool IsIntervalValidationRunning
		{
			get
			{
				if (ExperimentManager.Instance.IsExperimentRunning && experimentType == ExperimentType.IntervalValidation)
				{
					return isExperimentRunning;
				}
				return false;
			}
		}

		/// <summary>
		/// Raises PropertyChanged only when the value actually changes, so setting the same value
		/// twice notifies once.
		/// </summary>
		public bool IsPanoramaRunning
		{
			get
			{
				return isPanoramaRunning;
			}
			private set
			{
				if (isPanoramaRunning != value)
				{
					isPanoramaRunning = value;
					OnPropertyChanged("IsPanoramaRunning");
				}
			}
		}

		/// <summary>
		/// The getter reports a pause only for Standard runs. A paused preview scan shows up in
		/// IsPreviewScanPaused instead.
		/// </summary>
		public bool IsExperimentPaused
		{
			get
			{
				if (ExperimentManager.Instance.IsExperimentPaused && experimentType == ExperimentType.Standard)
				{
					return isExperimentPaused;
				}
				return false;
			}
			// Unlike the other setters, this one raises PropertyChanged without comparing values,
			// and it also notifies IsExperimentNotRunningOrPaused because that property depends on
			// this one.
			private set
			{
				isExperimentPaused = value;
				OnPropertyChanged("IsExperimentPaused");
				OnPropertyChanged("IsExperimentNotRunningOrPaused");
			}
		}

		/// <summary>
		/// PausePreviewScan reads this to avoid pausing a preview scan that is already paused.
		/// </summary>
		public bool IsPreviewScanPaused
		{
			get
			{
				if (ExperimentManager.Instance.IsExperimentPaused && experimentType == ExperimentType.PreviewScan)
				{
					return isExperimentPaused;
				}
				return false;
			}
		}

		public bool IsSmartSetupActive
		{
			get
			{
				return isSmartSetupActive;
			}
			// StartSmartSetup holds this true while it initializes and shows the smart setup
			// window.
			private set
			{
				if (isSmartSetupActive != value)
				{
					isSmartSetupActive = value;
					OnPropertyChanged("IsSmartSetupActive");
				}
			}
		}

		public bool IsTilesAvailable
		{
			get
			{
				return isTilesAvailable;
			}
			private set
			{
				if (isTilesAvailable != value)
				{
					isTilesAvailable = value;
					OnPropertyChanged("IsTilesAvailable");
				}
			}
		}

		public bool IsPanoramaAvailable
		{
			get
			{
				return isPanoramaAvailable;
			}
			private set
			{
				if (isPanoramaAvailable != value)
				{
					isPanoramaAvailable = value;
					OnPropertyChanged("IsPanoramaAvailable");
				}
			}
		}

		/// <summary>
		/// If the access rights define an "Experiment" category, returns its NoAccess list.
		/// Otherwise it builds a new empty list on each call, so any change made to that returned
		/// list is not kept.
		/// </summary>
		public List<long> GroupsWithNoFunctionAccess
		{
			get
			{
				if (GUIAccessRights.Instance.DocumentCategories.Contains("Experiment"))
				{
					return GUIAccessRights.Instance.DocumentCategories["Experiment"].NoAccess;
				}
				return new List<long>();
			}
		}

		public bool ShowAutofocusErrorAsWarning
		{
			get;
			internal set;
		}

		/// <summary>
		/// Plain pass-through with no PropertyChanged, so bindings are not told when code sets it.
		/// </summary>
		public bool TimelineEditorSnapping
		{
			get
			{
				return timelineEditorSnapping;
			}
			set
			{
				timelineEditorSnapping = value;
			}
		}

		/// <summary>
		/// Like TimelineEditorSnapping, this setter raises no change notification.
		/// </summary>
		public bool PreventLiveImageContainer
		{
			get
			{
				return preventLiveImageContainer;
			}
			set
			{
				preventLiveImageContainer = value;
			}
		}

		/// <summary>
		/// True only when hardware use is allowed and channel support is not deactivated.
		/// StartAutoFocus uses it to choose between applying the "Before" hardware setting first
		/// and starting autofocus directly.
		/// </summary>
		internal static bool AreAutomatismsEnabled
		{
			get
			{
				if (IsHardwareUsageAllowed)
				{
					return !AcquisitionOptions.IsChannelSupportDeactivated;
				}
				return false;
			}
		}

		/// <summary>
		/// False only when the option turns off after-automatisms during live, a live camera
		/// exists, and that camera is currently live. StartSnap uses the false case to pull the
		/// after-settings out of the snap experiment.
		/// </summary>
		internal static bool AreAutomaticAfterSettingsAllowed
		{
			get
			{
				if (AcquisitionOptions.AreAfterAutomatismsDeactivatedWhileLive && liveCamera != null)
				{
					return !liveCamera.IsLiveRunning;
				}
				return true;
			}
		}

		internal static bool IsLiveAutomaticallyStarted
		{
			get
			{
				return AcquisitionOptions.IsLiveAutomaticallyStarted;
			}
		}

		internal ImagingDevice LiveCamera
		{
			get
			{
				return liveCamera;
			}
		}

		/// <summary>
		/// Created on first access, so callers never get null.
		/// </summary>
		internal ObservableCollection<ImageDocument> ExperimentImageDocuments
		{
			get
			{
				if (experimentImageDocuments == null)
				{
					experimentImageDocuments = new ObservableCollection<ImageDocument>();
				}
				return experimentImageDocuments;
			}
		}

		/// <summary>
		/// Defaults removeEqualValueParameters to true. StartAutoFocus calls the longer overload
		/// with false instead.
		/// </summary>
		public static HardwareFunction GetMergedHardwareSettingFunction(HardwareExperiment experiment, TrackSetup track, ChannelSetup channel, string executionTime)
		{
			return GetMergedHardwareSettingFunction(experiment, track, channel, executionTime, removeEqualValueParameters: true);
		}

		/// <summary>
		/// Wraps the merged request for this experiment, track, channel and execution time in a
		/// HardwareFunction, ready to execute.
		/// </summary>
		public static HardwareFunction GetMergedHardwareSettingFunction(HardwareExperiment experiment, TrackSetup track, ChannelSetup channel, string executionTime, bool removeEqualValueParameters)
		{
			return new HardwareFunction(GetMergedHardwareSettingRequest(experiment, track, channel, executionTime, removeEqualValueParameters));
		}

		/// <summary>
		/// Closes the contrast window if it is visible before smart setup opens. The flag is true
		/// during Initialize and Show and is cleared once Show returns.
		/// </summary>
		public void StartSmartSetup()
		{
			Window window = WindowManager.GetWindow("ContrastBaseWindow");
			if (window != null && window.IsVisible)
			{
				window.Close();
			}
			IsSmartSetupActive = true;
			SmartSetupViewModel.Initialize();
			WindowManager.Show("SmartSetup");
			IsSmartSetupActive = false;
		}

		/// <summary>
		/// Opens the panorama view only when a panorama is available and activated and nothing is
		/// running or already in panorama. In every other case it starts the standard experiment.
		/// </summary>
		public void StartInteractiveOrStandardExperiment()
		{
			if (!IsPanoramaRunning && IsPanoramaAvailable && PanoramaViewModel.IsActivated && !isExperimentRunning)
			{
				PanoramaViewModel.OpenPanoramaView();
			}
			else
			{
				StartExperiment();
			}
		}

		public StartExperimentResult StartExperiment()
		{
			return StartExperiment(hardwareExperiment);
		}

		/// <summary>
		/// Flow: guard against re-entry, stop any other mode, copy the autofocus depth of focus,
		/// check disk space, start a shortened copy of the experiment, then record the start.
		/// </summary>
		public StartExperimentResult StartExperiment(HardwareExperiment experiment)
		{
			// IsStartExperimentClicked works as a re-entry guard. A second call while one is
			// already in progress returns at once and changes no state.
			if (IsStartExperimentClicked)
			{
				return StartExperimentResult.ExperimentAlreadyRunning;
			}
			if (IsExperimentRunning)
			{
				IsStartExperimentClicked = false;
				return StartExperimentResult.ExperimentAlreadyRunning;
			}
			// Set before the other modes are stopped, so any start request that arrives during
			// those stops is turned away by the guard above.
			IsStartExperimentClicked = true;
			// Only one acquisition mode runs at a time, so live, continuous, snap, preview scan
			// and interval validation are all stopped before the standard run.
			if (IsLiveRunning)
			{
				StopLive();
			}
			if (IsContinuousRunning)
			{
				StopContinuous();
			}
			if (IsSnapRunning)
			{
				StopSnap();
			}
			if (IsPreviewScanRunning)
			{
				StopPreviewScan();
			}
			if (IsIntervalValidationRunning)
			{
				StopTimeSeriesMinimumIntervalValidation();
			}
			try
			{
				// The blocker is added under a fixed key and always removed in the finally block,
				// even if copying the depth of focus throws.
				experiment.AddModificationBlocker("TransactedExperimentViewModel.StartExperiment");
				// The depth of focus is copied only when an autofocus view model exists.
				if (autofocusViewModel != null)
				{
					AutofocusViewModel.SoftwareAutofocusSetup.DepthOfFocus = AutofocusViewModel.DepthOfFocus;
				}
			}
			finally
			{
				experiment.RemoveModificationBlocker("TransactedExperimentViewModel.StartExperiment");
			}
			// A fixed 10485760 is taken off the estimate before the check. For example, an
			// estimate of 20971520 is checked as 10485760.
			double valueToCheck = GetRequiredDiskSpace(experiment, TimeSeriesViewModel.IsLongAsPossible) - 10485760.0;
			string arg = StorageViewModel.GetCurrentDirectoryPath(experiment);
			// The user is asked only when space is short. Answering No clears the guard and
			// returns Failed, while Yes goes on with the start.
			if (!GetDiskSpaceSufficiency(arg, valueToCheck) && ExtendedMessageBox.Show(Localizer.Instance.GetGroupedString("AcquisitionGeneralControl", "ExperimentExceedsDiskspaceMessage", "The available disk space at the chosen path is not sufficient for this experiment.\n\nWould you still like to continue with the experiment until the disk space is exhausted?"), Localizer.Instance.GetGroupedString("AcquisitionGeneralControl", "ExperimentExceedsDiskspaceTitle", "Experiment Size Exceeds Available Disk Space"), MessageBoxButton.YesNo) == MessageBoxResult.No)
			{
				IsStartExperimentClicked = false;
				return StartExperimentResult.Failed;
			}
			// isExperimentActive stays false during the start attempt and is set true only after
			// StartExperimentInternal succeeds.
			isExperimentActive = false;
			if (!StartExperimentInternal(HardwareExperimentFactory.GetShortenedExperiment(experiment), ExperimentType.Standard))
			{
				IsStartExperimentClicked = false;
				return StartExperimentResult.Failed;
			}
			// Recorded under the name StartInteractiveOrStandardExperiment, so a replay goes
			// through the panorama check again. The recorder is then locked.
			if (Recorder.Instance.IsRecording && !IsPanoramaRunning)
			{
				RecordedAction value = new RecordedAction("StartInteractiveOrStandardExperiment", RecordedActionType.ExperimentExecution, experiment);
				Recorder.Instance.TryRecordAction(value);
				Recorder.Instance.IsLocked = true;
			}
			isExperimentActive = true;
			return StartExperimentResult.Started;
		}

		public void StartAutoFocus()
		{
			// Returns without any message when there is no autofocus view model or autofocus is
			// already running.
			if (autofocusViewModel == null || IsAutofocusRunning)
			{
				return;
			}
			if (autoFocus == null || (!isSoftwareAutofocusAvailable && !isHardwareAutofocusAvailable))
			{
				LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, Localizer.Instance.GetGroupedString("AcquisitionGeneralControl", "AutoFocusNotAvailableTitle", "Autofocus not Available"), Localizer.Instance.GetGroupedString("AcquisitionGeneralControl", "AutoFocusNotAvailableMessage", "There is no autofocus available. Please check your hardware.")));
				return;
			}
			ChannelViewModel referenceChannel = GetReferenceChannel();
			if (referenceChannel == null)
			{
				LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, Localizer.Instance.GetGroupedString("AcquisitionGeneralControl", "AutoFocusMissingChannelTitle", "Missing Reference Channel"), Localizer.Instance.GetGroupedString("AcquisitionGeneralControl", "AutoFocusMissingChannelMessage", "There is no autofocus reference channel available. Please add a valid channel.")));
				return;
			}
			// Passes showMessageBoxAsWarning as true, and stops here if autofocus is not possible
			// on the reference channel's device.
			if (!FocusHelper.CheckAutoFocusPossibility(referenceChannel.SelectedImagingDevice, showWarningMessage: true))
			{
				return;
			}
			// When the reference channel does not belong to a TrackViewModel, the earlier
			// autofocusTrackSetup is kept and used below.
			if (referenceChannel.OwnerViewModel is TrackViewModel trackViewModel)
			{
				autofocusTrackSetup = trackViewModel.Setup;
			}
			// Before live starts automatically, the autofocus track is selected and every other
			// track is deselected, so StartLive picks that track's camera.
			if (IsLiveAutomaticallyStarted && !IsLiveRunning)
			{
				autofocusTrackSetup.IsSelected = true;
				MultiTrackViewModel.DeselectAllBut(autofocusTrackSetup);
				StartLive();
			}
			if (AreAutomatismsEnabled)
			{
				// Passes false for removeEqualValueParameters, unlike the shorter overload.
				// Autofocus then goes on in AutoFocusBeforeSettingFunction_Completed once the
				// asynchronous function completes.
				HardwareFunction hardwareFunction = GetMergedHardwareSettingFunction(hardwareExperiment, autofocusTrackSetup, referenceChannel.Setup, "Before", removeEqualValueParameters: false);
				hardwareFunction.Completed += AutoFocusBeforeSettingFunction_Completed;
				hardwareFunction.ExecuteAsync();
			}
			else
			{
				StartAutoFocusInternal();
			}
			// Recorded right after autofocus is started, without waiting for the asynchronous work
			// to finish.
			if (Recorder.Instance.IsRecording && !IsPanoramaRunning)
			{
				RecordedAction value = new RecordedAction("StartAutoFocus", RecordedActionType.ExperimentExecution, ActiveExperiment);
				Recorder.Instance.TryRecordAction(value);
			}
		}

		public void StartAutoExposure()
		{
			// Does nothing when there is no hardware experiment.
			if (hardwareExperiment != null)
			{
				// The action is recorded and the recorder locked before live is started and before
				// the measurement begins.
				if (Recorder.Instance.IsRecording && !IsPanoramaRunning)
				{
					RecordedAction value = new RecordedAction("StartAutoExposure", RecordedActionType.ExperimentExecution, hardwareExperiment);
					Recorder.Instance.TryRecordAction(value);
					Recorder.Instance.IsLocked = true;
				}
				if (IsLiveAutomaticallyStarted && !IsLiveRunning)
				{
					StartLive();
				}
				// With multi-track active, the multi-track view model runs the exposure
				// measurement. Otherwise the selected camera works out its own exposure time.
				if (IsMultiTrackActivated)
				{
					MultiTrackViewModel.StartExposureMeasure(true);
				}
				else
				{
					AcquisitionModeViewModel.SelectedCameraViewModel.CalculateExposureTime();
				}
			}
		}

		public void StartLive()
		{
			Log.Debug("StartLive()");
			// wasRecorderLocked keeps the recorder's previous lock state, so it can be put back
			// after continuous and preview scan have been stopped under the lock.
			bool wasRecorderLocked = false;
			if (Recorder.Instance.IsRecording && !IsPanoramaRunning)
			{
				wasRecorderLocked = Recorder.Instance.IsLocked;
				Recorder.Instance.IsLocked = true;
			}
			try
			{
				StopContinuous();
				StopPreviewScan();
			}
			finally
			{
				// The lock state is restored only if recording is still on, and it is restored
				// even when a stop throws.
				if (Recorder.Instance.IsRecording)
				{
					Recorder.Instance.IsLocked = wasRecorderLocked;
				}
			}
			liveChannelViewModel = MultiTrackViewModel.GetLiveCameraChannel();
			if (liveChannelViewModel == null)
			{
				LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, Localizer.Instance.GetGroupedString("AcquisitionGeneralControl", "ChannelNotAvailableTitle", "Channel not Available"), Localizer.Instance.GetGroupedString("AcquisitionGeneralControl", "ChannelNotAvailableMessage", "There is no channel with a suitable camera available. Please add a valid channel with the correct camera.")));
				return;
			}
			// When the channel's device does not give a Camera, an error is logged and StopLive
			// runs before returning.
			if (!(AcquisitionModeViewModel.GetAcquisitionLiveCamera(liveChannelViewModel.SelectedImagingDevice) is Camera camera))
			{
				LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, Localizer.Instance.GetGroupedString("AcquisitionGeneralControl", "CameraNotAvailableTitle", "Camera not Available"), Localizer.Instance.GetGroupedString("AcquisitionGeneralControl", "CameraNotAvailableMessage", "The camera of the selected channel is not available or alive. Please choose a valid camera for the selected channel.")));
				StopLive();
				return;
			}
			// The previous live camera is torn down first. If it is running, the stop is marked as
			// part of a restart and the stop buffer is cleared before StopLive.
			if (liveCamera != null)
			{
				if (liveCamera.IsLiveRunning)
				{
					isStopStartLiveTriggered = true;
					stopLiveHardwareSettingBuffer = null;
					liveCamera.StopLive();
				}
				// The handlers are detached before the document is closed, so
				// LiveImageDocument_Closed does not run for this close.
				liveCamera.LiveImageDocument.Closed -= LiveImageDocument_Closed;
				liveCamera.LiveImageDocument.PropertyChanged -= LiveImageDocument_PropertyChanged;
				DocumentContainerArea.Instance.CloseItem(liveCamera.LiveImageDocument);
			}
			// If the channel is not owned by a TrackViewModel, the earlier liveTrackSetup stays in
			// place, and the display loop at the end reads it.
			if (liveChannelViewModel.OwnerViewModel is TrackViewModel trackViewModel)
			{
				liveTrackSetup = trackViewModel.Setup;
			}
			ParameterCollection deviceParameters = liveChannelViewModel.GetDeviceParameters(camera);
			// The mode view model's handlers are removed for the merge of channel parameters into
			// the camera, then reattached before ApplyAll sends the merged values.
			AcquisitionModeViewModel.UnsetHandlers(camera);
			camera.TargetParameterGroup.Merge(deviceParameters);
			AcquisitionModeViewModel.SetHandlers(camera);
			camera.ApplyAll();
			liveCamera = camera;
			liveCamera.LiveImageDocument.Closed += LiveImageDocument_Closed;
			liveCamera.LiveImageDocument.PropertyChanged += LiveImageDocument_PropertyChanged;
			liveCamera.LiveImageDocument.Metadata.Scaling = LiMiScalingManager.GetScalingForLiveFromCamera(liveCamera);
			// The live document is shown in a container only when IsLiveImageContainerAllowed
			// agrees, but the camera starts live either way.
			if (IsLiveImageContainerAllowed())
			{
				DocumentContainerArea.Instance.Add(new DocumentContainer(liveCamera.LiveImageDocument)
				{
					ContainedImageType = ImageDocumentType.Live
				});
			}
			// The hardware context's active camera is set before live starts.
			SetActiveCameraOfHardwareContext(liveCamera.ComponentId);
			liveCamera.StartLive();
			// While a panorama is running, the start is recorded as PanoramaExperiment. Otherwise
			// it is recorded as StartLive.
			if (Recorder.Instance.IsRecording && IsPanoramaRunning)
			{
				RecordedAction value = new RecordedAction("PanoramaExperiment", RecordedActionType.ExperimentExecution, ActiveExperiment);
				Recorder.Instance.TryRecordAction(value);
			}
			else if (Recorder.Instance.IsRecording)
			{
				RecordedAction value2 = new RecordedAction("StartLive", RecordedActionType.ExperimentExecution, ActiveExperiment);
				Recorder.Instance.TryRecordAction(value2);
			}
			// Configures display channels only where the track has a channel at the same index.
			// For example, a 2-channel track with 3 display channels sets channels 0 and 1 in
			// Color and leaves channel 2 alone, while a 1-channel track sets channel 0 to
			// Grayscale.
			for (int i = 0; i < liveCamera.LiveImageDocument.Metadata.DisplaySetting.Channels.Count; i++)
			{
				if (liveTrackSetup.Channels.Count > i)
				{
					if (liveTrackSetup.Channels.Count == 1)
					{
						liveCamera.LiveImageDocument.Metadata.DisplaySetting.Channels[i].ColorMode = ChannelColorModes.Grayscale;
					}
					else
					{
						liveCamera.LiveImageDocument.Metadata.DisplaySetting.Channels[i].ColorMode = ChannelColorModes.Color;
					}
					SetLiveImageDisplaySettings(liveCamera.LiveImageDocument.Metadata.DisplaySetting.Channels[i], liveTrackSetup.Channels[i]);
				}
			}
		}

		public StartExperimentResult StartContinuous()
		{
			if (IsContinuousRunning)
			{
				return StartExperimentResult.ExperimentAlreadyRunning;
			}
			Log.Debug("StartContinuous()");
			// Stops only live and preview scan. The FPS counter starts only after
			// StartExperimentInternal succeeds.
			if (IsLiveRunning)
			{
				StopLive();
			}
			if (IsPreviewScanRunning)
			{
				StopPreviewScan();
			}
			if (!StartExperimentInternal(HardwareExperimentFactory.GetContinuousExperiment((HardwareExperiment)ActiveExperiment), ExperimentType.Continuous))
			{
				return StartExperimentResult.Failed;
			}
			continuousFPSCounter.Start();
			if (Recorder.Instance.IsRecording && !IsPanoramaRunning)
			{
				RecordedAction value = new RecordedAction("StartContinuous", RecordedActionType.ExperimentExecution, ActiveExperiment);
				Recorder.Instance.TryRecordAction(value);
			}
			return StartExperimentResult.Started;
		}

		public StartExperimentResult StartSnap()
		{
			if (IsSnapRunning)
			{
				return StartExperimentResult.ExperimentAlreadyRunning;
			}
			Log.Debug("StartSnap()");
			HardwareExperiment snapExperiment = HardwareExperimentFactory.GetSnapExperiment((HardwareExperiment)ActiveExperiment);
			// CloseLiveAfterSnap defaults to true when the option is not set.
			bool value = Options.Instance.GetValue("CloseLiveAfterSnap", defaultValue: true);
			// When live stays open and after-settings are not allowed, the snap experiment's
			// after-settings are merged into one setting, removed from the experiment, and handed
			// to PostponeHardwareSetting.
			if (snapExperiment != null && IsLiveRunning && !AreAutomaticAfterSettingsAllowed && !value)
			{
				HardwareSetting hardwareSetting = new HardwareSetting();
				if (snapExperiment.CurrentExperimentBlock is AcquisitionBlock acquisitionBlock)
				{
					if (acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) is MultiTrackSetup multiTrackSetup)
					{
						// Tracks are walked from last to first, and only the last activated track
						// is looked at. For example, with tracks 0 to 2 where only 2 is
						// deactivated, just track 1's after-setting is taken, and the loop stops
						// at track 1 even if its name is empty.
						for (int trackIndex = multiTrackSetup.Tracks.Count - 1; trackIndex >= 0; trackIndex--)
						{
							if (multiTrackSetup.Tracks[trackIndex].IsActivated)
							{
								if (string.IsNullOrEmpty(multiTrackSetup.Tracks[trackIndex].AfterHardwareSettingName))
								{
									break;
								}
								hardwareSetting.Merge(HardwareExperimentFactory.GetHardwareSetting(snapExperiment, multiTrackSetup.Tracks[trackIndex].AfterHardwareSettingName), merge: true);
								HardwareExperimentFactory.RemoveHardwareSetting(snapExperiment, multiTrackSetup.Tracks[trackIndex].AfterHardwareSettingName);
								multiTrackSetup.Tracks[trackIndex].AfterHardwareSettingName = string.Empty;
								break;
							}
						}
					}
					// A time series after-setting is taken only when the time series is activated
					// and has a non-empty setting name.
					if (acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) is TimeSeriesSetup timeSeriesSetup && timeSeriesSetup.IsActivated && !string.IsNullOrEmpty(timeSeriesSetup.AfterHardwareSettingName))
					{
						hardwareSetting.Merge(HardwareExperimentFactory.GetHardwareSetting(snapExperiment, timeSeriesSetup.AfterHardwareSettingName), merge: true);
						HardwareExperimentFactory.RemoveHardwareSetting(snapExperiment, timeSeriesSetup.AfterHardwareSettingName);
						timeSeriesSetup.AfterHardwareSettingName = string.Empty;
					}
				}
				// The experiment-level after-setting is handled last and merged into the same
				// combined setting.
				if (!string.IsNullOrEmpty(snapExperiment.AfterHardwareSettingName))
				{
					hardwareSetting.Merge(HardwareExperimentFactory.GetHardwareSetting(snapExperiment, snapExperiment.AfterHardwareSettingName), merge: true);
					HardwareExperimentFactory.RemoveHardwareSetting(snapExperiment, snapExperiment.AfterHardwareSettingName);
					snapExperiment.AfterHardwareSettingName = string.Empty;
				}
				PostponeHardwareSetting(hardwareSetting);
			}
			if (!StartExperimentInternal(snapExperiment, ExperimentType.Snap))
			{
				return StartExperimentResult.Failed;
			}
			// After a successful snap, live is stopped but the live image window is left open.
			if (value)
			{
				StopLiveInternal(false);
			}
			return StartExperimentResult.Started;
		}

		public StartExperimentResult StartPreviewScan()
		{
			if (IsPreviewScanRunning)
			{
				return StartExperimentResult.ExperimentAlreadyRunning;
			}
			Log.Debug("StartPreviewScan()");
			// Live and continuous are stopped. The sample holder for the scan comes from
			// TilesViewModel.
			if (IsLiveRunning)
			{
				StopLive();
			}
			if (IsContinuousRunning)
			{
				StopContinuous();
			}
			if (!StartExperimentInternal(HardwareExperimentFactory.GetPreviewScanExperiment((HardwareExperiment)ActiveExperiment, TilesViewModel.GetSampleHolderForPreviewScan()), ExperimentType.PreviewScan))
			{
				return StartExperimentResult.Failed;
			}
			return StartExperimentResult.Started;
		}

		public StartExperimentResult StartTimeSeriesMinimumIntervalValidation()
		{
			if (IsIntervalValidationRunning)
			{
				return StartExperimentResult.ExperimentAlreadyRunning;
			}
			Log.Debug("StartTimeSeriesMinimumIntervalValidation()");
			if (!StartExperimentInternal(HardwareExperimentFactory.GetTimeSeriesMinimumIntervalValidationExperiment((HardwareExperiment)ActiveExperiment), ExperimentType.IntervalValidation))
			{
				return StartExperimentResult.Failed;
			}
			// Stored only after a successful start, taken from the active experiment's current
			// block.
			timeSeriesIntervalValidationSafe = ((HardwareExperiment)ActiveExperiment).CurrentExperimentBlock as AcquisitionBlock;
			return StartExperimentResult.Started;
		}

		public void PauseExperiment()
		{
			// Reads the raw fields instead of the type-gated properties, so a running experiment
			// of any type can be paused. Only this pause is recorded.
			if (!isExperimentPaused && isExperimentRunning)
			{
				ExperimentManager.Instance.PauseExperiment();
				if (Recorder.Instance.IsRecording && !IsPanoramaRunning)
				{
					RecordedAction value = new RecordedAction("PauseExperiment", RecordedActionType.ExperimentExecution, ActiveExperiment);
					Recorder.Instance.TryRecordAction(value);
				}
			}
		}

		public void PausePreviewScan()
		{
			// Uses the preview-scan-gated properties, so it acts only on a running preview scan
			// that is not already paused.
			if (!IsPreviewScanPaused && IsPreviewScanRunning)
			{
				ExperimentManager.Instance.PauseExperiment();
			}
		}
	}
}
