/*
 * Binds the scan camera to the three experiments of the working scan profile (focus map coarse,
 * focus map fine and scan), finding or adding the camera's parameter collection in each and
 * merging the device parameters of its camera frame setups into it. The constructor prepares the
 * coarse and fine collections, and BeginStepCore prepares the scan collection each time the step
 * begins. BeginStepCore2nd runs once the slide scanner is settled at or beyond camera position; it
 * sets the trigger parameters, hands the scan collection to the wizard and builds the live image
 * view. RunSmartFocus and the two event handlers form a loop driven by the state field: autofocus
 * runs for states 1 and 2, each result is stored, and at state 3 the scan settings are restored
 * and state returns to 0. EndStepCore stops any live camera and stores the current focus value.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class EasyScanProfileWizardStepExposure : WizardStepBase
    {
        /// <summary>
        /// Messages are logged under the wizard's type, not under this step's type.
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(EasyScanProfileWizard));

        // fields
        private ViewerBase viewBase = null;
        /// <summary>
        /// Null when the parent wizard is not an EasyScanProfileWizard; every later access goes
        /// through Wizard, so the constructor needs that parent type.
        /// </summary>
        private EasyScanProfileWizard wizard = null;
        /// <summary>
        /// Helper setups of the scan, coarse and fine experiments. Each is switched to the scan
        /// camera when its collection is built.
        /// </summary>
        private AcquisitionModeSetup scanAcquisitionModeSetup = null;
        private AcquisitionModeSetup coarseAcquisitionModeSetup = null;
        private AcquisitionModeSetup fineAcquisitionModeSetup = null;
        /// <summary>
        /// Parameter collections the wizard's camera is pointed at, one for each stage of smart
        /// focus. BeginStepCore2nd and state 3 use the scan collection.
        /// </summary>
        private ParameterCollection cameraScanParameterCollection = null;
        private ParameterCollection cameraCoarseParameterCollection = null;
        private ParameterCollection cameraFineParameterCollection = null;
        /// <summary>
        /// Each holds whatever the last channel visited in its loop cast to, so it may end up null.
        /// </summary>
        private CameraFrameSetup cameraFrameSetup = null;
        private CameraFrameSetup coarseCameraFrameSetup = null;
        private CameraFrameSetup fineCameraFrameSetup = null;
        /// <summary>
        /// Smart focus stage: 0 is idle, 1 coarse, 2 fine, 3 back to scan settings.
        /// </summary>
        private int state = 0;

        public EasyScanProfileWizardStepExposure(WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            wizard = ParentWizard as EasyScanProfileWizard;
            AcquisitionBlock acquisitionBlock = null;
            DimensionSetup dimSetup = null;
            MultiTrackSetup multiTrackSetup = null;
            Wizard.SetupPreviewROI();

            // Coarse
            acquisitionBlock = Wizard.WorkScanProfile.FocusMapExperiment.ExperimentBlocks[0] as AcquisitionBlock;
            coarseAcquisitionModeSetup = acquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
            // If the coarse experiment already uses the scan camera, its collection is simply
            // looked up by that id.
            if (coarseAcquisitionModeSetup.SelectedImagingDevice == Wizard.CameraScan.ComponentId)
            {
                cameraCoarseParameterCollection = coarseAcquisitionModeSetup.DetectorsParameterGroup.Find(coarseAcquisitionModeSetup.SelectedImagingDevice);
            }
            else
            {
                // Otherwise an existing collection for the scan camera is reused. Failing that,
                // the camera's first actual parameter collection is added, and only then is the
                // device switched.
                cameraCoarseParameterCollection = coarseAcquisitionModeSetup.DetectorsParameterGroup.Find(Wizard.CameraScan.ComponentId);
                if (cameraCoarseParameterCollection == null)
                {
                    cameraCoarseParameterCollection = Wizard.CameraScan.ActualParameterGroup[0];
                    coarseAcquisitionModeSetup.DetectorsParameterGroup.Add(cameraCoarseParameterCollection);
                }

                coarseAcquisitionModeSetup.SelectedImagingDevice = Wizard.CameraScan.ComponentId;
            }

            // When there is no MultiTrackSetup nothing is merged, and the collection keeps the
            // values it was found or added with.
            dimSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup));
            if (dimSetup != null)
            {
                multiTrackSetup = dimSetup as MultiTrackSetup;
                foreach (TrackSetup trackSetup in multiTrackSetup.Tracks)
                {
                    foreach (ChannelSetup channelSetup in trackSetup.Channels)
                    {
                        // Only frame setups bound to the scan camera contribute. Other channels
                        // and non-camera grabbers are skipped.
                        coarseCameraFrameSetup = channelSetup.DataGrabberSetup as CameraFrameSetup;
                        if (coarseCameraFrameSetup != null &&
                            coarseCameraFrameSetup.SelectedImagingDevice == Wizard.CameraScan.ComponentId)
                        {
                            cameraCoarseParameterCollection.Merge(coarseCameraFrameSetup.DeviceParameters);
                        }
                    }

                    // Only the first track is read; channels of later tracks never reach the
                    // collection.
                    break;
                }
            }

            // Fine
            acquisitionBlock = Wizard.WorkScanProfile.FocusMapFineExperiment.ExperimentBlocks[0] as AcquisitionBlock;
            // Same find-or-add and merge as the coarse block, applied to the fine focus map
            // experiment.
            fineAcquisitionModeSetup = acquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
            if (fineAcquisitionModeSetup.SelectedImagingDevice == Wizard.CameraScan.ComponentId)
            {
                cameraFineParameterCollection = fineAcquisitionModeSetup.DetectorsParameterGroup.Find(fineAcquisitionModeSetup.SelectedImagingDevice);
            }
            else
            {
                cameraFineParameterCollection = fineAcquisitionModeSetup.DetectorsParameterGroup.Find(Wizard.CameraScan.ComponentId);
                if (cameraFineParameterCollection == null)
                {
                    cameraFineParameterCollection = Wizard.CameraScan.ActualParameterGroup[0];
                    fineAcquisitionModeSetup.DetectorsParameterGroup.Add(cameraFineParameterCollection);
                }

                fineAcquisitionModeSetup.SelectedImagingDevice = Wizard.CameraScan.ComponentId;
            }

            dimSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup));
            if (dimSetup != null)
            {
                multiTrackSetup = dimSetup as MultiTrackSetup;
                foreach (TrackSetup trackSetup in multiTrackSetup.Tracks)
                {
                    foreach (ChannelSetup channelSetup in trackSetup.Channels)
                    {
                        fineCameraFrameSetup = channelSetup.DataGrabberSetup as CameraFrameSetup;
                        if (fineCameraFrameSetup != null &&
                            fineCameraFrameSetup.SelectedImagingDevice == Wizard.CameraScan.ComponentId)
                        {
                            cameraFineParameterCollection.Merge(fineCameraFrameSetup.DeviceParameters);
                        }
                    }

                    break;
                }
            }
        }

        public EasyScanProfileWizard Wizard
        {
            get { return wizard; }
        }

        public int State
        {
            get { return state; }
        }

        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            base.BeginStepCore(stepOptions);

            // Built on every BeginStepCore rather than once in the constructor, so the scan
            // collection reflects the scan experiment as it is when the step is entered.
            AcquisitionBlock acquisitionBlock = Wizard.WorkScanProfile.ScanExperiment.ExperimentBlocks[0] as AcquisitionBlock;
            scanAcquisitionModeSetup = acquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
            if (scanAcquisitionModeSetup.SelectedImagingDevice == Wizard.CameraScan.ComponentId)
            {
                cameraScanParameterCollection = scanAcquisitionModeSetup.DetectorsParameterGroup.Find(scanAcquisitionModeSetup.SelectedImagingDevice);
            }
            else
            {
                // The message reports the camera that will be forced onto the scan experiment.
                log.InfoFormat("ScanProfileWizardStepScan: wrong scan camera configured! Use {0} camera.", Wizard.CameraScan.Name);
                cameraScanParameterCollection = scanAcquisitionModeSetup.DetectorsParameterGroup.Find(Wizard.CameraScan.ComponentId);
                if (cameraScanParameterCollection == null)
                {
                    cameraScanParameterCollection = Wizard.CameraScan.ActualParameterGroup[0];
                    scanAcquisitionModeSetup.DetectorsParameterGroup.Add(cameraScanParameterCollection);
                }

                scanAcquisitionModeSetup.SelectedImagingDevice = Wizard.CameraScan.ComponentId;
            }

            // Unlike the coarse and fine loops, every camera frame setup in the first track is
            // merged here, whatever its selected device.
            DimensionSetup dimSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup));
            if (dimSetup != null)
            {
                MultiTrackSetup multiTrackSetup = dimSetup as MultiTrackSetup;
                foreach (TrackSetup trackSetup in multiTrackSetup.Tracks)
                {
                    foreach (ChannelSetup channelSetup in trackSetup.Channels)
                    {
                        cameraFrameSetup = channelSetup.DataGrabberSetup as CameraFrameSetup;
                        if (cameraFrameSetup != null)
                        {
                            cameraScanParameterCollection.Merge(cameraFrameSetup.DeviceParameters);
                        }
                    }

                    break;
                }
            }

            // Removing before adding keeps a single subscription when the step is begun more than
            // once.
            ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;
            ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled += SlideScannerPositionSettled;
            // Waiting for the settled event covers the case where the scanner is not yet in camera
            // position. SlideScannerPositionSettled then calls BeginStepCore2nd.
            Wizard.EnsureRightStagePosition();

            // When everything is already settled, the step continues at once and the subscription
            // is dropped so BeginStepCore2nd does not run twice.
            if (Wizard.AllConfigurationsSettled)
            {
                ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;

                BeginStepCore2nd();
            }
        }

        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;

            // Undoes the Navigation registration made in ConfigureImageViewControl. The Stage
            // entry stays registered.
            Image2dViewModel img2D = Wizard.GetImage2dView();
            // remove Navigation option from the options Dictionary
            img2D.OptionsDataContexts.Remove("Navigation");

            // Live acquisition is stopped and the focus stored only when live is running.
            // Otherwise leaving the step touches neither the camera nor the focus value.
            if (Wizard.CameraScan != null && Wizard.CameraScan.IsLiveRunning)
            {
                Wizard.CameraScan.StopLive();

                if (log.IsDebugEnabled)
                {
                    log.Debug("ScanProfileWizardStepScan: EndStepCore: StopLive!");
                }

                // The flag passed is false while a cancel is pending and true otherwise.
                Wizard.StopTriggeredContinuousCamera(!stepOptions.IsCancelPending);
                Wizard.FocusMapViewModel.StoreCurrentFocusValue();
            }
        }

        protected void BeginStepCore2nd()
        {
            // Focus map editing is pointed at the scan experiment of the working profile and put
            // in scan focus definition mode.
            Wizard.FocusMapViewModel.UseRAC = false;
            Wizard.FocusMapViewModel.ScanProfile = Wizard.WorkScanProfile;
            Wizard.FocusMapViewModel.Experiment = Wizard.WorkScanProfile.ScanExperiment;
            Wizard.FocusMapViewModel.IsScanFocusDefinition = true;


            // Automatic trigger control is switched off and the trigger switched on. A camera
            // lacking either parameter is left unchanged for it.
            Zenlelio.Micro.Parameter param = cameraScanParameterCollection.Find("AutomaticTriggerControl");
            if (param != null)
            {
                param.SetValue(false);
            }
            param = cameraScanParameterCollection.Find("Trigger");
            if (param != null)
            {
                param.SetValue(true);
            }

            // The collection is given to the wizard before the camera is selected and the view
            // built.
            Wizard.CameraParameterCollection = cameraScanParameterCollection;
            Wizard.SelectedCamera = Wizard.CameraScan.ComponentId;
            ConfigureImageViewControl();
            // Setting the flag lets a later BeginStepCore skip waiting for the scanner and allows
            // moving on.
            Wizard.AllConfigurationsSettled = true;
            CanMoveToNextStep = true;
        }

        public void ConfigureImageViewControl()
        {
            // Cleared first, so the container stays null when there is no scan camera.
            Wizard.DocumentContainer = null;
            ImageDocument imgDoc = null;

            if (Wizard.CameraScan != null)
            {
                // With no live image the container is still created, but with a null document.
                ImageDocument liveImg = Wizard.CameraScan.LiveImageDocument;
                if (liveImg != null)
                {
                    imgDoc = liveImg;

                    // The Preview layer is created if absent. Only elements whose exact type is
                    // CrossHairsGraphics are hidden; subclasses stay visible.
                    GraphicLayer gl = liveImg.Metadata.Layers.EnsureLayer("Preview");
                    foreach (GraphicElement e in gl.Elements)
                    {
                        if (e.GetType() == typeof(CrossHairsGraphics))
                        {
                            e.Visibility = Visibility.Hidden;
                        }
                    }
                }

                // The view layout comes from the UI configuration's document template keyed
                // "ScanProfileEasyWizard".
                UIDocumentWindowTemplate imageTemplate = ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates["ScanProfileEasyWizard"];

                Wizard.DocumentContainer = new DocumentContainer(imgDoc, imageTemplate);
                // The 2D image viewer is taken from the new container; GetImage2dView is expected
                // to return its view model.
                viewBase = Wizard.DocumentContainer.ViewInfos[typeof(Image2dViewModel)].Viewer;

                Image2dViewModel img2D = Wizard.GetImage2dView();
                // Stage and Navigation options are registered with the image view and shown in the
                // viewer.
                img2D.OptionsDataContexts.RegisterDataContext("Stage", Wizard.StageViewModel);
                img2D.OptionsDataContexts.RegisterDataContext("Navigation", Wizard);
                viewBase.OptionsVisibilities.RegisterDataContext("Stage", Visibility.Visible);
                viewBase.OptionsVisibilities.RegisterDataContext("Navigation", Visibility.Visible);
            }
        }

        /// <summary>
        /// The parent wizard serves as the view model for this step's control.
        /// </summary>
        protected override object GetViewModelCore()
        {
            return ParentWizard;
        }

        /// <summary>
        /// Each call advances one stage. AutoFocus_Completed calls it again after coarse and fine,
        /// giving state 1 then 2 then 3.
        /// </summary>
        public void RunSmartFocus()
        {
            // Navigation stays locked until FocusMapViewModel_PropertyChanged resets the state
            // after stage 3.
            CanMoveToNextStep = false;
            CanMoveToPreviousStep = false;

            // - next focus state
            state++;
            Wizard.SmartFocusState = state.ToString();
            // Detached first so that the single subscription made in the switch below is the only
            // one.
            Wizard.FocusMapViewModel.PropertyChanged -= FocusMapViewModel_PropertyChanged;

            Wizard.FocusMapViewModel.IsScanFocusDefinition = false;
            Wizard.FocusMapViewModel.IsSmartFocusRunning = true;
            // Live and triggered acquisition are stopped before the camera parameters and
            // experiment change under them.
            Wizard.CameraScan.StopLive();
            Wizard.StopTriggeredContinuousCamera(true);

            switch (state)
            {
                case 1:
                    // The progress display is shown only at the first stage and hidden after stage
                    // 3.
                    Wizard.ShowProgress(Localizer.Instance.GetString("EasyScanProfileWizard_SmartFocusRunning", "Smart focus is running..."));

                    // The handler is attached before the experiment changes, so the settling that
                    // change may cause is seen.
                    Wizard.CameraParameterCollection = cameraCoarseParameterCollection;
                    Wizard.FocusMapViewModel.PropertyChanged += FocusMapViewModel_PropertyChanged;
                    Wizard.FocusMapViewModel.Experiment = Wizard.WorkScanProfile.FocusMapExperiment;
                    break;

                case 2:
                    Wizard.CameraParameterCollection = cameraFineParameterCollection;
                    Wizard.FocusMapViewModel.PropertyChanged += FocusMapViewModel_PropertyChanged;
                    Wizard.FocusMapViewModel.Experiment = Wizard.WorkScanProfile.FocusMapFineExperiment;
                    break;

                case 3:
                    Wizard.FocusMapViewModel.PropertyChanged += FocusMapViewModel_PropertyChanged;
                    Wizard.CameraParameterCollection = cameraScanParameterCollection;
                    // stay WorkScanProfile.ScanExperiment
                    Wizard.FocusMapViewModel.Experiment = Wizard.WorkScanProfile.ScanExperiment;
                    
                    break;
            }

            // The scan camera is selected after the parameter collection has been switched.
            Wizard.SelectedCamera = Wizard.CameraScan.ComponentId;
        }

        private void FocusMapViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Acts only once the focus map view model reports every configuration settled after
            // the experiment change made in RunSmartFocus.
            if (e.PropertyName.Equals("AllConfigurationsSettled", StringComparison.Ordinal) &&
                Wizard.FocusMapViewModel.AllConfigurationsSettled)
            {
                // One-shot: RunSmartFocus attaches the handler anew for each stage.
                Wizard.FocusMapViewModel.PropertyChanged -= FocusMapViewModel_PropertyChanged;

                // RunAutoFocus
                if (state < 3)
                {
                    // Removing before adding keeps Completed from reaching AutoFocus_Completed
                    // twice.
                    Wizard.FocusMapViewModel.AutoFocus.Completed -= AutoFocus_Completed;
                    Wizard.FocusMapViewModel.AutoFocus.Completed += AutoFocus_Completed;
                    Wizard.FocusMapViewModel.RunAutoFocus();
                }
                else
                {
                    // After stage 3 the loop ends. Resetting to 0 lets the next RunSmartFocus
                    // start again at coarse.
                    state = 0;
                    Wizard.SmartFocusState = state.ToString();
                    Wizard.FocusMapViewModel.IsSmartFocusRunning = false;

                    CanMoveToNextStep = true;
                    CanMoveToPreviousStep = true;
                    Wizard.HideProgress();
                }
            }
        }

        private void AutoFocus_Completed(object sender, AutofocusFinishedEventArgs e)
        {
            // Detached so that the next autofocus run cannot be counted twice; RunSmartFocus leads
            // to a fresh subscription.
            Wizard.FocusMapViewModel.AutoFocus.Completed -= AutoFocus_Completed;
            // The focus found at this stage is stored before RunSmartFocus moves to the next
            // stage.
            Wizard.FocusMapViewModel.StoreCurrentFocusValue();
            RunSmartFocus();
        }

        private void SlideScannerPositionSettled(object sender, EventArgs e)
        {
            // Positions are compared as integers. Any position numbered at or above the scan
            // positions (LeftRow1: the slide under the objective and its camera) counts as ready.
            if ((int)ScanManager.Instance.SlideScanner.ActualSlideScannerPosition >= (int)SlideScannerPositions.LeftRow1)
            {
                ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;

                BeginStepCore2nd();
            }
        }
    }
}
