/*
 * Drives one scan profile wizard step that has two modes, chosen by PrescanMode. In preview mode
 * the user sizes a rectangle on the preview camera's live image under the transmitted-light
 * prescan lamp. In prescan mode the scan camera and coarse focus map settings are configured
 * through the transacted experiment view model or, with RAC coarse, through the scan camera's live
 * image. The constructor and BeginStepCore locate the camera parameter collections, frame setups
 * and channels inside the profile's prescan and focus map experiments. SaveParameters writes the
 * live camera, lamp, ROI and display state back into those objects, and EndStepCore tears down the
 * handlers, live camera and lamp. Switching modes saves the mode being left before the new one is
 * set up.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
    using Zenlelio.Micro.Graphics;
    using CyriTix;
    using CyriTix.ViewModels;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using Zenlelio.Micro.Acquisition.ViewModels;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Application.Wizards;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Devices.Cameras;
    using Zenlelio.Micro.Devices.Compounds;
    using Zenlelio.Micro.Devices.Mtb.ViewModels;
    using Zenlelio.Micro.Devices.ViewModels;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Document;
    using CyriTix.View;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Utilities;
    using Zenlelio.Micro.Controls;
    using Zenlelio.Micro.Resources;
    using Zenlelio.Micro.ViewModels;
    using System.Windows.Media;
    using Zenlelio.Micro.LM;
    using Zenlelio.Micro.UI.Configuration;
    using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;


    /// <summary>
    /// Wizard step whose fields cache references into the work scan profile's experiments, so
    /// writing to them changes the profile directly.
    /// </summary>
    public class ScanProfileWizardStepPreviewScan : WizardStepBase, IScanProfileWizardStepPreviewScan
    {

        #region Private Fields

        /// <summary>
        /// Parent wizard cast to ScanProfileWizard; it is null if the parent is another wizard
        /// type, and every Wizard access then fails.
        /// </summary>
        private ScanProfileWizard wizscanProfileWizard = null;

        // Field for workscanprofile metadata
        private HardwareExperiment previewExperiment;

        /// <summary>
        /// Intensity parameter of the TL prescan lamp inside the "Preview_SampleLight" hardware
        /// setting. BeginStepCore sets it, SetProfileMode reads it into the lamp view model and
        /// SaveParameters writes the lamp value back.
        /// </summary>
        private Parameter previewLightIntensity;

        /// <summary>
        /// Block at index 1 of the prescan experiment, which holds the preview acquisition mode and
        /// multitrack setups.
        /// </summary>
        private AcquisitionBlock previewAquisitionBlock;

        /// <summary>
        /// First channel of the first track of the preview block; live display settings are stored
        /// into it on save.
        /// </summary>
        private ChannelSetup channelSetup = null;

        /// <summary>
        /// First channel of the first track of the focus map block, set only when RAC coarse and
        /// prescan preview are both on.
        /// </summary>
        private ChannelSetup channelSetupRAC = null;

        /// <summary>
        /// Acquisition mode setup of the preview block; its SelectedImagingDevice and
        /// DetectorsParameterGroup pick the preview camera's parameters.
        /// </summary>
        private AcquisitionModeSetup acquisitionPreviewModeSetup = null;

        /// <summary>
        /// Acquisition mode setup of the focus map block, filled in lazily by the
        /// CameraPrescanParameterCollection getter.
        /// </summary>
        private AcquisitionModeSetup acquisitionPrescanModeSetup = null;

        /// <summary>
        /// Parameter collection of the preview camera, taken from or added to the preview detectors
        /// group; its "Frame" value holds the ROI in sensor coordinates.
        /// </summary>
        private ParameterCollection cameraPreviewParameterCollection = null;

        /// <summary>
        /// Backing field for CameraPrescanParameterCollection; null until the getter first builds
        /// it.
        /// </summary>
        private ParameterCollection cameraPrescanParameterCollection = null;

        /// <summary>
        /// Frame setup of the preview channel; exposure, gain and device are copied onto it on
        /// save.
        /// </summary>
        private CameraFrameSetup cameraPreviewFrameSetup = null;

        /// <summary>
        /// Frame setup of the last channel of the first focus map track, as left by the
        /// CameraPrescanParameterCollection getter.
        /// </summary>
        private CameraFrameSetup cameraPrescanFrameSetup = null;

        /// <summary>
        /// "Annotation" layer of the preview camera's live image, which holds the single ROI
        /// rectangle in preview mode.
        /// </summary>
        private GraphicLayer annotationLayer = null;

        /// <summary>
        /// ROI rectangle the user drags on the live image; its bounds become Wizard.PrescanROIRect
        /// on save.
        /// </summary>
        private RectangleGraphics rectROI = null;

        /// <summary>
        /// Set from outside through NewPreviewAvailable; when true, OnEndingStepCore neither saves
        /// nor starts a new preview.
        /// </summary>
        private bool newPreviewAvailable = false;

        /// <summary>
        /// True after SaveParameters has run, so EndStepCore does not save a second time; cleared
        /// on every mode change and step start.
        /// </summary>
        private bool dataSaved = false;

        /// <summary>
        /// Current mode: false means preview ROI setup, true means prescan or focus map setup.
        /// </summary>
        private bool prescanMode = false;

        /// <summary>
        /// Messages are logged under the ScanProfileWizard type's logger, not this step's type.
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ScanProfileWizard));

        // Holds the first time of the resizing of ROI
        private bool resetDone;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Resolves the preview camera's parameters and ROI and seeds the focus map view model's
        /// range from the focus map experiment. Most of this is repeated in BeginStepCore, because
        /// the step object can be entered again after the profile has changed.
        /// </summary>
        public ScanProfileWizardStepPreviewScan(WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            // Registers the instance with the diagnostics object observer.
            Zenlelio.Micro.Diagnostics.ObjectObserver.Instance.Register(this);
            CanMoveToNextStep = true;
            CanMoveToPreviousStep = CanMoveToNextStep;
            wizscanProfileWizard = ParentWizard as ScanProfileWizard;

            // The preview block is expected at index 1 of the prescan experiment; a missing or
            // differently typed block leaves the setup null and the next line throws.
            previewExperiment = Wizard.WorkScanProfile.PreScanExperiment;
            previewAquisitionBlock = previewExperiment.ExperimentBlocks[1] as AcquisitionBlock;
            acquisitionPreviewModeSetup = previewAquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
            // When the stored device matches the wizard's preview camera its stored parameters are
            // used. Otherwise an existing entry for the preview camera is looked up, or a copy of
            // the camera's current parameters without meta and read-only entries is added, and the
            // preview camera becomes the selected device.
            if (acquisitionPreviewModeSetup.SelectedImagingDevice == Wizard.CameraPreview.ComponentId)
            {
                cameraPreviewParameterCollection = acquisitionPreviewModeSetup.DetectorsParameterGroup.Find(acquisitionPreviewModeSetup.SelectedImagingDevice);
            }
            else
            {
                log.InfoFormat("ScanProfileWizardStepPreviewScan: Configured preview camera not in the system! Use {0} camera.", Wizard.CameraPreview.Name);
                cameraPreviewParameterCollection = acquisitionPreviewModeSetup.DetectorsParameterGroup.Find(Wizard.CameraPreview.ComponentId);
                if (null == cameraPreviewParameterCollection)
                {
                    // Only the first actual parameter group of the camera is copied.
                    cameraPreviewParameterCollection = Wizard.CameraPreview.ActualParameterGroup[0].Clone();
                    Wizard.RemoveMetaAndReadOnlyParameters(ref cameraPreviewParameterCollection);
                    acquisitionPreviewModeSetup.DetectorsParameterGroup.Add(cameraPreviewParameterCollection);
                }
                acquisitionPreviewModeSetup.SelectedImagingDevice = Wizard.CameraPreview.ComponentId;
            }


            // Needs cameraPreviewParameterCollection resolved above, since it reads the "Frame"
            // parameter from it.
            SetupPreviewROIRect();

            // collect parameters for focus map experiment
            HardwareExperiment focusMapExp = Wizard.WorkScanProfile.FocusMapExperiment;
            // With no focus map experiment the focus map view model keeps its existing range and
            // no RAC channel is captured.
            if (focusMapExp != null)
            {
                AcquisitionBlock focus_map_block = focusMapExp.ExperimentBlocks[0] as AcquisitionBlock;
                if (null != focus_map_block)
                {
                    // Transmitted light, or fluorescence with RAC coarse, takes the range from an
                    // activated FocusMapSetup dimension. Plain fluorescence takes it from the
                    // software autofocus parameters, using depth of focus as the step interval.
                    if (!Wizard.WorkScanProfile.IsFluorescense || (Wizard.WorkScanProfile.IsFluorescense && Wizard.WorkScanProfile.UseRACCoarse))
                    {
                        DimensionSetup fmDimension = focus_map_block.GetDimensionSetup(typeof(FocusMapSetup));
                        if (null != fmDimension && fmDimension.IsActivated)
                        {
                            FocusMapSetup fmSetup = fmDimension as FocusMapSetup;
                            Wizard.FocusMapViewModel.First = fmSetup.LowerLimit;
                            Wizard.FocusMapViewModel.Last = fmSetup.UpperLimit;
                            Wizard.FocusMapViewModel.Interval = fmSetup.StepSize;
                        }
                    }
                    else
                    {
                        // The range is read from the FocusSetup helper; when that is missing, only
                        // an error is logged and the range is left unchanged.
                        FocusSetup fsSetup = focus_map_block.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;
                        if (null != fsSetup)
                        {
                            Wizard.FocusMapViewModel.First = fsSetup.SoftwareAutofocusParameters.LowerLimit;
                            Wizard.FocusMapViewModel.Last = fsSetup.SoftwareAutofocusParameters.UpperLimit;
                            Wizard.FocusMapViewModel.Interval = fsSetup.SoftwareAutofocusParameters.DepthOfFocus;
                        }
                        else
                        {
                            log.Error("ScanProfileWizardStepPreviewScan: focus setup of HelperSetups not found!");
                        }
                    }
                }

                // The RAC channel is the first channel of the first track of the focus map block
                // and later receives the scan camera's display settings.
                if (Wizard.UseRACCoarse && Wizard.WorkScanProfile.MakePrescanPreview)
                {
                    DimensionSetup dimDim = focus_map_block.GetDimensionSetup(typeof(MultiTrackSetup));
                    if (null != dimDim)
                    {
                        MultiTrackSetup multiSetup = dimDim as MultiTrackSetup;
                        channelSetupRAC = multiSetup.Tracks[0].Channels[0];
                    }
                }
            }
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Prepares preview mode on every entry: it re-reads the profile's prescan experiment,
        /// resolves the lamp and camera parameters, merges stored frame settings, places the ROI
        /// and builds the preview display through SetProfileMode.
        /// </summary>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            // re-register the event handler
            Wizard.PropertyChanged -= OnWizscanProfileWizardPropertyChanged;
            // Removing first keeps a single subscription when the step is entered more than once.
            Wizard.PropertyChanged += OnWizscanProfileWizardPropertyChanged;

            if (log.IsDebugEnabled)
            {
                log.Debug("ScanProfileWizardStepPreviewScan: BeginStepCore!");
            }

            // block next step button until all done
            Wizard.AllConfigurationsSettled = false;
            // allow next step button, if FocusMap is ready
            Wizard.FocusMapViewModel.AllConfigurationsSettled = true;

            // HelpId
            Wizard.HelpId = Wizard.IsFluorescense ? "9058" : "9052";

            // collect parameters for preview experiment
            previewExperiment = Wizard.WorkScanProfile.PreScanExperiment;
            // Sets the field directly so that the PrescanMode setter, and the save it would
            // trigger, is bypassed.
            prescanMode = false;

            // An empty path makes ConfigureImageViewControl(false) show an empty document until a
            // new snap file has been recorded.
            Wizard.LastGeneratedSnapImage = string.Empty;

            // locate parameters for camera and transmitted light lamp
            HardwareSetting preProcessParameters = previewExperiment.HardwareSettingsPool.TryFindItemByName("Preview_SampleLight");
            // Fails if the "Preview_SampleLight" setting or the TL prescan lamp entry is missing,
            // because the results are dereferenced without checks.
            ParameterCollection lightParams = preProcessParameters.Find(ComponentIds.TLPrescanLamp);
            previewLightIntensity = lightParams.Find("Intensity");

            previewAquisitionBlock = previewExperiment.ExperimentBlocks[1] as AcquisitionBlock;
            acquisitionPreviewModeSetup = previewAquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;

            // Same camera resolution as in the constructor, repeated because the selected device
            // may have changed since then.
            if (acquisitionPreviewModeSetup.SelectedImagingDevice == Wizard.CameraPreview.ComponentId)
            {
                cameraPreviewParameterCollection = acquisitionPreviewModeSetup.DetectorsParameterGroup.Find(acquisitionPreviewModeSetup.SelectedImagingDevice);
            }
            else
            {
                log.InfoFormat("ScanProfileWizardStepPreviewScan: Configured preview camera not in the system! Use {0} camera.", Wizard.CameraPreview.Name);
                cameraPreviewParameterCollection = acquisitionPreviewModeSetup.DetectorsParameterGroup.Find(Wizard.CameraPreview.ComponentId);
                if (null == cameraPreviewParameterCollection)
                {
                    cameraPreviewParameterCollection = Wizard.CameraPreview.ActualParameterGroup[0].Clone();
                    Wizard.RemoveMetaAndReadOnlyParameters(ref cameraPreviewParameterCollection);
                    acquisitionPreviewModeSetup.DetectorsParameterGroup.Add(cameraPreviewParameterCollection);
                }
                acquisitionPreviewModeSetup.SelectedImagingDevice = Wizard.CameraPreview.ComponentId;
            }

            // Stored device parameters of the preview channel's frame setup are merged into the
            // camera collection, but only when that frame setup belongs to the current preview
            // camera.
            DimensionSetup dimension = previewAquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup));
            if (null != dimension)
            {
                MultiTrackSetup multiSetup = dimension as MultiTrackSetup;
                channelSetup = multiSetup.Tracks[0].Channels[0];
                if (null != channelSetup)
                {
                    cameraPreviewFrameSetup = channelSetup.DataGrabberSetup as CameraFrameSetup;
                    if (null != cameraPreviewFrameSetup && cameraPreviewFrameSetup.SelectedImagingDevice == Wizard.CameraPreview.ComponentId)
                    {
                        // Merging before SetupPreviewROIRect lets a stored "Frame" value decide
                        // where the ROI rectangle is drawn.
                        cameraPreviewParameterCollection.Merge(cameraPreviewFrameSetup.DeviceParameters);
                    }
                }
            }

            // Recomputes PrescanROIRect from the merged "Frame" parameter.
            SetupPreviewROIRect();

            // Finishing is allowed only when the experiment and the lamp intensity parameter were
            // both found.
            Boolean IsComplete = previewExperiment != null && previewLightIntensity != null;
            ParentWizard.IsFinishEnabled = IsComplete;

            dataSaved = false;
            newPreviewAvailable = false;

            // Tells the focus map view model whether this profile builds its prescan as a preview.
            Wizard.FocusMapViewModel.IsPrescanSetup = Wizard.WorkScanProfile.MakePrescanPreview;

            // initialize data in modus
            SetProfileMode();

            // Raised because prescanMode was set through the field, which skips the setter's own
            // notification.
            OnPropertyChanged("PrescanMode");
        }

        /// <summary>
        /// Decides whether leaving the step goes ahead. The result is built with true and set to
        /// Cancel = false on branches that let the step end; when it stays cancelled, the requested
        /// following step is stored on the wizard.
        /// </summary>
        protected override EndWizardStepResult OnEndingStepCore(WizardStepOptions stepOptions)
        {
            // Cancelling the wizard skips all checks and saving.
            if (stepOptions.IsCancelPending)
            {
                return base.OnEndingStepCore(stepOptions);
            }

            // Cancel keeps its constructed value unless a branch below sets it to false.
            EndWizardStepResult result = new EndWizardStepResult(true);

            // In prescan-preview profiles the step may only be left when the focus map block has
            // an activated multitrack setup with at least one channel in its first track. Without
            // an activated multitrack setup the result is returned unchanged.
            if (Wizard.WorkScanProfile.MakePrescanPreview)
            {
                AcquisitionBlock focus_map_block = wizscanProfileWizard.WorkScanProfile.FocusMapExperiment.ExperimentBlocks[0] as AcquisitionBlock;
                DimensionSetup dimension = focus_map_block.GetDimensionSetup(typeof(MultiTrackSetup));

                // check, if there is a multitrack schema and any channel configured for prescan
                // prescan / FocusMap viewmodel is enabled
                if (null != dimension && dimension.IsActivated)
                {
                    MultiTrackSetup multiSetup = dimension as MultiTrackSetup;
                    // Count checks guard the Tracks[0] and Channels access elsewhere; when they
                    // fail the user sees a localized error box and the step is not left.
                    if (multiSetup != null && multiSetup.Tracks.Count > 0 && multiSetup.Tracks[0].Channels.Count > 0)
                    {
                        result.Cancel = false;
                    }
                    else
                    {
                        log.ErrorFormat("OnEndingStepCore(): No channel configured in prescan experiment!!" );
                        ExtendedMessageBox.Show(Localizer.Instance.GetStringFormat("ScanProfileWizard_NoChannelsInPrescenConfigured", "Please configure one channel in prescan experiment!"), Localizer.Instance.GetString("ScanProfileWizard_Error", "Error!"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);

                    }
                }
                // The preview ROI path below is never reached for prescan-preview profiles.
                return result;
            }

            // next move is 'next'
            if (!newPreviewAvailable && Wizard.SlideInPreviewPosition && stepOptions.StepDirection == WizardStepDirection.Forward &&
                        !stepOptions.IsFinishPending)
            {
                if (Wizard.SlideInPreviewPosition)
                {
                    // Saving happens before the live camera stops, because SaveParameters reads
                    // the live image's display settings and the lamp intensity.
                    SaveParameters();

                    if (Wizard.CameraPreview.IsLiveRunning)
                    {
                        Wizard.CameraPreview.StopLive();
                        if (log.IsDebugEnabled)
                        {
                            log.Debug("ScanProfileWizardStepPreviewScan: OnEndingStepCore: StopLive for CameraPreview!");
                        }
                    }

                    // load preview of non prescan
                    Wizard.StartTempLabelandPreview("Preview", Localizer.Instance.GetString("ScanProfileWizardStepPreviewScanControl_PreviewMessage", "Preview processing running"));                    

                }
                else
                {
                    result.Cancel = false;
                }
            }
            else
            {
                result.Cancel = false;
            }

            if (result.Cancel)
            {
                // Recorded only when the step stays cancelled, such as after the preview
                // processing has started.
                Wizard.FollowingStep = stepOptions.FollowingStep;
            }

            return result;
        }

        /// <summary>
        /// Saves unless cancelling, unhooks the ROI rectangle, stops the preview camera and lamp,
        /// and undoes the view model changes made by SetProfileMode.
        /// </summary>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            if (!stepOptions.IsCancelPending)
            {
                // Skips a second save when OnEndingStepCore or a mode switch has already saved.
                if (!dataSaved)
                {
                    SaveParameters();
                }
            }

            // Removes the "Navigation" options context that ConfigureImageViewControl registers in
            // prescan mode.
            Image2dViewModel image2dviewmodel = Wizard.GetImage2dView();
            image2dviewmodel.OptionsDataContexts.Remove("Navigation");

            // Only element 0 is unhooked here; it is the ROI rectangle that SetProfileMode adds as
            // the layer's only element.
            if (annotationLayer != null)
            {
                RectangleGraphics oldPreviewROI = null;
                if (annotationLayer.Elements.Count > 0)
                {
                    oldPreviewROI = annotationLayer.Elements[0] as RectangleGraphics;
                }
                if (oldPreviewROI != null)
                {
                    oldPreviewROI.PropertyChanged -= new PropertyChangedEventHandler(graphicPreviewROI_PropertyChanged);
                }
                annotationLayer.Elements.Clear();
            }

            if (Wizard.CameraPreview.IsLiveRunning)
            {
                Wizard.CameraPreview.StopLive();
                if (log.IsDebugEnabled)
                {
                    log.Debug("ScanProfileWizardStepPreviewScan: EndStepCore: StopLive for CameraPreview!");
                }
            }

            // Switches the transmitted-light prescan lamp off when leaving the step.
            Wizard.TransmittedLightPrescanLampViewModel.Intensity = 0;

            // remove focusMap
            if (Wizard.WorkScanProfile.MakePrescanPreview)
            {
                Wizard.FocusMapViewModel.Experiment = null;
                Wizard.FocusMapViewModel.IsPrescanSetup = false;
            }

            // Unsubscribing is harmless when the prescan branch never subscribed.
            Wizard.TransactedExperimentVM.PropertyChanged -= TransactedExperimentViewModel_PropertyChanged;

            Wizard.FollowingStep = null;
            Wizard.PropertyChanged -= OnWizscanProfileWizardPropertyChanged;

            // again, to switch back, else the use of wizard would sneak
            // the preview thumbnail :(
            Wizard.TransactedExperimentVM.PreventLiveImageContainer = false;
            // Restores the automatic range display of the autofocus view model.
            Wizard.TransactedExperimentVM.AutofocusViewModel.ShowAutomaticRange = true;
            Wizard.TransactedExperimentVM.ImageDocumentToDocumentContainerArea -= this.Wizard.ImageDocumentDelegateHandler;
        }

        #endregion Protected Methods


        #region Public Methods


        /// <summary>
        /// Toggles the mode from the UI. Clearing AllConfigurationsSettled first disables the next
        /// and previous buttons through OnWizscanProfileWizardPropertyChanged until the new mode
        /// reports it is settled.
        /// </summary>
        public void TriggerSetProfileMode()
        {
            Wizard.AllConfigurationsSettled = false;
            PrescanMode = !PrescanMode;
            SetProfileMode();
        }

        /// <summary>
        /// Builds the display for the current mode. Preview mode shows the preview camera's full
        /// live region with the editable ROI rectangle. Prescan mode points the transacted
        /// experiment or the RAC scan camera at the focus map settings.
        /// </summary>
        public void SetProfileMode()
        {
            // ensure right stage position
            Wizard.EnsureRightStagePosition();

            // Preview mode works on the preview camera and its live image document.
            if (!PrescanMode)
            {
                Image2dViewModel image2dviewmodel = Wizard.GetImage2dView();
                if (image2dviewmodel != null)
                {
                    image2dviewmodel.OptionsDataContexts.Remove("Navigation");
                }
                // Writes the whole live region into "Frame" so that the live image covers all of
                // it. The ROI is kept separately in PrescanROIRect and written back into "Frame"
                // on save.
                Parameter frameParam = cameraPreviewParameterCollection.Find("Frame");
                if (frameParam != null)
                {
                    frameParam.SetValue(PropertyConverter.GetInvariantStringFromRect(Wizard.PrescanCameraLiveROI));
                }

                // Hands the preview parameters to the wizard as the active camera parameters.
                Wizard.CameraParameterCollection = cameraPreviewParameterCollection;
                Wizard.SelectedCamera = Wizard.CameraPreview.ComponentId;

                ImageDocument cameraImageDoc = Wizard.CameraPreview.LiveImageDocument;
                // The annotation layer is marked as printed and exported.
                annotationLayer = cameraImageDoc.Metadata.Layers.EnsureLayer("Annotation");
                annotationLayer.LayerFlags |= GraphicLayerFlags.Printing | GraphicLayerFlags.IsExported;

                // Crosshairs on the "Preview" layer are hidden so that only the ROI rectangle is
                // shown.
                GraphicLayer previewGraphicLayer = cameraImageDoc.Metadata.Layers.EnsureLayer("Preview");
                foreach (GraphicElement ge in previewGraphicLayer.Elements)
                {
                    if (ge.GetType() == typeof(CrossHairsGraphics))
                    {
                        ge.Visibility = Visibility.Hidden;
                    }
                }

                if (cameraImageDoc != null)
                {
                    Wizard.DocumentContainer = null;
                    UIDocumentWindowTemplate uiDocumentTemplate = ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates["ScanProfileWizard"];
                    Wizard.DocumentContainer = new DocumentContainer(cameraImageDoc, uiDocumentTemplate);

                    // Applies the display settings stored in the preview channel to the live
                    // image's first channel.
                    Wizard.SetLiveImageDisplaySettings(cameraImageDoc.Metadata.DisplaySetting.Channels[0], channelSetup);
                }

                // set up viewer for resizing of camera ROI
                ViewerBase viewer = Wizard.DocumentContainer.ViewInfos[typeof(Image2dViewModel)].Viewer;

                // Preview mode hides the stage and navigation options that prescan mode shows.
                viewer.OptionsVisibilities.RegisterDataContext("Stage", Visibility.Hidden);
                viewer.OptionsVisibilities.RegisterDataContext("Navigation", Visibility.Hidden);

                image2dviewmodel = Wizard.GetImage2dView();
                image2dviewmodel.OptionsDataContexts.Remove("Navigation");
                image2dviewmodel.DisableMeasure();
                image2dviewmodel.Overlay.IsMeasureEnabled = false;
                image2dviewmodel.Overlay.ScalingChangeMode = ScalingChangeMode.KeepView;

                // The lamp value comes from the stored parameter, with the profile's
                // PreviewLampIntensity passed as the conversion's fallback.
                Wizard.TransmittedLightPrescanLampViewModel.Intensity = previewLightIntensity.ToDoubleValue(Wizard.WorkScanProfile.PreviewLampIntensity);

                // Notifies the UI that the camera in use has changed.
                Wizard.RaisePropertyChanged(new string[] { "UsedCamera", "TriggeredCamera" });

                // Old rectangles are unhooked before the layer is cleared, so that discarded
                // rectangles no longer reach graphicPreviewROI_PropertyChanged.
                foreach (GraphicElement ge in annotationLayer.Elements)
                {
                    RectangleGraphics oldPreviewROI = ge as RectangleGraphics;
                    if (oldPreviewROI != null)
                    {
                        oldPreviewROI.PropertyChanged -= new PropertyChangedEventHandler(graphicPreviewROI_PropertyChanged);
                    }
                }

                annotationLayer.Elements.Clear();

                // The new rectangle is drawn at PrescanROIRect, which is in live-image
                // coordinates, without a measurement display or rotation.
                rectROI = new RectangleGraphics();
                rectROI.SetRectangle(Wizard.PrescanROIRect.Left, Wizard.PrescanROIRect.Top, Wizard.PrescanROIRect.Width, Wizard.PrescanROIRect.Height);
                rectROI.StrokeThickness = 2.0;
                rectROI.IsMeasurementVisible = false;
                rectROI.IsRotationEnable = false;

                annotationLayer.Elements.Add(rectROI);

                // Hooked only after the rectangle is placed, so its initial geometry does not
                // count as a user resize.
                rectROI.PropertyChanged += new PropertyChangedEventHandler(graphicPreviewROI_PropertyChanged);
            }
            else
            {
                // Prescan mode configures the coarse focus map experiment.
                Wizard.FocusMapType = ScanProfileWizard.PolluxExperimentType.FocusMapCoarse;
                // Handlers on the scan camera are removed while the experiment and camera are
                // swapped and added again at the end.
                Wizard.TransactedExperimentVM.AcquisitionModeViewModel.UnsetHandlers(Wizard.CameraScan);
                if (!Wizard.UseRACCoarse)
                {
                    // Without RAC coarse, the focus map experiment drives the transacted
                    // experiment view model, with an autofocus search range, no range type or ROI
                    // controls, and the focus moved to the center.
                    TransactedExperimentViewModel.ActiveExperiment = Wizard.WorkScanProfile.GetExperiment(ScanExperiments.FocusMap);

                    Wizard.TransactedExperimentVM.AutofocusViewModel.SearchRangeType = SearchRangeType.Search;
                    Wizard.TransactedExperimentVM.AutofocusViewModel.ShowRangeTypeSelection = false;
                    Wizard.TransactedExperimentVM.AutofocusViewModel.ShowAutoFocusROIControls = false;
                    Wizard.TransactedExperimentVM.AutofocusViewModel.GoCenter();

                    // Reset to false in EndStepCore.
                    Wizard.TransactedExperimentVM.PreventLiveImageContainer = true;

                    Wizard.TransactedExperimentVM.PropertyChanged -= TransactedExperimentViewModel_PropertyChanged;
                    // Subscribed once so that live and snap state changes rebuild the image view.
                    Wizard.TransactedExperimentVM.PropertyChanged += TransactedExperimentViewModel_PropertyChanged;

                    Wizard.CheckAllConfigSettled4FMViewModel();
                }

                // The getter builds the prescan collection and acquisitionPrescanModeSetup on
                // first use, which the lines below rely on.
                Wizard.CameraParameterCollection = CameraPrescanParameterCollection;
                if (cameraPrescanFrameSetup != null && cameraPrescanFrameSetup.SelectedImagingDevice == Wizard.CameraScan.ComponentId)
                {
                    CameraPrescanParameterCollection.Merge(cameraPrescanFrameSetup.DeviceParameters);
                }

                // acquisitionPrescanModeSetup is set by the getter call above.
                Wizard.SelectedCamera = acquisitionPrescanModeSetup.SelectedImagingDevice;
                ConfigureImageViewControl(Wizard.UseRACCoarse);

                OnPropertyChanged("IsFluorescenseFocusMap");

                // Added again after the camera and experiment are in place.
                Wizard.TransactedExperimentVM.AcquisitionModeViewModel.SetHandlers(Wizard.CameraScan);
            }
        }

        /// <summary>
        /// Shows the live image when live starts, and the snap file when a snap finishes.
        /// </summary>
        private void TransactedExperimentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsLiveRunning", StringComparison.Ordinal))
            {
                if (Wizard.TransactedExperimentVM.IsLiveRunning)
                {
                    // after real-time snap (on SetupButton)
                    ConfigureImageViewControl(true);
                }                
            }
            else if (e.PropertyName.Equals("IsSnapRunning", StringComparison.Ordinal))
            {
                if (!Wizard.TransactedExperimentVM.IsSnapRunning)
                {
                    // after snap (on TakeImageButton)
                    ConfigureImageViewControl(false);
                }
            }
        }

        /// <summary>
        /// Reacts to the user moving or resizing the ROI rectangle. The new frame becomes the auto
        /// exposure area, and any preview results built from the old ROI are discarded.
        /// </summary>
        private void graphicPreviewROI_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Geometry", StringComparison.Ordinal))
            {
                RectangleGraphics rect = sender as RectangleGraphics;
                if (rect != null)
                {
                    // Auto exposure then measures only inside the ROI.
                    Wizard.CameraViewModel.AutoExposureFrameRectangle = new Rect(rect.Left, rect.Top, rect.Width, rect.Height);
                }

                // Work elements and the preview image's annotations belong to the old ROI, so they
                // are cleared and the preview image is dropped.
                if (Wizard.WorkElementCollection != null)
                {
                    Wizard.WorkElementCollection.Clear();
                }

                // Clears the preview image's annotations before releasing it.
                if (Wizard.PreviewImage != null)
                {
                    GraphicLayer annotationLayer = Wizard.PreviewImage.Metadata.Layers.EnsureLayer("Annotation");
                    annotationLayer.Elements.Clear();
                    Wizard.PreviewImage = null;
                }

                // if slide was (partially) processed, the processing results have to be reset
                if (!resetDone && Wizard.SlideData != null)
                {
                    if (Wizard.SlideData.SlideProcessingState == SlideState.Slide_Scan_InWork ||
                            Wizard.SlideData.SlideProcessingState == SlideState.Slide_Finished)
                    {
                        Wizard.ResetToNewNeccessary = true;
                        resetDone = true;
                    }
                }

            }
        }


        /// <summary>
        /// Writes the current mode's live state back into the profile. It must run before
        /// PrescanMode changes, because it branches on the mode still in force. It stops live
        /// cameras and switches the lamp off.
        /// </summary>
        internal void SaveParameters()
        {
            if (!PrescanMode)
            {
                // Preview mode stores the lamp intensity in the "Preview_SampleLight" setting.
                previewLightIntensity.SetValue(Wizard.TransmittedLightPrescanLampViewModel.Intensity);

                Camera camPreview = Wizard.CameraViewModel.Device;
                
                acquisitionPreviewModeSetup.SelectedImagingDevice = camPreview.ComponentId;

                // The camera's current parameters, without meta and read-only entries, overwrite
                // the stored preview collection.
                ParameterCollection paramColl = camPreview.ActualParameterGroup[0].Clone();
                Wizard.RemoveMetaAndReadOnlyParameters(ref paramColl);
                // Any "Frame" value merged here is overwritten by the ROI loop below.
                cameraPreviewParameterCollection.Merge(paramColl);

                cameraPreviewFrameSetup.SelectedImagingDevice = camPreview.ComponentId;
                cameraPreviewFrameSetup.ExposureTime = camPreview.ExposureTime;
                cameraPreviewFrameSetup.ExposureAdjust = camPreview.Adjust;
                cameraPreviewFrameSetup.IsAutoExposureChecked = camPreview.IsAutoExposure;
                cameraPreviewFrameSetup.EMGain = camPreview.EMGain;

                // The first rectangle found becomes both PrescanROIRect and the camera "Frame".
                if (annotationLayer.Elements.Count > 0)
                {
                    foreach (GraphicElement ge in annotationLayer.Elements)
                    {
                        rectROI = ge as RectangleGraphics;
                        if (rectROI != null)
                        {
                            Wizard.PrescanROIRect = rectROI.Bounds;
                            Rect actualScanRegion = Wizard.PrescanROIRect;
                            // Converts from live-image coordinates back to sensor coordinates, the
                            // reverse of SetupPreviewROIRect. Example: ROI (150,80,400,300) with
                            // the live region at (50,20) gives a frame of (200,100,400,300).
                            actualScanRegion.Offset(Wizard.PrescanCameraLiveROI.Left, Wizard.PrescanCameraLiveROI.Top);
                            string newFrameval = PropertyConverter.GetInvariantStringFromRect(actualScanRegion);
                            Parameter param = cameraPreviewParameterCollection.Find("Frame");
                            if (param != null)
                            {
                                param.Value = newFrameval;
                                // The loop stops only after "Frame" was written; without a "Frame"
                                // parameter later rectangles are still examined.
                                break;
                            }
                        }
                    }
                }

                ImageDocument cameraImageDoc = Wizard.CameraPreview.LiveImageDocument;

                // The first display channel is forced to mono before it is stored in the preview
                // channel.
                if (channelSetup != null && cameraImageDoc.Metadata.DisplaySetting.Channels.Count > 0)
                {
                    ChannelSetting channelDisplay = cameraImageDoc.Metadata.DisplaySetting.Channels[0];
                    channelDisplay.ColorMode = ChannelColorModes.Monochrome;

                    Wizard.StoreDisplaySettings(channelSetup, cameraImageDoc.Metadata.DisplaySetting.Channels[0]);
                }

                if (Wizard.CameraPreview.IsLiveRunning)
                {
                    Wizard.CameraPreview.StopLive();
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("ScanProfileWizardStepPreviewScan: SaveParameters: StopLive!");
                    }
                }

                // The lamp is switched off after its value has been saved above.
                Wizard.TransmittedLightPrescanLampViewModel.Intensity = 0;

                // update SlideData with real-scan parameters
                if (Wizard.WorkScanProfile.MakePrescanPreview && Wizard.SlideData != null)
                {
                    // rectROI holds whatever the loop last cast; with no rectangle in the layer it
                    // keeps its earlier value.
                    Wizard.SlideData.SetRoiTilesRegion(rectROI);
                }
            }
            else
            {
                // the snapped image (onSetup) is available in LiveImageDocument of TransactedExperimentViewModel, onSnap in GeneratedImageDocument
                if (Wizard.UseRACCoarse)
                {
                    // RAC coarse keeps its settings on the scan camera: its display settings go
                    // into the RAC channel, live and triggered acquisition stop, and the camera's
                    // parameters and exposure go into the focus map setups.
                    ImageDocument cameraImageDoc = Wizard.CameraScan.LiveImageDocument;
                    if (channelSetupRAC != null && cameraImageDoc.Metadata.DisplaySetting.Channels.Count > 0)
                    {
                        ChannelSetting channelDisplay = cameraImageDoc.Metadata.DisplaySetting.Channels[0];
                        channelDisplay.ColorMode = ChannelColorModes.Monochrome;

                        Wizard.StoreDisplaySettings(channelSetupRAC, cameraImageDoc.Metadata.DisplaySetting.Channels[0]);
                    }

                    if (Wizard.CameraScan != null)
                    {
                        Wizard.CameraScan.StopLive();
                        if (log.IsDebugEnabled)
                        {
                            log.Debug("ScanProfileWizardStepPreviewScan: SaveParameters: StopLive!");
                        }
                    }

                    // Stops the triggered continuous camera as well.
                    Wizard.StopTriggeredContinuousCamera(true);

                    Camera camScan = Wizard.CameraViewModel.Device;
                    if (CameraPrescanParameterCollection != null)
                    {
                        // Same merge as in preview mode, plus the shading reference flag, which
                        // only the prescan frame setup receives.
                        ParameterCollection paramColl = camScan.ActualParameterGroup[0].Clone();
                        Wizard.RemoveMetaAndReadOnlyParameters(ref paramColl);
                        CameraPrescanParameterCollection.Merge(paramColl);

                        acquisitionPrescanModeSetup.SelectedImagingDevice = camScan.ComponentId;
                        if (cameraPrescanFrameSetup != null)
                        {
                            cameraPrescanFrameSetup.SelectedImagingDevice = camScan.ComponentId;
                            cameraPrescanFrameSetup.ExposureTime = camScan.ExposureTime;
                            cameraPrescanFrameSetup.ExposureAdjust = camScan.Adjust;
                            cameraPrescanFrameSetup.IsAutoExposureChecked = camScan.IsAutoExposure;
                            cameraPrescanFrameSetup.EMGain = camScan.EMGain;
                            cameraPrescanFrameSetup.IsShadingReferenceUsed = camScan.IsShadingReference;
                        }
                    }
                }
                else
                {
                    // Without RAC coarse the settings live in the transacted focus map experiment.
                    // Live stops, the experiment is detached, and its hardware settings pool is
                    // reduced to the settings still in use.
                    Wizard.TransactedExperimentVM.StopLive();
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("ScanProfileWizardStepPreviewScan: EndStepCore: StopLive!");
                    }
                    TransactedExperimentViewModel.ActiveExperiment = null;
                    Wizard.FocusMapViewModel.Experiment = null;

                    // Reloads the collection for whichever device the experiment now selects.
                    CameraPrescanParameterCollection = acquisitionPrescanModeSetup.DetectorsParameterGroup.Find(acquisitionPrescanModeSetup.SelectedImagingDevice);

                    // When a "HardwareBefore" setting exists but the experiment's before-setting
                    // has another name, "HardwareBefore" is merged into the named one.
                    HardwareSetting siblingBefore = Wizard.WorkScanProfile.FocusMapExperiment.HardwareSettingsPool.TryFindItemByName("HardwareBefore");
                    if (siblingBefore != null && !Wizard.WorkScanProfile.FocusMapExperiment.BeforeHardwareSettingName.Equals("HardwareBefore"))
                    {
                        HardwareSetting beforeHardwareSetting = Wizard.WorkScanProfile.FocusMapExperiment.HardwareSettingsPool.TryFindItemByName(Wizard.WorkScanProfile.FocusMapExperiment.BeforeHardwareSettingName);
                        if (beforeHardwareSetting != null) {
                            beforeHardwareSetting.Merge(siblingBefore, true);
                        }
                    }

                    // namesCSV is shared by reference across all usage count calls.
                    string namesCSV = null;
                    // Walks the pool backwards so that RemoveAt does not shift entries not yet
                    // visited.
                    for (int i=Wizard.WorkScanProfile.FocusMapExperiment.HardwareSettingsPool.Count-1; i>=0; i--)
                    {
                        int usageCount = HardwareExperimentFactory.GetHardwareSettingUsageCount(Wizard.WorkScanProfile.FocusMapExperiment, Wizard.WorkScanProfile.FocusMapExperiment.HardwareSettingsPool[i].Name, out namesCSV);
                        if (usageCount == 0)
                        {
                            // Unused settings are removed, except "HardwareBefore", which is
                            // always kept.
                            if (!Wizard.WorkScanProfile.FocusMapExperiment.HardwareSettingsPool[i].Name.Equals("HardwareBefore"))
                            {
                                Wizard.WorkScanProfile.FocusMapExperiment.HardwareSettingsPool.RemoveAt(i);
                            }
                        }
                        else
                        {
                            // Settings still in use are shortened rather than removed.
                            Wizard.WorkScanProfile.FocusMapExperiment.HardwareSettingsPool[i].ShortenThisInstance();
                        }
                    }
                }

                // Both RAC and non-RAC prescan save the current focus value and stage position,
                // then validate the coarse focus map step data.
                Wizard.FocusMapViewModel.StoreCurrentFocusValue();
                Wizard.StoreCurrentStagePosition();
                Wizard.ValidateExperimentDataofStep(ScanProfileWizard.PolluxExperimentType.FocusMapCoarse);
                // end of real scan settings
                // signal that data exchange is complete

            }
            // Set in both modes, so EndStepCore will not save again.
            dataSaved = true;
        }

        /// <summary>
        /// Switches the prescan camera. It first merges the current camera's live parameters into
        /// the current prescan collection, then selects or creates the collection of the other
        /// camera. Null or empty ids do nothing.
        /// </summary>
        public void SetNewCamera(ComponentId otherCamera)
        {
            if (!ComponentId.IsNullOrEmpty(otherCamera))
            {
                Camera camScan = Wizard.CameraViewModel.Device;
                ParameterCollection paramColl = camScan.ActualParameterGroup[0].Clone();
                Wizard.RemoveMetaAndReadOnlyParameters(ref paramColl);
                // Keeps the settings of the camera being left before the collection is replaced.
                CameraPrescanParameterCollection.Merge(paramColl);

                // new camera in the parameter collection group spool?
                ParameterCollection newParamCams = acquisitionPrescanModeSetup.DetectorsParameterGroup.Find(otherCamera);
                // An existing entry for the camera in the detectors group is reused as it is.
                if (newParamCams != null)
                {
                    CameraPrescanParameterCollection = newParamCams;
                    Wizard.CameraParameterCollection = CameraPrescanParameterCollection;
                }
                else
                {
                    // no, find the camera in the system and add the parameter to the collection
                    foreach (Camera newCam in ScanProfileWizard.AcquisitionCameras)
                    {
                        // The first acquisition camera with a matching id gets a copy of its
                        // parameters added. If none matches, the collection stays unchanged, but
                        // SelectedCamera still changes below.
                        if (newCam.ComponentId == otherCamera)
                        {
                            ParameterCollection paramColl1 = newCam.ActualParameterGroup[0].Clone();
                            Wizard.RemoveMetaAndReadOnlyParameters(ref paramColl1);
                            acquisitionPrescanModeSetup.DetectorsParameterGroup.Add(paramColl1);

                            // ... and find parameter of the new camera
                            CameraPrescanParameterCollection = acquisitionPrescanModeSetup.DetectorsParameterGroup.Find(otherCamera);
                            Wizard.CameraParameterCollection = CameraPrescanParameterCollection;
                            break;
                        }
                    }
                }
                // The view is rebuilt for the new camera.
                Wizard.SelectedCamera = otherCamera;
                ConfigureImageViewControl(Wizard.UseRACCoarse);
            }
        }

        /// <summary>
        /// Rebuilds the document container for prescan mode. With live true it shows a camera's
        /// live image; otherwise it shows the last snap file, or an empty document when none has
        /// been recorded. The stage and navigation options are turned on.
        /// </summary>
        public void ConfigureImageViewControl(bool live)
        {
            // Cleared before a new container is created.
            Wizard.DocumentContainer = null;

            ImageDocument tmpPrescanImageDoc = null;
            if (live)
            {
                // RAC coarse always shows the scan camera.
                Camera CamFMView = Wizard.CameraScan;

                if (!Wizard.UseRACCoarse)
                {
                    // get selected imaging camera of coarse focus map
                    foreach (Camera newCam in ScanProfileWizard.AcquisitionCameras)
                    {
                        // Without RAC, the focus map's selected imaging camera is shown; if
                        // several cameras match, the last one wins, and with no match the scan
                        // camera stays.
                        if (newCam.ComponentId == acquisitionPrescanModeSetup.SelectedImagingDevice)
                        {
                            CamFMView = newCam;
                        }
                    }
                }                
                // set DocumentContainer to camera snap
                ImageDocument cameraImageDoc = CamFMView.LiveImageDocument;
                if (cameraImageDoc != null)
                {
                    tmpPrescanImageDoc = cameraImageDoc;

                    GraphicLayer previewGraphicLayer = cameraImageDoc.Metadata.Layers.EnsureLayer("Preview");
                    foreach (GraphicElement ge in previewGraphicLayer.Elements)
                    {
                        if (ge.GetType() == typeof(CrossHairsGraphics))
                        {
                            ge.Visibility = Visibility.Hidden;
                        }
                    }
                }
                
            }
            else
            {
                // The snap file is opened load-on-demand and cloned, and the opened document is
                // closed afterwards.
                ImageDocument imageFile = new ImageDocument();

                // set image container to generated file
                ImageOpeningOptions options = new ImageOpeningOptions();
                options.IsLoadOnDemand = true;

                // An empty path means no snap since BeginStepCore, so an empty document is shown.
                if (Wizard.LastGeneratedSnapImage != string.Empty)
                {
                    try
                    {
                        imageFile.Open(Wizard.LastGeneratedSnapImage, options);
                        // When opening fails the error is logged and the document stays null.
                        tmpPrescanImageDoc = imageFile.Clone();
                    }
                    catch (Exception ex)
                    {
                        log.ErrorFormat("ScanProfileWizardStepPreviewScan: ConfigureImageViewControl: exception {0} !", ex.Message);
                    }
                }
                else
                {
                    tmpPrescanImageDoc = imageFile.Clone();
                }
                // Closes the opened document after it has been cloned.
                imageFile.Close();
            }

            // Uses the "ScanProfileWizard" document template, the same one used in preview mode.
            UIDocumentWindowTemplate uiDocumentTemplate = ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates["ScanProfileWizard"];
            Wizard.DocumentContainer = new DocumentContainer(tmpPrescanImageDoc, uiDocumentTemplate);

            // take the RAC color or Preview color
            if (live && Wizard.UseRACCoarse && channelSetupRAC != null)
            {
                // The RAC channel's display settings are applied only to the live RAC image; snap
                // files keep their own settings.
                Wizard.SetLiveImageDisplaySettings(tmpPrescanImageDoc.Metadata.DisplaySetting.Channels[0], channelSetupRAC);
            }

            // Registers the stage and the wizard as option contexts; EndStepCore removes
            // "Navigation" again.
            Image2dViewModel image2dviewmodel = Wizard.GetImage2dView();
            image2dviewmodel.OptionsDataContexts.RegisterDataContext("Stage", Wizard.StageViewModel);
            image2dviewmodel.OptionsDataContexts.RegisterDataContext("Navigation", Wizard);
            image2dviewmodel.DisableMeasure();
            image2dviewmodel.Overlay.IsMeasureEnabled = false;
            image2dviewmodel.Overlay.ScalingChangeMode = ScalingChangeMode.KeepView;

            // set buttons
            ViewerBase viewer = Wizard.DocumentContainer.ViewInfos[typeof(Image2dViewModel)].Viewer;
            // Shown here, but hidden in preview mode.
            viewer.OptionsVisibilities.RegisterDataContext("Stage", Visibility.Visible);
            viewer.OptionsVisibilities.RegisterDataContext("Navigation", Visibility.Visible);
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Derives PrescanROIRect, in live-image coordinates, from the preview camera's "Frame"
        /// parameter. It also copies "Frame" into "AutoExposureFrame" so auto exposure measures the
        /// same area.
        /// </summary>
        private void SetupPreviewROIRect()
        {
            // Used when there is no "Frame" parameter, and also passed as the parse fallback.
            Rect previewba = new Rect(0, 0, 100, 100);

            Parameter frameParam = cameraPreviewParameterCollection.Find("Frame");
            Parameter autoexptermParam = cameraPreviewParameterCollection.Find("AutoExposureFrame");
            String frameStr = "";
            if (frameParam != null)
            {

                frameStr = frameParam.Value;
                // "Frame" is stored in sensor coordinates as an invariant-culture rectangle
                // string.
                previewba = PropertyConverter.GetRectFromString(frameStr, previewba);

                Rect offset = Wizard.PrescanCameraLiveROI;
                // Shifts by the live region's origin. Example: frame (200,100,400,300) with the
                // live region at (50,20) gives (150,80,400,300).
                previewba.Offset(-offset.Left, -Wizard.PrescanCameraLiveROI.Top);

                if (autoexptermParam != null)
                {
                    // Copies the raw sensor-coordinate string.
                    autoexptermParam.Value = frameParam.Value;
                }
            }

            // A rectangle equal to the whole live region leaves PrescanROIRect unchanged.
            if (previewba != Wizard.PrescanCameraLiveROI)
            {
                Wizard.PrescanROIRect = previewba;
            }
        }

        /// <summary>
        /// These camera and focus commands pass straight to the wizard.
        /// </summary>
        public void StartSmartSetup()
        {
            Wizard.StartSmartSetup();
        }

        public void StartAutoFocus()
        {
            Wizard.StartAutoFocus();
        }

        public void StopAutoFocus()
        {
            Wizard.StopAutoFocus();
        }

        public void StartLive()
        {
            Wizard.StartLive();
        }

        public void StopLive()
        {
            Wizard.StopLive();
        }

        public void StartSnap()
        {
            Wizard.StartSnap();
        }

        public void StopSnap()
        {
            Wizard.StopSnap();
        }

        #endregion Private methods


        #region Public Properties

        /// <summary>
        /// Write-only; it is read by OnEndingStepCore.
        /// </summary>
        public bool NewPreviewAvailable
        {
            set { newPreviewAvailable = value; }
        }

        /// <summary>
        /// Mode flag bound by the UI.
        /// </summary>
        public bool PrescanMode
        {
            get
            {
                return prescanMode;
            }
            set
            {
                // Saves the mode being left, but only on a real change, because SaveParameters
                // reads the old value.
                if (prescanMode != value)
                {
                    SaveParameters();
                }
                prescanMode = value;
                // Any change or same-value set marks the data as not yet saved for the new mode.
                dataSaved = false;

                OnPropertyChanged("PrescanMode");
            }
        }

        public ScanProfile WorkScanProfile
        {
            get
            {
                return Wizard.WorkScanProfile;
            }
        }

        /// <summary>
        /// Lazily finds the focus map block's acquisition mode setup and the scan camera's
        /// parameter collection, adding a copy from the scan camera when needed. It merges matching
        /// frame setup parameters and sets the RAC channel when that is missing.
        /// </summary>
        public ParameterCollection CameraPrescanParameterCollection
        {
            get
            {
                // Built once; later calls return the cached collection, even when the profile's
                // selected device changes, until the setter replaces it.
                if (cameraPrescanParameterCollection == null)
                {

                    // The focus map block is expected at index 0.
                    AcquisitionBlock acquisitionFocusMapBlock = Wizard.WorkScanProfile.FocusMapExperiment.ExperimentBlocks[0] as AcquisitionBlock;
                    if (acquisitionFocusMapBlock != null)
                    {
                        acquisitionPrescanModeSetup = acquisitionFocusMapBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;

                        // Same selection rule as for the preview camera, applied to the scan
                        // camera.
                        if (acquisitionPrescanModeSetup.SelectedImagingDevice == Wizard.CameraScan.ComponentId)
                        {
                            cameraPrescanParameterCollection = acquisitionPrescanModeSetup.DetectorsParameterGroup.Find(acquisitionPrescanModeSetup.SelectedImagingDevice);
                        }
                        else
                        {
                            log.InfoFormat("ScanProfileWizardStepPreviewScan: wrong prescan camera configured! Use {0} camera.", Wizard.CameraScan.Name);
                            // find parameters of AcquisitionScanModeControl
                            cameraPrescanParameterCollection = acquisitionPrescanModeSetup.DetectorsParameterGroup.Find(Wizard.CameraScan.ComponentId);
                            if (null == cameraPrescanParameterCollection)
                            {
                                cameraPrescanParameterCollection = Wizard.CameraScan.ActualParameterGroup[0].Clone();
                                Wizard.RemoveMetaAndReadOnlyParameters(ref cameraPrescanParameterCollection);
                                acquisitionPrescanModeSetup.DetectorsParameterGroup.Add(cameraPrescanParameterCollection);
                            }
                            acquisitionPrescanModeSetup.SelectedImagingDevice = Wizard.CameraScan.ComponentId;
                        }

                        DimensionSetup dimension = acquisitionFocusMapBlock.GetDimensionSetup(typeof(MultiTrackSetup));
                        if (null != dimension)
                        {
                            MultiTrackSetup multiSetup = dimension as MultiTrackSetup;
                            // Only the first track is examined, because of the break below.
                            foreach (TrackSetup trackSetup in multiSetup.Tracks)
                            {
                                foreach (ChannelSetup channelSetup in trackSetup.Channels)
                                {
                                    // Each channel overwrites the field, so the last channel of
                                    // the first track is kept.
                                    cameraPrescanFrameSetup = channelSetup.DataGrabberSetup as CameraFrameSetup;
                                    if (null != cameraPrescanFrameSetup && cameraPrescanFrameSetup.SelectedImagingDevice == Wizard.CameraScan.ComponentId)
                                    {
                                        cameraPrescanParameterCollection.Merge(cameraPrescanFrameSetup.DeviceParameters);
                                    }
                                }
                                // Leaves after the first track.
                                break;
                            }

                            // Sets the RAC channel only when the constructor did not.
                            if (Wizard.UseRACCoarse && Wizard.WorkScanProfile.MakePrescanPreview)
                            {
                                if (null == channelSetupRAC)
                                {
                                    channelSetupRAC = multiSetup.Tracks[0].Channels[0];
                                }
                            }

                        }
                    }
                    else
                    {
                        log.Error("ScanProfileWizard: ScanProfileWizardStepPreviewScan: AcquisitionBlock of FocusMapExperiment not found!");
                    }
                }
                return cameraPrescanParameterCollection;
            }
            set
            {
                cameraPrescanParameterCollection = value;
            }
        }

        /// <summary>
        /// Parent wizard, used for almost all state.
        /// </summary>
        public ScanProfileWizard Wizard
        {
            get
            {
                return wizscanProfileWizard;
            }
        }

        /// <summary>
        /// The button text names the mode the user would switch to.
        /// </summary>
        public string PrescanSwitchContent
        {
            get
            {
                if (PrescanMode)
                {
                    return Localizer.Instance.GetString("ScanProfileWizardStepPreviewScanControl_ButtonSetUpPreview", "Set up region of interest");
                }
                return Localizer.Instance.GetString("ScanProfileWizardStepPreviewScanControl_ButtonSetUpPrescan", "Set up prescan");
            }
        }

        /// <summary>
        /// The tooltip also describes the target mode rather than the current one.
        /// </summary>
        public string PrescanSwitchToolTip
        {
            get
            {
                if (PrescanMode)
                {
                    return Localizer.Instance.GetString("ScanProfileWizardStepPreviewScanControl_ButtonSetUpPeviewToolTip", "Configure the region of interest for the prescan creation.");
                }
                return Localizer.Instance.GetString("ScanProfileWizardStepPreviewScanControl_ButtonSetUpPrescanToolTip", "Configure the settings for the prescan creation.");
            }
        }

        /// <summary>
        /// Passes through the wizard's offline flag.
        /// </summary>
        public Boolean IsOfflineMode
        {
            get
            {
                return Wizard.IsOfflineMode;
            }
        }

        /// <summary>
        /// Passes through the wizard's fluorescence focus map flag; SetProfileMode raises its
        /// change notification.
        /// </summary>
        public Boolean IsFluorescenseFocusMap
        {
            get
            {
                return Wizard.IsFluorescenseFocusMap;
            }
        }

        #endregion Public Properties

        /// <summary>
        /// Mirrors AllConfigurationsSettled onto both navigation buttons, so the step can be left
        /// in either direction only once all configurations are settled.
        /// </summary>
        private void OnWizscanProfileWizardPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("AllConfigurationsSettled", StringComparison.Ordinal))
            {
                CanMoveToNextStep = Wizard.AllConfigurationsSettled;
                CanMoveToPreviousStep = CanMoveToNextStep;
            }
        }
    }
}
