/*
 * Runs the scan step of a scan profile wizard: on entry it binds the scan camera's parameter set
 * to the profile's first acquisition block, waits for the slide scanner to settle, and only then
 * runs a second setup phase for triggers, focus-map values and the image preview. The step and the
 * wizard share the working camera parameter collection, the acquisition mode setup and the
 * wizard's AllConfigurationsSettled flag, which also controls whether the user can move between
 * steps. Preview changes come from live and snap state events, and camera switches come from the
 * UI. On ending, it rejects channels that use different cameras, and on end it writes camera,
 * hardware and focus state back into the profile.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;

using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.UI.Configuration;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// The step's state is filled by BeginStepCore, so SetNewCamera, ConfigureImageViewControl and
    /// EndStepCore assume that BeginStepCore has already run for the current profile.
    /// </summary>
    public class ScanProfileWizardStepScan : WizardStepBase
    {
        /// <summary>
        /// The scanner position is cast to int and compared against this threshold. The second
        /// setup phase waits until the position is at or above it.
        /// </summary>
        private const int MinOperatingAreaScanPosition = 32;

        /// <summary>
        /// This is the parent wizard cast with "as", so it is null when the parent is not a
        /// ScanProfileWizard. Almost every member dereferences it without a check.
        /// </summary>
        private ScanProfileWizard wizscanProfileWizard;
        /// <summary>
        /// This is the acquisition mode setup of the scan experiment's first block. It is resolved
        /// in BeginStepCore and later read and changed to track which imaging device is selected.
        /// </summary>
        private AcquisitionModeSetup acquisitionModeSetup;
        /// <summary>
        /// This holds the DataGrabberSetup of the last channel visited in the first track, cast to
        /// CameraFrameSetup. It is null when that channel has no camera frame setup, and it keeps
        /// its old value when the block has no multitrack setup.
        /// </summary>
        private CameraFrameSetup cameraFrameSetup;
        /// <summary>
        /// This is the working parameter set of the selected camera. The same instance is given to
        /// the wizard as CameraParameterCollection, so changes made here are visible there.
        /// </summary>
        private ParameterCollection cameraParameterCollection;

        public ScanProfileWizardStepScan(WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            // The step registers itself with the global object observer as soon as it is created.
            ObjectObserver.Instance.Register(this);

            // Finish and both navigation directions start enabled. BeginStepCore later ties
            // navigation to the wizard's AllConfigurationsSettled flag.
            ParentWizard.IsFinishEnabled  = true;
            CanMoveToNextStep = true;
            CanMoveToPreviousStep = CanMoveToNextStep;
            wizscanProfileWizard = parentWizard as ScanProfileWizard;
        }

        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            // The handler is attached before AllConfigurationsSettled is cleared below. That way
            // the change can disable navigation at once, if the wizard raises PropertyChanged for
            // it.
            wizscanProfileWizard.PropertyChanged += OnWizscanProfileWizardPropertyChanged;

            if (log.IsDebugEnabled)
            {
                log.Debug("ScanProfileWizardStepScan: BeginStepCore: FocusMapType = Scan!");
            }

            // Clearing the flag marks the step as busy until BeginStepCore2nd sets it to true
            // again, either directly or after the stage settles.
            wizscanProfileWizard.AllConfigurationsSettled = false;

            // Copy Parameters from pollux wizard if they are empty (createFromPreview or LoadProtocol)
            wizscanProfileWizard.HelpId = wizscanProfileWizard.IsFluorescense ? "9061" : "9055";

            // Only the first experiment block is looked at, and it is assumed to be an
            // AcquisitionBlock. Any other type leaves scanBlock null, and the next line would
            // throw.
            var scanBlock = wizscanProfileWizard.WorkScanProfile.ScanExperiment.ExperimentBlocks[0] as AcquisitionBlock;
            acquisitionModeSetup = scanBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
            // If the profile already selects the scan camera, its stored parameter set is reused
            // as it is.
            if (acquisitionModeSetup.SelectedImagingDevice == wizscanProfileWizard.CameraScan.ComponentId)
            {
                cameraParameterCollection = acquisitionModeSetup.DetectorsParameterGroup.Find(acquisitionModeSetup.SelectedImagingDevice);
            }
            else
            {
                log.InfoFormat("ScanProfileWizardStepScan: wrong scan camera configured! Use {0} camera.", wizscanProfileWizard.CameraScan.Name);
                // Otherwise the stored set for the scan camera is looked up. If none exists, a
                // clone of its current hardware parameters, with meta and read-only entries
                // stripped, is added to the profile. The scan camera then becomes the selected
                // device.
                cameraParameterCollection = acquisitionModeSetup.DetectorsParameterGroup.Find(wizscanProfileWizard.CameraScan.ComponentId);
                if (cameraParameterCollection == null)
                {
                    cameraParameterCollection = wizscanProfileWizard.CameraScan.ActualParameterGroup[0].Clone();
                    wizscanProfileWizard.RemoveMetaAndReadOnlyParameters(ref cameraParameterCollection);
                    acquisitionModeSetup.DetectorsParameterGroup.Add(cameraParameterCollection);
                }
                acquisitionModeSetup.SelectedImagingDevice = wizscanProfileWizard.CameraScan.ComponentId;
            }

            // Camera parameters saved in the channels of the first track are merged into the
            // working set. The break after one track means that later tracks never contribute.
            var multiTrackSetup = scanBlock.GetDimensionSetup(typeof(MultiTrackSetup));
            if (multiTrackSetup != null)
            {
                var tracks = multiTrackSetup as MultiTrackSetup;
                foreach (TrackSetup trackSetup in tracks.Tracks)
                {
                    foreach (ChannelSetup channelSetup in trackSetup.Channels)
                    {
                        cameraFrameSetup = channelSetup.DataGrabberSetup as CameraFrameSetup;
                        if (cameraFrameSetup != null)
                        {
                            cameraParameterCollection.Merge(cameraFrameSetup.DeviceParameters);
                        }
                    }
                    break;
                }
            }

            // Connect event for scanstage in case of scan tile
            ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;
            // Removing the handler before adding it keeps it attached at most once when the step
            // is entered again.
            ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled += SlideScannerPositionSettled;
            // This may move the stage. If no move is needed, the wizard is expected to set
            // AllConfigurationsSettled before returning, and the second phase then runs right
            // away. Otherwise SlideScannerPositionSettled starts it later.
            wizscanProfileWizard.EnsureRightStagePosition();

            if (wizscanProfileWizard.AllConfigurationsSettled)
            {
                // Stage is settled. It was set in EnsureRightStagePosition is this is needed
                // Disconnect event
                ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;
                // The handler was detached just above, so the second phase runs only once on this
                // path.
                BeginStepCore2nd();
            }
        }

        /// <summary>
        /// This is the second setup phase. It runs once the stage is in place, and it finishes by
        /// setting AllConfigurationsSettled, which re-enables navigation through
        /// OnWizscanProfileWizardPropertyChanged.
        /// </summary>
        protected void BeginStepCore2nd()
        {
            // Only for TO5 cameras the focusmap or collectdata are possible!
            if (!wizscanProfileWizard.IsFluorescense)
            {
                // In non-fluorescence mode, the focus map is set to the scan type and its
                // autofocus values are loaded from the profile. In fluorescence mode, focus-map
                // setup is switched off.
                wizscanProfileWizard.FocusMapType = ScanProfileWizard.PolluxExperimentType.Scan;
                SetupAutoFocusParameter();
            }
            else
            {
                wizscanProfileWizard.FocusMapViewModel.IsFocusMapSetup = false;
            }

            // The same trigger rules are written both into the stored parameter set and into the
            // camera's target parameters. In fluorescence mode, AutomaticTriggerControl is true
            // and Trigger is false. In the other mode it is the reverse. A parameter that is
            // absent is skipped.
            Parameter param = cameraParameterCollection.Find("AutomaticTriggerControl");
            if (param != null)
            {
                param.SetValue(wizscanProfileWizard.IsFluorescense ? true : false);
            }
            // This is the camera's own target group, so the scan camera hardware gets the same
            // value that is stored in the profile.
            param = wizscanProfileWizard.CameraScan.TargetParameterGroup.Find(wizscanProfileWizard.CameraScan.ComponentId, "AutomaticTriggerControl");
            if (param != null)
            {
                param.SetValue(wizscanProfileWizard.IsFluorescense);
            }

            param = cameraParameterCollection.Find("Trigger");
            if (param != null)
            {
                param.SetValue(wizscanProfileWizard.IsFluorescense ? false : true);
            }
            param = wizscanProfileWizard.CameraScan.TargetParameterGroup.Find(wizscanProfileWizard.CameraScan.ComponentId, "Trigger");
            if (param != null)
            {
                param.SetValue(!wizscanProfileWizard.IsFluorescense);
            }

            if (wizscanProfileWizard.IsFluorescense)
            {
                // Set Experiment in transacted experiment view for FocusMap live image
                HardwareExperiment experiment = wizscanProfileWizard.WorkScanProfile.GetExperiment(ScanExperiments.FocusMap);
                // The fluorescence focus experiment becomes the shared active experiment.
                // ConfigureImageViewControl later derives its snap experiment from this one.
                TransactedExperimentViewModel.ActiveExperiment = experiment;

                // The z-stack is centred before its activation state is restored from the
                // profile's MakeZStack setting.
                wizscanProfileWizard.TransactedExperimentVM.ZStackViewModel.SetCenter();

                // Turn of the live image, because this should only be open in the scan profile wizard
                wizscanProfileWizard.TransactedExperimentVM.PreventLiveImageContainer = true;

                wizscanProfileWizard.TransactedExperimentVM.ZStackViewModel.IsActivated = wizscanProfileWizard.WorkScanProfile.MakeZStack;
                // An empty path makes the next non-live preview show a blank document until a new
                // snap sets this value.
                wizscanProfileWizard.LastGeneratedSnapImage = string.Empty;

                // Register to live button to change the 2D image in the viewer to live
                wizscanProfileWizard.TransactedExperimentVM.PropertyChanged += TransactedExperimentViewModel_PropertyChanged;
                // The live and snap events of the transacted view model drive the preview from now
                // on. EndStepCore detaches this handler again.
                wizscanProfileWizard.FocusMapViewModel.AllConfigurationsSettled = true;
            }

            // The working set and the scan camera are published to the wizard before the preview
            // is built. The preview starts as live only in non-fluorescence mode.
            wizscanProfileWizard.CameraParameterCollection = cameraParameterCollection;
            wizscanProfileWizard.SelectedCamera = wizscanProfileWizard.CameraScan.ComponentId;

            ConfigureImageViewControl(!wizscanProfileWizard.IsFluorescense);
            wizscanProfileWizard.AllConfigurationsSettled = true;
        }

        /// <summary>
        /// This ending check rejects the step when the channels of an activated multitrack setup
        /// use more than one camera. A cancel that is already pending goes straight to the base
        /// handling.
        /// </summary>
        protected override EndWizardStepResult OnEndingStepCore(WizardStepOptions stepOptions)
        {
            if (stepOptions.IsCancelPending)
            {
                return base.OnEndingStepCore(stepOptions);
            }

            // Only in the branch with tracks and channels is Cancel explicitly reset to false
            // before the camera check. In every other case the result stays as it was constructed.
            EndWizardStepResult result = new EndWizardStepResult(true);

            // Check if we have multitracks, check if we have exist ChannelSetups
            // We can't use a camera per channel
            var scanBlock = wizscanProfileWizard.WorkScanProfile.ScanExperiment.ExperimentBlocks[0] as AcquisitionBlock;
            var multiTrackSetup = scanBlock.GetDimensionSetup(typeof(MultiTrackSetup));
            ComponentId cid = null;
            // A multitrack setup that is missing or not activated skips all checks.
            if (multiTrackSetup != null && multiTrackSetup.IsActivated)
            {
                var tracks = multiTrackSetup as MultiTrackSetup;
                // Only the first track is checked for channels. If it has none, an error is shown
                // even when later tracks do have channels.
                if (tracks != null && tracks.Tracks.Count > 0 && tracks.Tracks[0].Channels.Count > 0)
                {
                    result.Cancel = false;
                    CameraFrameSetup dataGrabSetup = null;
                    foreach (TrackSetup trackSetup in tracks.Tracks)
                    {
                        foreach (ChannelSetup channelSetup in trackSetup.Channels)
                        {
                            dataGrabSetup = channelSetup.DataGrabberSetup as CameraFrameSetup;
                            // The first channel that has a CameraFrameSetup fixes the reference
                            // camera. Later channels without one are ignored. For example, with
                            // channels using cam1, none and cam2, cid becomes cam1, the middle
                            // channel is skipped, and cam2 sets Cancel.
                            if (cid == null)
                            {
                                if (dataGrabSetup != null)
                                {
                                    cid = dataGrabSetup.SelectedImagingDevice;
                                }
                            }
                            else if (dataGrabSetup != null)
                            {
                                // The OR keeps Cancel true once any mismatch has been seen. The
                                // inner loop still finishes the current track.
                                result.Cancel |= dataGrabSetup == null || cid != dataGrabSetup.SelectedImagingDevice;
                            }
                        }

                        // After a mismatch, the remaining tracks are not visited.
                        if (result.Cancel)
                        {
                            break;
                        }
                    }

                    if (result.Cancel)
                    {
                        log.Error("OnEndingStepCore(): Channels contain different cameras!!");
                        ExtendedMessageBox.Show(Localizer.Instance.GetStringFormat("ScanProfileWizard_DifferentCamerasInChannels", "Channels contain different cameras!!"), Localizer.Instance.GetString("ScanProfileWizard_Error", "Error!"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                else
                {
                    log.Error("OnEndingStepCore(): No channel configured!!");
                    ExtendedMessageBox.Show(Localizer.Instance.GetStringFormat("ScanProfileWizard_NoChannelsInScanConfigured", "Please configure at least one channel for the scan!"), Localizer.Instance.GetString("ScanProfileWizard_Error", "Error!"), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            return result;
        }

        /// <summary>
        /// This tears down the step. It restores the shared view and experiment state, writes
        /// camera and hardware settings back into the profile, and detaches the wizard handler at
        /// the very end.
        /// </summary>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            Image2dViewModel image2dView;
            image2dView = wizscanProfileWizard.GetImage2dView();

            // The Navigation options entry registered by ConfigureImageViewControl is removed so
            // that the viewer stops referring to this step.
            image2dView.OptionsDataContexts.Remove("Navigation");

            // In EDF mode, pollux gui is tunred to fluorescence mode!
            if (wizscanProfileWizard.IsFluorescense)
            {
                // The fluorescence path undoes everything BeginStepCore2nd changed in the
                // transacted view model, and it saves the z-stack choice back into the profile.
                wizscanProfileWizard.TransactedExperimentVM.StopLive();
                if (log.IsDebugEnabled)
                {
                    log.Debug("ScanProfileWizardStepScan: EndStepCore: StopLive!");
                }

                wizscanProfileWizard.TransactedExperimentVM.PropertyChanged -= TransactedExperimentViewModel_PropertyChanged;

                wizscanProfileWizard.TransactedExperimentVM.PreventLiveImageContainer = false;
                wizscanProfileWizard.TransactedExperimentVM.ImageDocumentToDocumentContainerArea -= new Predicate<string>(wizscanProfileWizard.ImageDocumentDelegateHandler);
                wizscanProfileWizard.WorkScanProfile.MakeZStack = wizscanProfileWizard.TransactedExperimentVM.ZStackViewModel.IsActivated;
                TransactedExperimentViewModel.ActiveExperiment = null;
                // If the profile's selected device is no longer the scan camera, the working set
                // and the wizard's selection switch to that device.
                if (wizscanProfileWizard.CameraScan.ComponentId != acquisitionModeSetup.SelectedImagingDevice && acquisitionModeSetup.SelectedImagingDevice != null)
                {
                    cameraParameterCollection = acquisitionModeSetup.DetectorsParameterGroup.Find(acquisitionModeSetup.SelectedImagingDevice);
                    wizscanProfileWizard.SelectedCamera = acquisitionModeSetup.SelectedImagingDevice;
                }

                // Settings stored under "HardwareBefore" are merged into the profile's named
                // before-setting, but only when that name differs from the factory default.
                HardwareSetting hardwareStorage = wizscanProfileWizard.WorkScanProfile.ScanExperiment.HardwareSettingsPool.TryFindItemByName("HardwareBefore");
                if (hardwareStorage != null && !wizscanProfileWizard.WorkScanProfile.ScanExperiment.BeforeHardwareSettingName.Equals(HardwareExperimentFactory.BeforeHardwareSettingName))
                {
                    HardwareSetting hardwareTemp = wizscanProfileWizard.WorkScanProfile.ScanExperiment.HardwareSettingsPool.TryFindItemByName(wizscanProfileWizard.WorkScanProfile.ScanExperiment.BeforeHardwareSettingName);
                    if (hardwareTemp != null)
                    {
                        hardwareTemp.Merge(hardwareStorage);
                    }
                }

                string nonUsedBeforeName;
                // The pool is walked backwards, so RemoveAt does not shift entries that are still
                // to be visited. Unused entries are deleted, except the factory default
                // before-setting, and used ones are shortened in place.
                for (int i = wizscanProfileWizard.WorkScanProfile.ScanExperiment.HardwareSettingsPool.Count - 1; i >= 0; i--)
                {
                    int useCount = HardwareExperimentFactory.GetHardwareSettingUsageCount(wizscanProfileWizard.WorkScanProfile.ScanExperiment, wizscanProfileWizard.WorkScanProfile.ScanExperiment.HardwareSettingsPool[i].Name, out nonUsedBeforeName);
                    if (useCount == 0)
                    {
                        if (!wizscanProfileWizard.WorkScanProfile.ScanExperiment.HardwareSettingsPool[i].Name.Equals(HardwareExperimentFactory.BeforeHardwareSettingName))
                        {
                            wizscanProfileWizard.WorkScanProfile.ScanExperiment.HardwareSettingsPool.RemoveAt(i);
                        }
                    }
                    else
                    {
                        wizscanProfileWizard.WorkScanProfile.ScanExperiment.HardwareSettingsPool[i].ShortenThisInstance();
                    }
                }
            }
            // Scan profile is acquired with FRAP Camera!
            else if (wizscanProfileWizard.CameraScan != null && wizscanProfileWizard.CameraScan.IsLiveRunning)
            {
                // Stop the live, if still active
                wizscanProfileWizard.CameraScan.StopLive();
                if (log.IsDebugEnabled)
                {
                    log.Debug("ScanProfileWizardStepScan: EndStepCore: StopLive!");
                }

                // The argument is true only when the step ends without a pending cancel.
                wizscanProfileWizard.StopTriggeredContinuousCamera(!stepOptions.IsCancelPending);

                // Save current settings of the SAT-X camera
                Camera cameraViewModelDevice = wizscanProfileWizard.CameraViewModel.Device;

                // The viewer camera's current parameters are cloned and stripped before they are
                // merged, so the profile gets a copy and not the device's own collection.
                ParameterCollection paramCollection = cameraViewModelDevice.ActualParameterGroup[0].Clone();
                wizscanProfileWizard.RemoveMetaAndReadOnlyParameters(ref paramCollection);
                cameraParameterCollection.Merge(paramCollection);
                acquisitionModeSetup.SelectedImagingDevice = cameraViewModelDevice.ComponentId;
                // The frame setup copies exposure, adjust, auto-exposure and EM gain from the
                // device. It is skipped when BeginStepCore found no camera frame setup.
                if (cameraFrameSetup != null)
                {
                    cameraFrameSetup.SelectedImagingDevice = cameraViewModelDevice.ComponentId;

                    cameraFrameSetup.ExposureTime = cameraViewModelDevice.ExposureTime;
                    cameraFrameSetup.ExposureAdjust = cameraViewModelDevice.Adjust;

                    cameraFrameSetup.IsAutoExposureChecked = cameraViewModelDevice.IsAutoExposure;
                    cameraFrameSetup.EMGain = cameraViewModelDevice.EMGain;
                }


                // Focus value and stage position are stored only on this live-camera path.
                wizscanProfileWizard.FocusMapViewModel.StoreCurrentFocusValue();
                wizscanProfileWizard.StoreCurrentStagePosition();
            }

            if (wizscanProfileWizard.WorkScanProfile.ScanProfileCommonData.PostProcessEDF)
            {
                wizscanProfileWizard.SaveEdfParametersToCommonData();
            }

            if (!stepOptions.IsCancelPending)
            {
                // Validation is skipped on cancel. The handler is removed in both cases.
                wizscanProfileWizard.ValidateExperimentDataofStep(ScanProfileWizard.PolluxExperimentType.Scan);
            }
            ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;
            wizscanProfileWizard.PropertyChanged -= OnWizscanProfileWizardPropertyChanged;
        }

        /// <summary>
        /// Set new camera as acquisition camera if its not already done
        /// </summary>
        /// <param name="otherCamera">other camera selected in UI</param>
        public void SetNewCamera(ComponentId otherCamera)
        {
            // A null or empty id leaves everything unchanged, including the preview.
            if (!ComponentId.IsNullOrEmpty(otherCamera))
            {
                Camera camera = wizscanProfileWizard.CameraViewModel.Device;
                // Before switching, the live settings of the camera being left are merged into its
                // stored set, but only if the working set belongs to that camera.
                if (cameraParameterCollection.Id == camera.ComponentId)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("ScanProfileWizardStepScan: SetNewCamera: store current camera configuration! camera: {0}", camera.Name);
                    }

                    ParameterCollection paramCollection = camera.ActualParameterGroup[0].Clone();
                    wizscanProfileWizard.RemoveMetaAndReadOnlyParameters(ref paramCollection);
                    cameraParameterCollection.Merge(paramCollection);
                }

                // A parameter set already stored in the profile for the new camera is preferred.
                // Otherwise the first parameter group of the matching acquisition camera is
                // stripped and added, and then found again in the profile.
                ParameterCollection copyOfCameraParams = acquisitionModeSetup.DetectorsParameterGroup.Find(otherCamera);
                if (copyOfCameraParams != null)
                {
                    cameraParameterCollection = copyOfCameraParams;
                    wizscanProfileWizard.CameraParameterCollection = cameraParameterCollection;
                }
                else
                {
                    foreach (var cam in ScanProfileWizard.AcquisitionCameras)
                    {
                        if (cam.ComponentId == otherCamera)
                        {
                            ParameterCollection newCameraParams = cam.ActualParameterGroup[0].Clone();
                            wizscanProfileWizard.RemoveMetaAndReadOnlyParameters(ref newCameraParams);
                            acquisitionModeSetup.DetectorsParameterGroup.Add(newCameraParams);
                            cameraParameterCollection = acquisitionModeSetup.DetectorsParameterGroup.Find(otherCamera);
                            wizscanProfileWizard.CameraParameterCollection = cameraParameterCollection;
                            break;
                        }
                    }
                }

                // SelectedCamera is set even when no parameter set was found. In that case the
                // working set still belongs to the previous camera.
                wizscanProfileWizard.SelectedCamera = otherCamera;

                ConfigureImageViewControl(!wizscanProfileWizard.IsFluorescense);
            }
        }

        /// <summary>
        /// This rebuilds the preview document. With live set to true it shows the camera's live
        /// image, and with false it shows the last snap image, or an empty document. It also
        /// registers the stage and navigation panels on the new viewer.
        /// </summary>
        public void ConfigureImageViewControl(bool live)
        {
            Image2dViewModel image2dView;
            image2dView = wizscanProfileWizard.GetImage2dView();
            if (image2dView != null)
            {
                // The old Navigation entry is removed before the document container is dropped and
                // a new one is created.
                image2dView.OptionsDataContexts.Remove("Navigation");
            }

            wizscanProfileWizard.DocumentContainer = null;

            ImageDocument snapOrLiveImage = null;
            // Without a scan camera the container stays null and no panels are registered.
            if (wizscanProfileWizard.CameraScan != null)
            {
                // If the camera is live running, show the live image
                if (live)
                {
                    var acquisitionCamera = wizscanProfileWizard.CameraScan;
                    if (wizscanProfileWizard.IsFluorescense)
                    {
                        // In fluorescence mode the live image comes from the acquisition camera
                        // that matches the profile's selected device. If several match, the last
                        // one wins. If none match, the scan camera is used.
                        foreach (var cam in ScanProfileWizard.AcquisitionCameras)
                        {
                            if (cam.ComponentId == acquisitionModeSetup.SelectedImagingDevice)
                            {
                                acquisitionCamera = cam;
                            }
                        }
                    }

                    ImageDocument liveImage = acquisitionCamera.LiveImageDocument;
                    if (liveImage != null)
                    {
                        snapOrLiveImage = liveImage;
                        // The crosshair graphics on the Preview layer are hidden so that they do
                        // not show in the wizard's live view.
                        var crosshairLayer = liveImage.Metadata.Layers.EnsureLayer("Preview");
                        foreach (var ge in crosshairLayer.Elements)
                        {
                            if (ge.GetType() == typeof(CrossHairsGraphics))
                            {
                                ge.Visibility = Visibility.Hidden;
                            }
                        }
                    }
                }
                // Otherwise, show the last snap image if there ist one
                else
                {
                    ImageDocument apoLikeLastSnapImage = new ImageDocument();
                    ImageOpeningOptions options = new ImageOpeningOptions();
                    options.IsLoadOnDemand = true;
                    // This is an exact comparison with string.Empty, so a null path would also be
                    // opened.
                    if (wizscanProfileWizard.LastGeneratedSnapImage != string.Empty)
                    {
                        try
                        {
                            apoLikeLastSnapImage.Open(wizscanProfileWizard.LastGeneratedSnapImage, options);
                            // The cast assumes that the active experiment set in BeginStepCore2nd
                            // is a HardwareExperiment.
                            HardwareExperiment snapHEx = HardwareExperimentFactory.GetSnapExperiment((HardwareExperiment)TransactedExperimentViewModel.ActiveExperiment);
                            ExperimentImageDisplaySettingsHelper imageDisplaySettingsHelper = new ExperimentImageDisplaySettingsHelper();

                            // Take over IDS from the reference snap image, 
                            // because the IDS may not have been taken over in case of metadata SetImageData "just a reference snap".
                            imageDisplaySettingsHelper.InitializeDisplayDisplaySettingsIfNeeded(apoLikeLastSnapImage, snapHEx);

                            // The preview gets a clone, so the opened document can be closed just
                            // below.
                            snapOrLiveImage = apoLikeLastSnapImage.Clone();
                        }
                        catch (Exception e)
                        {
                            // On failure the error is only logged, and the preview is built with a
                            // null document.
                            log.ErrorFormat("ScanProfileWizardStepScan: ConfigureImageViewControl: exception {0} !", e.Message);
                        }
                    }
                    else
                    {
                        // No suitable image so far.
                        snapOrLiveImage = apoLikeLastSnapImage.Clone();
                    }
                    // The temporary document is closed on every snap path, after it has been
                    // cloned or after an error.
                    apoLikeLastSnapImage.Close();
                }

                // Show image in viewer
                UIDocumentWindowTemplate documentTemplate = ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates["ScanProfileWizard"];
                // When live is requested but the camera has no live document yet, snapOrLiveImage
                // is still null at this point.
                var liveImageContainer = new DocumentContainer(snapOrLiveImage, documentTemplate);
                wizscanProfileWizard.DocumentContainer = liveImageContainer;

                image2dView = wizscanProfileWizard.GetImage2dView();

                // Add Stage control to auto map component
                image2dView.OptionsDataContexts.RegisterDataContext("Stage", wizscanProfileWizard.StageViewModel);
                image2dView.OptionsDataContexts.RegisterDataContext("Navigation", wizscanProfileWizard);
                // The panel visibilities are set on the viewer that is bound to the
                // Image2dViewModel of the new container.
                var viewer = wizscanProfileWizard.DocumentContainer.ViewInfos[typeof(Image2dViewModel)].Viewer;
                viewer.OptionsVisibilities.RegisterDataContext("Stage", Visibility.Visible);
                viewer.OptionsVisibilities.RegisterDataContext("Navigation", Visibility.Visible);
            }
        }

        protected override object GetViewModelCore()
        {
            // The parent wizard, not the step, serves as the step's view model.
            return this.ParentWizard;
        }

        /// <summary>
        /// This copies the focus experiment's focus-map limits into the focus map view model.
        /// Nothing changes if the first block or its FocusMapSetup is missing.
        /// </summary>
        internal void SetupAutoFocusParameter()
        {
            // Write current values to wizard
            var experiment = wizscanProfileWizard.WorkScanProfile.GetExperiment(ScanExperiments.FocusMap);
            var focusBlock = experiment.ExperimentBlocks[0] as AcquisitionBlock;
            if (focusBlock != null)
            {
                var focusSetup = focusBlock.GetDimensionSetup(typeof(FocusMapSetup)) as FocusMapSetup;
                if (focusSetup != null)
                {
                    // The range spans both limits whatever their signs. For example, an upper
                    // limit of 50 and a lower limit of -50 give 100, and 20 and 0 give 20.
                    wizscanProfileWizard.FocusMapViewModel.AutoFocusRange = Math.Abs(focusSetup.UpperLimit) + Math.Abs(focusSetup.LowerLimit);
                    wizscanProfileWizard.FocusMapViewModel.AutoFocusInterval = focusSetup.StepSize;
                    wizscanProfileWizard.FocusMapViewModel.FocusSharpnessMeasureSet = focusSetup.SharpnessMeasureSet.Name;
                }
            }
        }

        /// <summary>
        /// Check changed property for IsLiveRunning and change live frame accordingly
        /// </summary>
        /// <param name="sender">parent</param>
        /// <param name="e">property name</param>
        [SuppressMessage("Microsoft.Globalization", "CA1307:SpecifyStringComparison", MessageId = "System.String.Equals(System.String)")]
        void TransactedExperimentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the start of live and the end of a snap rebuild the preview. Stopping live
            // leaves the last image in place.
            if (e.PropertyName.Equals("IsLiveRunning"))
            {
                if (wizscanProfileWizard.TransactedExperimentVM.IsLiveRunning)
                {
                    ConfigureImageViewControl(true);
                }
            }
            else if (e.PropertyName.Equals("IsSnapRunning"))
            {
                if (!wizscanProfileWizard.TransactedExperimentVM.IsSnapRunning)
                {
                    ConfigureImageViewControl(false);
                }
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1307:SpecifyStringComparison", MessageId = "System.String.Equals(System.String)")]
        void OnWizscanProfileWizardPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("AllConfigurationsSettled"))
            {
                // Both navigation directions follow the settled flag, so the user cannot leave the
                // step while the stage or camera setup is still pending.
                CanMoveToNextStep = wizscanProfileWizard.AllConfigurationsSettled;
                CanMoveToPreviousStep = CanMoveToNextStep;
            }
        }

        private void SlideScannerPositionSettled(object sender, EventArgs e)
        {
            // For example, a settled position of 40 detaches this handler and runs the second
            // phase, while 10 keeps waiting for the next settle event.
            if ((int)ScanManager.Instance.SlideScanner.ActualSlideScannerPosition >= MinOperatingAreaScanPosition)
            {
                ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;

                BeginStepCore2nd();
            }
        }

        /// <summary>
        /// The logger is created for the wizard type, not for this step, so entries appear under
        /// the wizard's logger name.
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ScanProfileWizard));
    }
}
