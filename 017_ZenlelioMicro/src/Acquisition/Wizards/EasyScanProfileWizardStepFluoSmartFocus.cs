/*
 * Drives one wizard step that autofocuses a fluorescence sample in two passes, a coarse and then a
 * fine focus search, and shows the camera image with stage and navigation panels beside it. The
 * constructor and BeginStepCore bind each pass's camera parameter collection to the wizard's scan
 * camera. Once the slide scanner has settled, BeginStepCore2nd arms the coarse pass. RunSmartFocus
 * advances the integer state field from 1 to 3, and the autofocus-completion, settle and snap
 * handlers feed control back into it. The pass can run through FocusMapViewModel's own autofocus
 * or through TransactedExperimentVM, and UseTriggeredCamera picks the path. EndStepCore unhooks
 * every handler, stops any running focus or live image, and restores the global options changed
 * along the way.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
    using System;
    using System.Windows;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Application.Wizards;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Acquisition.ViewModels;
    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using CyriTix.ViewModels;
    using Zenlelio.Micro.Graphics;
    using Zenlelio.Micro.Acquisition;
    using Zenlelio.Micro.UI.Configuration;
    using Localizer = Zenlelio.Micro.Localizer;

    public class EasyScanProfileWizardStepFluoSmartFocus : WizardStepBase
    {
        /// <summary>
        /// The logger is keyed to the wizard type rather than this step, so its messages share the
        /// wizard's logging category.
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(EasyScanProfileWizard));

        /// <summary>
        /// Viewer of the Image2dViewModel in the current DocumentContainer. It is replaced each
        /// time ConfigureImageViewControl rebuilds the container.
        /// </summary>
        private ViewerBase viewBase;
        private EasyScanProfileWizard wizard;

        /// <summary>
        /// AcquisitionModeSetup helpers of the first block of the coarse and fine focus-map
        /// experiments. Both are forced to select the wizard's scan camera.
        /// </summary>
        private AcquisitionModeSetup coarseAcquisitionModeSetup;
        private AcquisitionModeSetup fineAcquisitionModeSetup;
        /// <summary>
        /// Camera parameters for the coarse and fine passes. The FocusMapType setter hands one of
        /// them to the wizard as CameraParameterCollection.
        /// </summary>
        private ParameterCollection cameraCoarseParameterCollection;
        private ParameterCollection cameraFineParameterCollection;
        /// <summary>
        /// Hold the last channel's CameraFrameSetup seen in the first track of each block, and may
        /// be null if that channel has another kind of grabber.
        /// </summary>
        private CameraFrameSetup coarseCameraFrameSetup;
        private CameraFrameSetup fineCameraFrameSetup;

        /// <summary>
        /// Smart-focus progress counter: 0 when idle, 1 for the coarse pass, 2 for the fine pass, 3
        /// for the closing step. RunSmartFocus increments it before switching on it, and it is
        /// reset to 0 only when a run finishes.
        /// </summary>
        private int state;

        private ScanProfileWizard.PolluxExperimentType focusMapType;
        /// <summary>
        /// Values the step saves before it overrides the global ApplicationOptions flags.
        /// EndStepCore and the last smart-focus case write them back.
        /// </summary>
        private bool isSnappedAfterAutoFocusBackup = ApplicationOptions.IsSnappedAfterAction;
        /// <summary>
        /// Captured only when a non-triggered run starts, and restored in case 3 of that same path,
        /// or by EndStepCore when that run is stopped.
        /// </summary>
        private bool isLiveAutomaticallyStartedBackup = ApplicationOptions.IsLiveAutomaticallyStarted;

        /// <summary>
        /// The cast result is used without a null check, so the parent wizard must be an
        /// EasyScanProfileWizard or the first access to wizard throws.
        /// </summary>
        public EasyScanProfileWizardStepFluoSmartFocus(WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            wizard = ParentWizard as EasyScanProfileWizard;

            // setup preview
            AcquisitionBlock block;
            DimensionSetup setup;
            MultiTrackSetup multiTrackSetup;
            // Coarse block: if its mode setup already selects the scan camera, that camera's
            // collection is looked up; otherwise a collection is found or created for the scan
            // camera and the setup is switched over to it.
            wizard.SetupPreviewROI();
            // coarse
            block = wizard.WorkScanProfile.FocusMapExperiment.ExperimentBlocks[0] as AcquisitionBlock;
            coarseAcquisitionModeSetup = block.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
            if (coarseAcquisitionModeSetup.SelectedImagingDevice == wizard.CameraScan.ComponentId)
            {
                this.cameraCoarseParameterCollection = coarseAcquisitionModeSetup.DetectorsParameterGroup.Find(coarseAcquisitionModeSetup.SelectedImagingDevice);
            }
            else
            {
                // Fallback when the profile has no collection for the scan camera: the camera's
                // first actual parameter group is added to the setup. That group is then the same
                // object that the pass edits.
                this.cameraCoarseParameterCollection = coarseAcquisitionModeSetup.DetectorsParameterGroup.Find(wizard.CameraScan.ComponentId);
                if (this.cameraCoarseParameterCollection == null)
                {
                    this.cameraCoarseParameterCollection = wizard.CameraScan.ActualParameterGroup[0];
                    coarseAcquisitionModeSetup.DetectorsParameterGroup.Add(this.cameraCoarseParameterCollection);
                }
                coarseAcquisitionModeSetup.SelectedImagingDevice = wizard.CameraScan.ComponentId;
            }
            // Copies the frame setup's device parameters into the collection, but only for
            // channels grabbed by the scan camera; the break limits this to the first track.
            setup = block.GetDimensionSetup(typeof(MultiTrackSetup));
            if (setup != null)
            {
                multiTrackSetup = setup as MultiTrackSetup;
                foreach (TrackSetup track in multiTrackSetup.Tracks)
                {
                    foreach (ChannelSetup channel in track.Channels)
                    {
                        this.coarseCameraFrameSetup = channel.DataGrabberSetup as CameraFrameSetup;
                        if (this.coarseCameraFrameSetup != null && this.coarseCameraFrameSetup.SelectedImagingDevice == wizard.CameraScan.ComponentId)
                        {
                            this.cameraCoarseParameterCollection.Merge(this.coarseCameraFrameSetup.DeviceParameters);
                        }
                    }
                    break;
                }
            }
            // fine
            block = wizard.WorkScanProfile.FocusMapFineExperiment.ExperimentBlocks[0] as AcquisitionBlock;
            fineAcquisitionModeSetup = block.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
            if (fineAcquisitionModeSetup.SelectedImagingDevice == wizard.CameraScan.ComponentId)
            {
                this.cameraFineParameterCollection = fineAcquisitionModeSetup.DetectorsParameterGroup.Find(fineAcquisitionModeSetup.SelectedImagingDevice);
            }
            else
            {
                this.cameraFineParameterCollection = fineAcquisitionModeSetup.DetectorsParameterGroup.Find(wizard.CameraScan.ComponentId);
                if (this.cameraFineParameterCollection == null)
                {
                    this.cameraFineParameterCollection = wizard.CameraScan.ActualParameterGroup[0];
                    fineAcquisitionModeSetup.DetectorsParameterGroup.Add(this.cameraFineParameterCollection);
                }
                fineAcquisitionModeSetup.SelectedImagingDevice = wizard.CameraScan.ComponentId;
            }
            setup = block.GetDimensionSetup(typeof(MultiTrackSetup));
            if (setup != null)
            {
                multiTrackSetup = setup as MultiTrackSetup;
                foreach (TrackSetup track in multiTrackSetup.Tracks)
                {
                    foreach (ChannelSetup channel in track.Channels)
                    {
                        this.fineCameraFrameSetup = channel.DataGrabberSetup as CameraFrameSetup;
                        if (this.fineCameraFrameSetup != null && this.fineCameraFrameSetup.SelectedImagingDevice == wizard.CameraScan.ComponentId)
                        {
                            this.cameraFineParameterCollection.Merge(fineCameraFrameSetup.DeviceParameters);
                        }
                    }
                    break;
                }
            }
        }

        public EasyScanProfileWizard Wizard
        {
            get
            {
                return wizard;
            }
        }


        /// <summary>
        /// Reads the profile's coarse or fine flag according to FocusMapType; any other type counts
        /// as triggered, returning true. Almost every branch of the smart-focus flow depends on
        /// this value.
        /// </summary>
        public bool UseTriggeredCamera
        {
            get
            {
                if (FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapCoarse)
                {
                    return wizard.WorkScanProfile.UseRACCoarse;
                }
                else if (FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapFine)
                {
                    return wizard.WorkScanProfile.UseRACFine;
                }
                return true;
            }
        }

        /// <summary>
        /// Setting the type also swaps the wizard's active camera parameters between the coarse and
        /// fine collections and reselects the scan camera. Code that sets FocusMapType therefore
        /// changes what the camera is configured with.
        /// </summary>
        public ScanProfileWizard.PolluxExperimentType FocusMapType
        {
            get
            {
                return this.focusMapType;
            }
            set
            {
                this.focusMapType = value;
                if (this.FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapCoarse)
                {
                    wizard.CameraParameterCollection = this.cameraCoarseParameterCollection;
                }
                else if (this.FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapFine)
                {
                    wizard.CameraParameterCollection = this.cameraFineParameterCollection;
                }
                wizard.SelectedCamera = wizard.CameraScan.ComponentId;
                OnPropertyChanged("FocusMapType");
                OnPropertyChanged("UseTriggeredCamera");
            }
        }
                
        //*************************************************************
        // step event handling
        //*************************************************************
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            // Navigation stays blocked until BeginStepCore2nd runs, which can be deferred until
            // the slide scanner reports a settled position.
            CanMoveToNextStep = false;
            // Refreshed on every entry so that EndStepCore restores the value that held just
            // before this step, not the one from construction time.
            this.isSnappedAfterAutoFocusBackup = ApplicationOptions.IsSnappedAfterAction;

            // coarse
            AcquisitionBlock block = wizard.WorkScanProfile.FocusMapExperiment.ExperimentBlocks[0] as AcquisitionBlock;
            coarseAcquisitionModeSetup = block.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
            if (coarseAcquisitionModeSetup.SelectedImagingDevice == wizard.CameraScan.ComponentId)
            {
                this.cameraCoarseParameterCollection = coarseAcquisitionModeSetup.DetectorsParameterGroup.Find(coarseAcquisitionModeSetup.SelectedImagingDevice);
            }
            else
            {
                // Logged only when the coarse setup pointed at a different device; the setup is
                // then switched to the scan camera.
                log.InfoFormat("ScanProfileWizardStepScan: wrong scan camera configured! Use {0} camera.", wizard.CameraScan.Name);
                this.cameraCoarseParameterCollection = coarseAcquisitionModeSetup.DetectorsParameterGroup.Find(wizard.CameraScan.ComponentId);
                if (this.cameraCoarseParameterCollection == null)
                {
                    this.cameraCoarseParameterCollection = wizard.CameraScan.ActualParameterGroup[0];
                    coarseAcquisitionModeSetup.DetectorsParameterGroup.Add(this.cameraCoarseParameterCollection);
                }
                coarseAcquisitionModeSetup.SelectedImagingDevice = wizard.CameraScan.ComponentId;
            }
            DimensionSetup setup = block.GetDimensionSetup(typeof(MultiTrackSetup));
            if (setup != null)
            {
                MultiTrackSetup multiTrackSetup = setup as MultiTrackSetup;
                foreach (TrackSetup track in multiTrackSetup.Tracks)
                {
                    foreach (ChannelSetup channel in track.Channels)
                    {
                        if (channel.IsActivated)
                        {
                            this.coarseCameraFrameSetup = channel.DataGrabberSetup as CameraFrameSetup;
                            if (this.coarseCameraFrameSetup != null && this.coarseCameraFrameSetup.SelectedImagingDevice == wizard.CameraScan.ComponentId)
                            {
                                this.cameraCoarseParameterCollection.Merge(this.coarseCameraFrameSetup.DeviceParameters);
                            }
                        }
                    }
                    break;
                }
            }

            // Removing before adding keeps a single subscription when the step is entered more
            // than once.
            ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;
            ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled += SlideScannerPositionSettled;

            // The stage may start moving here. If configuration has already settled, the handler
            // is dropped and the second phase runs at once; otherwise SlideScannerPositionSettled
            // will trigger it later.
            wizard.EnsureRightStagePosition();

            if (wizard.AllConfigurationsSettled)
            {
                ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;
                BeginStepCore2nd();
            }
        }

        /// <summary>
        /// Teardown runs in the reverse order of setup: the navigation panel is removed, the
        /// completion and property handlers are detached, a running smart focus is stopped on
        /// whichever path started it, and live imaging is stopped.
        /// </summary>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            Image2dViewModel viewModel = wizard.GetImage2dView();
            viewModel.OptionsDataContexts.Remove("Navigation");

            ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;
            wizard.FocusMapViewModel.PropertyChanged -= FocusMapViewModel_PropertyChanged;
            wizard.FocusMapViewModel.AutoFocus.Completed -= new EventHandler<AutofocusFinishedEventArgs>(AutoFocus_Completed);
            wizard.TransactedExperimentVM.AutofocusFinished -= new EventHandler<AutofocusFinishedEventArgs>(TransactedExperimentVM_AutofocusFinished);
            // UseTriggeredCamera is read with the current FocusMapType, so the stop call goes to
            // the path that the active pass is using.
            if (wizard.FocusMapViewModel.IsSmartFocusRunning)
            {
                if (UseTriggeredCamera)
                {
                    wizard.FocusMapViewModel.AutoFocus.Stop();
                }
                else
                {
                    wizard.TransactedExperimentVM.StopAutoFocus();
                    ApplicationOptions.IsLiveAutomaticallyStarted = this.isLiveAutomaticallyStartedBackup;
                }
            }
            if (wizard.CameraScan != null && wizard.CameraScan.IsLiveRunning)
            {
                wizard.CameraScan.StopLive();
                if (log.IsDebugEnabled)
                    log.Debug("ScanProfileWizardStepScan: EndStepCore: StopLive!");
                if (UseTriggeredCamera)
                {
                    wizard.StopTriggeredContinuousCamera(false);
                }
            }
            // The current focus is stored before the experiment is cleared, so the value found by
            // this step is kept for later steps.
            wizard.FocusMapViewModel.StoreCurrentFocusValue();
            wizard.FocusMapViewModel.Experiment = null;
            TransactedExperimentViewModel.ActiveExperiment = null;

            // IsLiveAutomaticallyStarted is restored above when a non-triggered run is stopped;
            // otherwise the non-triggered path's case 3 writes it back.
            ApplicationOptions.IsSnappedAfterAction = this.isSnappedAfterAutoFocusBackup;
        }

        /// <summary>
        /// Second phase of entering the step: the focus model is armed with the coarse experiment,
        /// and its PropertyChanged is watched so that, when no smart focus is running, the profile
        /// is assigned once configuration settles.
        /// </summary>
        protected void BeginStepCore2nd()
        {
            wizard.FocusMapViewModel.UseRAC = wizard.WorkScanProfile.UseRACCoarse;
            wizard.FocusMapViewModel.IsScanFocusDefinition = false;
            wizard.FocusMapViewModel.PropertyChanged -= FocusMapViewModel_PropertyChanged;
            wizard.FocusMapViewModel.PropertyChanged += FocusMapViewModel_PropertyChanged;
            wizard.FocusMapViewModel.Experiment = wizard.WorkScanProfile.FocusMapExperiment;
            // Setting the type here also selects the coarse camera parameters, and it decides
            // UseTriggeredCamera for the check just below.
            FocusMapType = ScanProfileWizard.PolluxExperimentType.FocusMapCoarse;

            // The non-triggered path works through the transacted experiment model, so the coarse
            // experiment is made active and live images are kept out of its own container.
            if (!UseTriggeredCamera)
            {
                TransactedExperimentViewModel.ActiveExperiment = wizard.WorkScanProfile.FocusMapExperiment;
                wizard.TransactedExperimentVM.PreventLiveImageContainer = true;
            }

            // Stops the application's automatic snap after each action while this step is active;
            // EndStepCore restores the saved value.
            ApplicationOptions.IsSnappedAfterAction = false;
            this.ConfigureImageViewControl(true);

            // Marks the wizard as settled, so a later BeginStepCore call skips the wait for the
            // slide scanner.
            wizard.AllConfigurationsSettled = true;
            CanMoveToNextStep = true;
        }

        /// <summary>
        /// Rebuilds the wizard's DocumentContainer around either the camera's live document (live
        /// true) or a copy of the last snapped image file (live false). It then registers the Stage
        /// and Navigation option panels on the new 2D view. When CameraScan is null, the container
        /// is left null.
        /// </summary>
        public void ConfigureImageViewControl(bool live)
        {
            Image2dViewModel viewModel = wizard.GetImage2dView();
            if (viewModel != null)
            {
                viewModel.OptionsDataContexts.Remove("Navigation");
            }
            // The old container is dropped first, so a failed image load below still leaves the
            // view with a fresh container.
            wizard.DocumentContainer = null;
            ImageDocument doc = null;
            if (wizard.CameraScan != null)
            {
                if (live)
                {
                    ImageDocument liveDocument = wizard.CameraScan.LiveImageDocument;
                    if (liveDocument != null)
                    {
                        doc = liveDocument;
                        // The Preview layer is created if it is missing, and any crosshair
                        // graphics on it are hidden in the live view.
                        GraphicLayer graphicLayer = doc.Metadata.Layers.EnsureLayer("Preview");
                        foreach (GraphicElement element in graphicLayer.Elements)
                        {
                            if (element.GetType() == typeof(CrossHairsGraphics))
                            {
                                element.Visibility = Visibility.Hidden;
                            }
                        }
                    }
                }
                else
                {
                    // The file is opened with load-on-demand and then cloned, so the temporary
                    // document can be closed while the clone stays displayed. If the open throws,
                    // doc stays null and the container is built with no image.
                    ImageDocument imgDoc = new ImageDocument();
                    ImageOpeningOptions options = new ImageOpeningOptions();
                    options.IsLoadOnDemand = true;
                    if (wizard.LastGeneratedSnapImage != string.Empty)
                    {
                        try
                        {
                            imgDoc.Open(wizard.LastGeneratedSnapImage, options);
                            doc = imgDoc.Clone();
                        }
                        catch (Exception e)
                        {
                            log.ErrorFormat("ScanProfileWizardStepScan: ConfigureImageViewControl: exception {0} !", e);
                        }
                    }
                    else
                    {
                        // With no snap path recorded, an empty document is cloned so the container
                        // still has one to show.
                        doc = imgDoc.Clone();
                    }
                    imgDoc.Close();
                }
                // Every container built here uses the document template named
                // ScanProfileEasyWizard from the UI configuration.
                UIDocumentWindowTemplate documentTemplate = ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates["ScanProfileEasyWizard"];
                wizard.DocumentContainer = new DocumentContainer(doc, documentTemplate);
                viewBase = wizard.DocumentContainer.ViewInfos[typeof(Image2dViewModel)].Viewer;

                viewModel = wizard.GetImage2dView();
                // The wizard itself serves as the Navigation panel's data context, and both panels
                // are made visible on the viewer.
                viewModel.OptionsDataContexts.RegisterDataContext("Stage", wizard.StageViewModel);
                viewModel.OptionsDataContexts.RegisterDataContext("Navigation", wizard);
                viewBase.OptionsVisibilities.RegisterDataContext("Stage", Visibility.Visible);
                viewBase.OptionsVisibilities.RegisterDataContext("Navigation", Visibility.Visible);
            }
        }

        protected override object GetViewModelCore()
        {
            return ParentWizard;
        }

        //************************************************************
        // smart focus
        //************************************************************
        public void RunSmartFocus()
        {
            // State machine entry, called once from outside and then again by the completion
            // handlers. Trace for the triggered path: 1 runs the coarse autofocus;
            // AutoFocus_Completed calls back with 2, which loads the fine experiment; the settle
            // handler runs autofocus; completion calls back with 3, which reloads and finishes in
            // the settle handler. Non-triggered path: 1 and 2 each start an autofocus, a snap
            // follows 2, and 3 resets everything directly.
            CanMoveToNextStep = false;
            CanMoveToPreviousStep = false;
            ++state;
            // The settle handler is detached at the start of every step and reattached only where
            // the triggered path waits for the experiment to settle, so it cannot fire for a stale
            // step.
            wizard.FocusMapViewModel.PropertyChanged -= FocusMapViewModel_PropertyChanged;
            wizard.FocusMapViewModel.IsScanFocusDefinition = false;
            wizard.FocusMapViewModel.IsSmartFocusRunning = true;

            // From the second step on, the triggered path stops live and the triggered continuous
            // camera before the experiment is switched.
            if (state != 1 && UseTriggeredCamera)
            {
                wizard.CameraScan.StopLive();
                wizard.StopTriggeredContinuousCamera(true);
            }

            switch (state)
            {
                case 1:
                    // The progress display appears only when a run starts, and case 3 hides it.
                    wizard.ShowProgress(Localizer.Instance.GetString("EasyScanProfileWizard_SmartFocusRunning", "Smart focus is running..."));
                    FocusMapType = ScanProfileWizard.PolluxExperimentType.FocusMapCoarse;
                    if (UseTriggeredCamera)
                    {
                        wizard.FocusMapViewModel.Experiment = wizard.WorkScanProfile.FocusMapExperiment;
                        wizard.FocusMapViewModel.AutoFocus.Completed -= new EventHandler<AutofocusFinishedEventArgs>(AutoFocus_Completed);
                        wizard.FocusMapViewModel.AutoFocus.Completed += new EventHandler<AutofocusFinishedEventArgs>(AutoFocus_Completed);
                        wizard.FocusMapViewModel.RunAutoFocus();
                    }
                    else
                    {
                        this.ConfigureImageViewControl(true);
                        // Removing before adding keeps a single completion subscription. A handler
                        // created with new EventHandler still matches because delegates compare by
                        // target and method.
                        wizard.TransactedExperimentVM.AutofocusFinished -= new EventHandler<AutofocusFinishedEventArgs>(TransactedExperimentVM_AutofocusFinished);
                        wizard.TransactedExperimentVM.AutofocusFinished += new EventHandler<AutofocusFinishedEventArgs>(TransactedExperimentVM_AutofocusFinished);
                        ApplicationOptions.IsSnappedAfterAction = false;
                        // The live-start option is forced on for the duration of the run, and the
                        // previous value is kept for case 3.
                        this.isLiveAutomaticallyStartedBackup = ApplicationOptions.IsLiveAutomaticallyStarted;
                        ApplicationOptions.IsLiveAutomaticallyStarted = true;
                        // Loads the focus search range of the coarse block into the focus model
                        // before the autofocus starts.
                        this.UpdateAFConfigurationGUI(wizard.WorkScanProfile.FocusMapExperiment.ExperimentBlocks[0] as AcquisitionBlock);
                        wizard.StartAutoFocus();
                    }
                    break;
                case 2:
                    FocusMapType = ScanProfileWizard.PolluxExperimentType.FocusMapFine;
                    if (UseTriggeredCamera)
                    {
                        wizard.FocusMapViewModel.Experiment = wizard.WorkScanProfile.FocusMapFineExperiment;
                        // The fine autofocus is not started here;
                        // FocusMapViewModel_PropertyChanged starts it once
                        // AllConfigurationsSettled becomes true for the new experiment.
                        wizard.FocusMapViewModel.PropertyChanged += FocusMapViewModel_PropertyChanged;
                    }
                    else
                    {
                        wizard.TransactedExperimentVM.AutofocusFinished -= new EventHandler<AutofocusFinishedEventArgs>(TransactedExperimentVM_AutofocusFinished);
                        TransactedExperimentViewModel.ActiveExperiment = wizard.WorkScanProfile.FocusMapFineExperiment;
                        wizard.TransactedExperimentVM.AutofocusFinished += new EventHandler<AutofocusFinishedEventArgs>(TransactedExperimentVM_AutofocusFinished);
                        this.UpdateAFConfigurationGUI(wizard.WorkScanProfile.FocusMapFineExperiment.ExperimentBlocks[0] as AcquisitionBlock);
                        wizard.TransactedExperimentVM.PreventLiveImageContainer = true;
                        wizard.StartAutoFocus();
                    }
                    break;
                case 3:
                    // Switches the camera parameters back to the coarse collection. On the
                    // triggered path, completion happens in the settle handler, which sees state 3
                    // and resets it to 0.
                    FocusMapType = ScanProfileWizard.PolluxExperimentType.FocusMapCoarse;
                    if (UseTriggeredCamera)
                    {
                        wizard.FocusMapViewModel.PropertyChanged += FocusMapViewModel_PropertyChanged;
                        wizard.FocusMapViewModel.Experiment = wizard.WorkScanProfile.FocusMapExperiment;
                    }
                    else
                    {
                        wizard.TransactedExperimentVM.AutofocusFinished -= new EventHandler<AutofocusFinishedEventArgs>(TransactedExperimentVM_AutofocusFinished);
                        TransactedExperimentViewModel.ActiveExperiment = wizard.WorkScanProfile.FocusMapExperiment;
                        wizard.TransactedExperimentVM.PreventLiveImageContainer = true;
                        // The non-triggered path finishes here: the coarse experiment is active
                        // again, the live option is restored, state returns to 0, and navigation
                        // is re-enabled.
                        ApplicationOptions.IsLiveAutomaticallyStarted = isLiveAutomaticallyStartedBackup;

                        state = 0;
                        wizard.FocusMapViewModel.IsSmartFocusRunning = false;

                        CanMoveToNextStep = true;
                        CanMoveToPreviousStep = true;
                    }
                    wizard.HideProgress();
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Copies the block's software-autofocus search window into the focus model. For example,
        /// with a relative search type, a LastUsedFocusValue of 120 and a RelativeSearchRange of
        /// 40, Center becomes 120 and Range 40; otherwise First and Last take the lower and upper
        /// limits. Interval is set to the depth of focus in both cases. A null block or a block
        /// without a FocusSetup leaves the model unchanged.
        /// </summary>
        internal void UpdateAFConfigurationGUI(AcquisitionBlock acquisitionBlock)
        {
            if (acquisitionBlock != null)
            {
                FocusSetup setup = acquisitionBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;
                if (setup != null)
                {
                    wizard.FocusMapViewModel.IsRelativeMode = (setup.SoftwareAutofocusParameters.SearchRangeType == SearchRangeType.Relative);
                    wizard.FocusMapViewModel.IsCenterMode = wizard.FocusMapViewModel.IsRelativeMode;
                    if (wizard.FocusMapViewModel.IsRelativeMode)
                    {
                        wizard.FocusMapViewModel.Center = wizard.FocusMapViewModel.LastUsedFocusValue;
                        wizard.FocusMapViewModel.Range = setup.SoftwareAutofocusParameters.RelativeSearchRange;
                    }
                    else
                    {
                        wizard.FocusMapViewModel.First = setup.SoftwareAutofocusParameters.LowerLimit;
                        wizard.FocusMapViewModel.Last = setup.SoftwareAutofocusParameters.UpperLimit;
                    }
                    wizard.FocusMapViewModel.Interval = setup.SoftwareAutofocusParameters.DepthOfFocus;
                }
            }
        }

        /// <summary>
        /// Reacts only to AllConfigurationsSettled turning true, and detaches itself at once so
        /// that each subscription is handled exactly once.
        /// </summary>
        private void FocusMapViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("AllConfigurationsSettled", System.StringComparison.Ordinal))
            {
                if (wizard.FocusMapViewModel.AllConfigurationsSettled)
                {
                    wizard.FocusMapViewModel.PropertyChanged -= FocusMapViewModel_PropertyChanged;

                    if (wizard.FocusMapViewModel.IsSmartFocusRunning)
                    {
                        // At state 1 or 2 the pending autofocus is started now that the experiment
                        // has settled. At state 3 the triggered run is complete, and state and
                        // navigation are reset.
                        if (state < 3)
                        {
                            wizard.FocusMapViewModel.AutoFocus.Completed -= new EventHandler<AutofocusFinishedEventArgs>(AutoFocus_Completed);
                            wizard.FocusMapViewModel.AutoFocus.Completed += new EventHandler<AutofocusFinishedEventArgs>(AutoFocus_Completed);
                            wizard.FocusMapViewModel.RunAutoFocus();
                        }
                        else
                        {
                            state = 0;
                            wizard.FocusMapViewModel.IsSmartFocusRunning = false;

                            CanMoveToNextStep = true;
                            CanMoveToPreviousStep = true;
                        }
                    }
                    else
                    {
                        // Path reached from BeginStepCore2nd, where no smart focus is running yet:
                        // the working profile is given to the focus model.
                        wizard.FocusMapViewModel.ScanProfile = wizard.WorkScanProfile;
                    }
                }
            }
        }


        /// <summary>
        /// Completion of a triggered-path autofocus. A failed coarse pass falls back to the middle
        /// of the configured coarse range so that the fine pass has a starting point; a found focus
        /// is stored. In both cases the next state follows.
        /// </summary>
        private void AutoFocus_Completed(object sender, AutofocusFinishedEventArgs e)
        {
            wizard.FocusMapViewModel.AutoFocus.Completed -= new EventHandler<AutofocusFinishedEventArgs>(AutoFocus_Completed);

            if (!e.FocusFound)
            {
                // A failed fine pass stores nothing and keeps the coarse result.
                if (state == 1)
                {
                    wizard.FocusMapViewModel.LastUsedFocusValue = wizard.WorkScanProfile.GetMiddleOfCoarseRange(ScanExperiments.FocusMap);
                    log.Warn("ScanProfileWizardStepScan: AutoFocus_Completed: no focus found during coarse focus map! Take the middle of" +
                        "the configured range!");
                }
            }
            else
            {
                wizard.FocusMapViewModel.StoreCurrentFocusValue();
            }
            
            this.RunSmartFocus();
        }
        /// <summary>
        /// Completion of a non-triggered autofocus, with the same fallback rules as
        /// AutoFocus_Completed. After the fine pass (state 2) it snaps an image instead of
        /// advancing at once; TransactedExperimentViewModel_PropertyChanged advances when the snap
        /// ends.
        /// </summary>
        private void TransactedExperimentVM_AutofocusFinished(object sender, AutofocusFinishedEventArgs e)
        {
            wizard.TransactedExperimentVM.AutofocusFinished -= new EventHandler<AutofocusFinishedEventArgs>(TransactedExperimentVM_AutofocusFinished);

            if (!e.FocusFound)
            {
                if (state == 1)
                {
                    wizard.FocusMapViewModel.LastUsedFocusValue = wizard.WorkScanProfile.GetMiddleOfCoarseRange(ScanExperiments.FocusMap);
                    log.Warn("ScanProfileWizardStepScan: TransactedExperimentVM_AutofocusFinished: no focus found during coarse focus map! Take the middle of" +
                        "the configured range!");
                }
            }
            else
            {
                wizard.FocusMapViewModel.StoreCurrentFocusValue();
            }

            if (state == 2)
            {
                wizard.TransactedExperimentVM.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(TransactedExperimentViewModel_PropertyChanged);
                wizard.TransactedExperimentVM.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TransactedExperimentViewModel_PropertyChanged);
                wizard.StartSnap();
            }
            else
            {
                this.RunSmartFocus();
            }
        }

        private void SlideScannerPositionSettled(object sender, EventArgs e)
        {
            // The comparison depends on enum declaration order: any position at or after LeftRow1
            // (the scan positions) counts as settled. Earlier positions leave the handler subscribed to
            // wait for a later event.
            if ((int)(ScanManager.Instance.SlideScanner.ActualSlideScannerPosition) >= (int)Zenlelio.Micro.Devices.SlideScannerPositions.LeftRow1)
            {
                ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;

                BeginStepCore2nd();
            }
        }

        /// <summary>
        /// Waits for IsSnapRunning to turn false, then shows the snapped image and calls
        /// RunSmartFocus, which moves to state 3 and finishes the non-triggered run.
        /// </summary>
        private void TransactedExperimentViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsSnapRunning", System.StringComparison.Ordinal))
            {
                if (!wizard.TransactedExperimentVM.IsSnapRunning)
                {
                    wizard.TransactedExperimentVM.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(TransactedExperimentViewModel_PropertyChanged);
                    this.ConfigureImageViewControl(false);
                    this.RunSmartFocus();
                }
            }
        }
    }
}
