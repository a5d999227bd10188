/*
 * Sets up the scan-profile step that images the slide label. The constructor finds the label
 * lamp's intensity parameter, the first acquisition block and the preview camera's parameter set
 * in the prescan experiment, and turns the stored "Frame" region into coordinates relative to the
 * prescan live region. BeginStepCore subscribes to the wizard, calls SetupHardware, opens the live
 * image and adds one editable rectangle for the label. While the step is open, changes to that
 * rectangle drive the auto-exposure area. EndStepCore calls StoreData, which converts the
 * rectangle back into sensor coordinates and writes lamp, camera and display settings into the
 * profile, then stops the live image and clears the layer.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
    using System;
    using System.Windows;
    using System.Windows.Media;

    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Application.Wizards;
    using Zenlelio.Micro.Cameras.Primitives;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Devices.Cameras;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Graphics;
    using CyriTix;
    using CyriTix.View;
    using CyriTix.ViewModels;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Utilities;
    using Zenlelio.Micro.ViewModels;
    using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;

    public class ScanProfileWizardStepLabelScan : WizardStepBase
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ScanProfileWizard));

        private ScanProfileWizard wizscanProfileWizard;
        private HardwareExperiment labelExperiment;
        private Parameter labelLightIntensity;
        private AcquisitionBlock labelAquisitionBlock;
        private AcquisitionModeSetup acquisitionModeSetup;
        private ParameterCollection cameraParameterCollection;
        private ChannelSetup channelSetup;
        private GraphicLayer annotationLayer;
        private CameraFrameSetup cameraFrameSetup;
        /// <summary>
        /// Set after the first geometry change on an already acquired slide has asked for a reset.
        /// No shown code clears it, so each step instance makes that request at most once.
        /// </summary>
        private bool resetDone;

        public ScanProfileWizardStepLabelScan(WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            ObjectObserver.Instance.Register(this);

            this.CanMoveToNextStep = true;
            // Backward navigation always mirrors forward navigation in this step.
            this.CanMoveToPreviousStep = this.CanMoveToNextStep;

            // The parent must be a ScanProfileWizard, because the lookups below use this field
            // directly.
            this.wizscanProfileWizard = this.ParentWizard as ScanProfileWizard;

            // Find components
            this.labelExperiment = this.wizscanProfileWizard.WorkScanProfile.PreScanExperiment;
            // The lamp intensity read from the "Preview_LabelLight" setting is the value
            // SetupHardware applies and StoreData writes back.
            var hardwareSetting = this.labelExperiment.HardwareSettingsPool.TryFindItemByName("Preview_LabelLight");
            var rlPrescanLampParameter = hardwareSetting.Find(ComponentIds.RLPrescanLamp);
            this.labelLightIntensity = rlPrescanLampParameter.Find("Intensity");
            // The first experiment block is treated as the label acquisition block.
            this.labelAquisitionBlock = this.labelExperiment.ExperimentBlocks[0] as AcquisitionBlock;
            this.acquisitionModeSetup = this.labelAquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
            // If the block already targets the preview camera, its stored parameters are reused.
            // Otherwise the block is switched to the preview camera, using a stored set for it if
            // one exists.
            if (this.acquisitionModeSetup.SelectedImagingDevice == this.wizscanProfileWizard.CameraPreview.ComponentId)
            {
                this.cameraParameterCollection = this.acquisitionModeSetup.DetectorsParameterGroup.Find(this.acquisitionModeSetup.SelectedImagingDevice);
            }
            else
            {
                log.InfoFormat("ScanProfileWizardStepLabelScan: Configured preview camera not in the system! Use {0} camera.", this.wizscanProfileWizard.CameraPreview.Name);
                this.cameraParameterCollection = this.acquisitionModeSetup.DetectorsParameterGroup.Find(this.wizscanProfileWizard.CameraPreview.ComponentId);
                // Create parameter collection from the current camera settings if not in acquisition block
                if (this.cameraParameterCollection == null)
                {
                    // The camera's current settings are cloned and stripped of meta and read-only
                    // entries, so only writable settings are kept. They are then added to the
                    // detectors group so they are saved with the profile.
                    this.cameraParameterCollection = this.Wizard.CameraPreview.ActualParameterGroup[0].Clone();
                    this.Wizard.RemoveMetaAndReadOnlyParameters(ref this.cameraParameterCollection);
                    this.acquisitionModeSetup.DetectorsParameterGroup.Add(this.cameraParameterCollection);
                }
                this.acquisitionModeSetup.SelectedImagingDevice = this.wizscanProfileWizard.CameraPreview.ComponentId;
            }

            // When multitrack data exists, the first channel of the first track supplies the frame
            // setup. Its device parameters are merged on top, so the saved frame settings win.
            // StoreData writes to cameraFrameSetup without a check, so it relies on this lookup
            // succeeding.
            var multiTrackSetup = this.labelAquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup));
            if (multiTrackSetup != null)
            {
                var multiTrack = multiTrackSetup as MultiTrackSetup;
                this.channelSetup = multiTrack.Tracks[0].Channels[0];
                if (this.channelSetup != null)
                {
                    this.cameraFrameSetup = this.channelSetup.DataGrabberSetup as CameraFrameSetup;
                    if (this.cameraFrameSetup != null)
                    {
                        this.cameraParameterCollection.Merge(this.cameraFrameSetup.DeviceParameters);
                    }
                }
            }
            // Fallback region used when there is no "Frame" parameter or its text gives no
            // rectangle.
            Rect roiRect = new Rect(0, 0, 100, 100);
            var param1 = this.cameraParameterCollection.Find("Frame");
            var paramAF = this.cameraParameterCollection.Find("AutoExposureFrame");
            string ROIString = "";
            if (param1 != null)
            {
                ROIString = param1.Value;
                roiRect = PropertyConverter.GetRectFromString(ROIString, roiRect);
                Rect prescanROI = this.wizscanProfileWizard.PrescanCameraLiveROI;
                // The stored frame is in sensor coordinates, but the rectangle is drawn on the
                // live image. For example, a frame at (500,300) with the live region at (200,100)
                // becomes (300,200), with width and height unchanged.
                roiRect.Offset(-prescanROI.Left, -this.wizscanProfileWizard.PrescanCameraLiveROI.Top);
                if (paramAF != null)
                {
                    // Auto exposure starts out measuring the same area as the stored label frame.
                    paramAF.Value = param1.Value;
                }
            }
            this.wizscanProfileWizard.LabelROIRect = roiRect;
            // Finish is offered only when the experiment, the lamp parameter and the acquisition
            // block were all found.
            this.ParentWizard.IsFinishEnabled = this.labelExperiment != null && this.labelLightIntensity != null && this.labelAquisitionBlock != null;
            this.CanMoveToNextStep = true;
        }

        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            // Removing the handler before adding it keeps a re-entered step from subscribing
            // twice.
            this.wizscanProfileWizard.PropertyChanged -= this.OnWizscanProfileWizardPropertyChanged;
            this.wizscanProfileWizard.PropertyChanged += this.OnWizscanProfileWizardPropertyChanged;

            if (log.IsDebugEnabled)
            {
                log.Debug("ScanProfileWizardStepLabelScan: BeginStepCore");
            }
            // Forward and back navigation are set again by OnWizscanProfileWizardPropertyChanged
            // when the wizard reports this flag.
            this.Wizard.AllConfigurationsSettled = false;
            this.Wizard.FocusMapViewModel.AllConfigurationsSettled = true;
            this.Wizard.DocumentContainer = null;
            this.Wizard.HelpId = this.Wizard.IsFluorescense ? "9057" : "9051";
            // This must run before the live document is used, because it widens the camera frame
            // to the whole prescan live region.
            this.SetupHardware();
            var imageDocument = this.wizscanProfileWizard.CameraPreview.LiveImageDocument;
            this.annotationLayer = imageDocument.Metadata.Layers.EnsureLayer(GraphicLayerUsage.Annotation.ToString());
            // The annotation layer is detached and kept on top, so the label rectangle stays above
            // the image and other graphics.
            this.annotationLayer.LayerFlags = this.annotationLayer.LayerFlags | (GraphicLayerFlags.IsDetached | GraphicLayerFlags.KeepAtTop);
            // set camera preview cross hairs invisible
            if (imageDocument != null)
            {
                var graphicLayer = imageDocument.Metadata.Layers.EnsureLayer("Preview");
                foreach (GraphicElement el in graphicLayer.Elements)
                {
                    // Only elements of exactly this type are hidden; subclasses would stay
                    // visible.
                    if (el.GetType() == typeof(CrossHairsGraphics))
                    {
                        el.Visibility = Visibility.Hidden;
                    }
                }

                var templateReference = ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates["ScanProfileWizard"];
                this.Wizard.DocumentContainer = new DocumentContainer(imageDocument, templateReference);
                // The channel's stored display settings are applied to the first live channel.
                this.Wizard.SetLiveImageDisplaySettings(imageDocument.Metadata.DisplaySetting.Channels[0], this.channelSetup);
            }

            var viewInfo = this.wizscanProfileWizard.DocumentContainer.ViewInfos[typeof(Image2dViewModel)];
            var viewer = viewInfo.Viewer;
            // Stage and navigation options are hidden in this step's viewer.
            viewer.OptionsVisibilities.RegisterDataContext("Stage", Visibility.Hidden);
            viewer.OptionsVisibilities.RegisterDataContext("Navigation", Visibility.Hidden);

            Image2dViewModel image2DViewModel = this.Wizard.GetImage2dView();

            image2DViewModel.DisableMeasure();
            image2DViewModel.Overlay.IsMeasureEnabled = false;
            // Measuring is turned off and scaling is limited to the frame, so dragging edits only
            // the label rectangle.
            image2DViewModel.Overlay.ScalingChangeMode = ScalingChangeMode.MeasureOnFrameOnly;
            RectangleGraphics graphicLabelROI =
                new RectangleGraphics();
                // The rectangle uses the live-image coordinates worked out in the constructor.
                graphicLabelROI.SetRectangle(this.wizscanProfileWizard.LabelROIRect.Left, 
                    this.wizscanProfileWizard.LabelROIRect.Top, 
                    this.wizscanProfileWizard.LabelROIRect.Width, 
                    this.wizscanProfileWizard.LabelROIRect.Height);
                graphicLabelROI.StrokeThickness = 2;
                graphicLabelROI.IsMeasurementVisible = false;
                // do not allow user to rotate the label rectangle
                graphicLabelROI.IsRotationEnable = false;
                this.annotationLayer.Elements.Add(graphicLabelROI);

                // EndStepCore removes this handler before it clears the layer.
                graphicLabelROI.PropertyChanged +=
                    this.graphicLabelROI_PropertyChanged;            
        }

        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            // StoreData must run first. It reads the lamp intensity and the camera values, and the
            // lines below stop the live image and set the lamp to zero, which would otherwise be
            // saved.
            this.StoreData();
            this.wizscanProfileWizard.CameraPreview.StopLive();
            if (log.IsDebugEnabled)
            {
                log.Debug("ScanProfileWizardStepLabelScan: EndStepCore: StopLive!");
            }
            this.wizscanProfileWizard.ReflectedLightPrescanLampViewModel.Intensity = 0;
            // BeginStepCore adds exactly one rectangle, so the first element is the one
            // subscribed. Clear below then empties the layer for the next entry.
            if (this.annotationLayer.Elements.Count > 0)
            {
                RectangleGraphics rectangleGraphicLabelROI = this.annotationLayer.Elements[0] as RectangleGraphics;
                // unregister events for the label rectangle
                if (rectangleGraphicLabelROI != null)
                {
                    rectangleGraphicLabelROI.PropertyChanged -=
                        this.graphicLabelROI_PropertyChanged;
                }
            }
            this.annotationLayer.Elements.Clear();

            this.wizscanProfileWizard.PropertyChanged -= this.OnWizscanProfileWizardPropertyChanged;
        }

        public void SetupHardware()
        {
            wizscanProfileWizard.EnsureRightStagePosition();
            // The lamp gets the value of the label intensity parameter, with the profile's
            // LabelLampIntensity passed to the conversion.
            this.wizscanProfileWizard.ReflectedLightPrescanLampViewModel.Intensity = this.labelLightIntensity.ToDoubleValue(this.wizscanProfileWizard.WorkScanProfile.LabelLampIntensity);
            var roiParam = this.cameraParameterCollection.Find("Frame");
            if (roiParam != null)
            {
                string roiValue = roiParam.Value;
                // During live view the frame covers the whole prescan live region, so the user can
                // place the label rectangle anywhere in it. StoreData later writes the label
                // region back into "Frame".
                roiParam.SetValue(PropertyConverter.GetInvariantStringFromRect(this.wizscanProfileWizard.PrescanCameraLiveROI));
            }
            // The wizard is given this same collection object, so the camera settings and the
            // later merge in StoreData act on one shared set.
            this.wizscanProfileWizard.CameraParameterCollection = this.cameraParameterCollection;
            this.wizscanProfileWizard.SelectedCamera = this.wizscanProfileWizard.CameraPreview.ComponentId;
        }

        public void StoreData()
        {
            // The lamp level the user set is saved before EndStepCore sets the lamp to zero.
            this.labelLightIntensity.SetValue(this.wizscanProfileWizard.ReflectedLightPrescanLampViewModel.Intensity);
            var cameraViewModel = this.wizscanProfileWizard.CameraViewModel;
            var device = cameraViewModel.Device;
            this.acquisitionModeSetup.SelectedImagingDevice = device.ComponentId;
            // Clone parameter collection of camera 
            var deviceParameterCollection = device.ActualParameterGroup[0].Clone();
            this.Wizard.RemoveMetaAndReadOnlyParameters(ref deviceParameterCollection);
            // overwrite parameter value in parameter set
            this.cameraParameterCollection.Merge(deviceParameterCollection);
            this.cameraFrameSetup.SelectedImagingDevice = device.ComponentId;
            this.cameraFrameSetup.ExposureTime = device.ExposureTime;
            this.cameraFrameSetup.ExposureAdjust = device.Adjust;
            this.cameraFrameSetup.IsAutoExposureChecked = device.IsAutoExposure;
            this.cameraFrameSetup.EMGain = device.EMGain;

            // extract rectangle from graphic elements
            if (this.annotationLayer.Elements.Count > 0)
            {
                // The first rectangle is used once a "Frame" parameter exists to take it, and the
                // loop stops there.
                foreach (GraphicElement labelROI
                    in this.annotationLayer.Elements)
                {
                    RectangleGraphics rectangleGraphicLabelROI = labelROI as RectangleGraphics;
                    if (rectangleGraphicLabelROI != null)
                    {
                        this.wizscanProfileWizard.LabelROIRect =
                            rectangleGraphicLabelROI.Bounds;
                        var labelRoi = this.wizscanProfileWizard.LabelROIRect;
                        var prescanROi = this.wizscanProfileWizard.PrescanCameraLiveROI;
                        // Rect is a value type, so only the copy is shifted and LabelROIRect stays
                        // in live-image coordinates. Adding the offset reverses the constructor:
                        // (300,200) with the live region at (200,100) becomes (500,300).
                        labelRoi.Offset(prescanROi.Left, this.wizscanProfileWizard.PrescanCameraLiveROI.Top);
                        string labelROIString = 
                            PropertyConverter.GetInvariantStringFromRect(labelRoi);
                        var roiParam = this.cameraParameterCollection.Find("Frame");
                        if (roiParam != null)
                        {
                            roiParam.SetValue(labelROIString);
                            break;
                        }
                    }
                }
            }
            var imageDocument = this.wizscanProfileWizard.CameraPreview.LiveImageDocument;
            // Display settings are saved only when a channel setup was found and the live image
            // has at least one channel. The color mode is set to Spectrum before saving.
            if (this.channelSetup != null && imageDocument.Metadata.DisplaySetting.Channels.Count > 0)
            {
                imageDocument.Metadata.DisplaySetting.Channels[0].ColorMode = ChannelColorModes.Spectrum;
                this.Wizard.StoreDisplaySettings(this.channelSetup, imageDocument.Metadata.DisplaySetting.Channels[0]);
            }
        }

        /// <summary>
        /// Write-only, and valid only after BeginStepCore has created the annotation layer.
        /// </summary>
        public Visibility AnnotationLayerVisibility
        {
            set { this.annotationLayer.Visibility = value; }
        }

        public ScanProfileWizard Wizard
        {
            get
            {
                return this.wizscanProfileWizard;
            }
        }
       
        private void graphicLabelROI_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to the rectangle's position or size matter here.
            if (e.PropertyName.Equals("Geometry", System.StringComparison.Ordinal))
            {
                RectangleGraphics graphicLabelROI = sender as RectangleGraphics;
                if (graphicLabelROI != null)
                {
                    // Auto exposure follows the rectangle in live-image coordinates while it is
                    // dragged.
                    this.wizscanProfileWizard.CameraViewModel.AutoExposureFrameRectangle =
                        new Rect(graphicLabelROI.Left, graphicLabelROI.Top, graphicLabelROI.Width, graphicLabelROI.Height);
                }
                // Moving the label region after a full or partial acquisition makes the existing
                // result outdated, so the wizard is asked once to reset to a new scan.
                if (!this.resetDone && (this.Wizard.SlideData != null))
                {
                    if (this.Wizard.SlideData.SlideProcessingState == SlideState.Slide_Finished ||
                        this.Wizard.SlideData.SlideProcessingState == SlideState.Slide_Scan_InWork)
                    {
                        this.Wizard.ResetToNewNeccessary = true;
                        this.resetDone = true;
                    }
                }
            }
        }

        private void OnWizscanProfileWizardPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Navigation in both directions is allowed only while the wizard reports that all
            // configurations are settled.
            if (e.PropertyName.Equals("AllConfigurationsSettled", System.StringComparison.Ordinal))
            {
                this.CanMoveToNextStep = wizscanProfileWizard.AllConfigurationsSettled;
                this.CanMoveToPreviousStep = this.CanMoveToNextStep;
            }
        }
    }
}
