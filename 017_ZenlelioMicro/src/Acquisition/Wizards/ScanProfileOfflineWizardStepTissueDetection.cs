/*
 * Runs the tissue-detection step of the offline scan-profile wizard on the prescan preview.
 * BeginStepCore makes sure a preview image exists, rebuilds the viewer through SetNewDocument,
 * restores saved annotation regions and hooks up the histogram. If no preview was loaded, it
 * builds a grey placeholder scaled from the preview calibration. From then on, three event
 * handlers keep the scan profile, the red border rectangle and the histogram markers in step. Each
 * handler briefly unsubscribes another to stop feedback loops, and relevant changes go to
 * StartTdTimer when live update is on. EndStepCore unhooks everything and copies the annotation
 * layer back into the wizard.
 */
#region NameSpaces

using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Wizards;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Graphics;
using CyriTix.View;
using CyriTix.ViewModels;

using Zenlelio.Micro.ViewModels;
using Zenlelio.Micro.UI.Configuration;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;


#endregion


namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Offline Scan Profile Editor
    /// Tissue Detection Step
    /// </summary>
    public class ScanProfileOfflineWizardStepTissueDetection : StepTissueDetectionBase
    {
        #region Fields

        private static readonly ILog2 log = Zenlelio.Micro.Diagnostics.Log4NetWrapper.GetLogger(typeof(ScanProfileOfflineWizard));

        /// <summary>
        /// Set once in the constructor by casting the parent wizard; every member reaches the
        /// offline wizard's profile, preview image and view through it.
        /// </summary>
        private ScanProfileOfflineWizard wizscanProfileWizard;

        #endregion


        #region Properties

        /// <summary>
        /// The scan profile wizard.
        /// </summary>
        public ScanProfileOfflineWizard Wizard { get { return wizscanProfileWizard; } }




        /// <summary>
        /// The Scan profile Tissue Histogram view model.
        /// </summary>
        public ScanProfileTissueHistogramViewModel ScanProfileTissueHistogramViewModel
        {
            // Created lazily on first read from whatever preview image the wizard holds at that
            // moment; InitializeScanProfileTissueHistogram later reassigns its Image so it follows
            // the current preview.
            get
            {
                if (scanProfileTissueHistogramViewModel == null)
                {
                    scanProfileTissueHistogramViewModel = new ScanProfileTissueHistogramViewModel(Wizard.PreviewImage);
                }

                return scanProfileTissueHistogramViewModel;
            }
        }

        #endregion


        #region Method

        /// <summary>
        /// Initializes a new instance of the ScanProfileOfflineWizardStepTissueDetection class.
        /// </summary>
        /// <param name="parentWizard"></param>
        /// <param name="control"></param>
        /// <param name="title"></param>
        public ScanProfileOfflineWizardStepTissueDetection(WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            // The parent must be a ScanProfileOfflineWizard: any other type leaves the field null
            // and the next line throws a NullReferenceException.
            this.wizscanProfileWizard = this.ParentWizard as ScanProfileOfflineWizard;

            this.ScanProfileCommonData = Wizard.WorkScanProfile.ScanProfileCommonData;
        }


        /// <summary>
        /// BeginStep
        /// </summary>
        /// <param name="stepOptions"></param>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("ScanProfileOfflineWizardStepTissueDetection: BeginStepCore");
            }

            //set helpID dependent on scan mode
            Wizard.HelpId = this.Wizard.IsFluorescense ? "9059" : "9053";

            // A preview is built here only when no prescan image was loaded; an existing one keeps
            // its pixels and scaling.
            if (Wizard.PreviewImage == null)
            {
                Matrix previewCalibration;

                // As we re-use the ROI here, we don't need to set up the Element bounds. This will be handled in ScanProfileWizardStepTissueDetection.
                Wizard.PreviewImage = new ImageDocument(PixelType.Bgr24, new SubsetBounds((int)Wizard.PrescanROIRect.Width, (int)Wizard.PrescanROIRect.Height));

                // Every pixel is set to 100 in each of the three channels, so the viewer,
                // histogram and border have an image of the prescan ROI size to work on.
                Wizard.PreviewImage.CreateAccessor().Fill(100f, 100f, 100f);

                previewCalibration = ScanManager.Instance.PreviewCalibrationData.GetTransformationMatrix(SlideScannerTrayTypes.Scan);

                // DistanceUnitItem / constructor doesn't fit Geometry units
                if (!previewCalibration.IsIdentity)
                {

                    // Transforming a unit square by the calibration matrix gives the size of one
                    // preview pixel; for a matrix scaling by 8 in both axes the rectangle becomes
                    // 8 by 8, stored as 8 micrometers per pixel in X and Y. An identity matrix
                    // skips this and leaves the scaling untouched.
                    Rect previewRect = new Rect(0.0, 0.0, 1, 1);
                    previewRect.Transform(previewCalibration);

                    DistanceUnitItem previewHeight = DistanceUnitItem.FromMicrometers(previewRect.Height);
                    DistanceUnitItem previewWidth = DistanceUnitItem.FromMicrometers(previewRect.Width);
                    Wizard.PreviewImage.Metadata.Scaling["X"] = previewWidth;
                    Wizard.PreviewImage.Metadata.Scaling["Y"] = previewHeight;
                }
            }

            // Must run after the preview exists, because it sizes the border from the preview
            // bounds and wraps the image in a new document container.
            SetNewDocument();

            // Because && binds tighter than ||, regions are restored in two cases: the profile
            // uses a detection mode other than Manually and holds stored elements, or the
            // slide has been previewed (TissueDetectionModes holds no None mode: that test always held).
            if (Wizard.WorkScanProfile.TissueDetectionMode != TissueDetectionModes.Manually &&
                Wizard.WorkElementCollection != null && Wizard.WorkElementCollection.Count > 0 ||
                Wizard.SlideData != null && Wizard.SlideData.SlideProcessingState >= SlideState.Slide_Previewed)
            {
                GraphicLayer annotationLayer = Wizard.PreviewImage.Metadata.Layers.EnsureLayer(AnnotationLayerUsage);
                // Cleared first so that revisiting the step doesn't add the stored regions twice;
                // EndStepCore fills WorkElementCollection from this same layer.
                annotationLayer.Elements.Clear();

                foreach (GraphicElement ge in Wizard.WorkElementCollection)
                {
                    // Stored regions are redrawn with the same 2-pixel stroke the overlay uses for
                    // new shapes and without measurement labels.
                    ge.StrokeThickness = 2.0;
                    ge.IsMeasurementVisible = false;
                    annotationLayer.Elements.Add(ge);
                }

                annotationLayer.Visibility = Visibility.Visible;
            }

            // Entering the step always starts without an active pipette; the profile handler is
            // subscribed only on the next line, so this reset is not handled as a settings change.
            this.Wizard.WorkScanProfile.CurrentPipetteMode = PipetteMode.None;
            this.Wizard.WorkScanProfile.PropertyChanged += TissueDetectionSettings_PropertyChanged;
            // Must follow the preview set-up above, since it binds the histogram to
            // Wizard.PreviewImage.
            InitializeScanProfileTissueHistogram();

            // Reads the X and Y scaling entries of the preview and multiplies their values by 1000
            // into the base step's scale properties.
            XScaleMm = Wizard.PreviewImage.Metadata.Scaling["X"].Value * 1000;
            YScaleMm = Wizard.PreviewImage.Metadata.Scaling["Y"].Value * 1000;
        }

        /// <summary>
        /// EndStep
        /// </summary>
        /// <param name="stepOptions"></param>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            // Its elements are the regions the user drew, and they are saved below after the
            // handlers are detached.
            GraphicLayer annotationLayer = Wizard.PreviewImage.Metadata.Layers.EnsureLayer(AnnotationLayerUsage);

            // The three subscriptions made in BeginStepCore and SetNewDocument are removed, so
            // leaving the step stops the syncing and the re-detection triggers.
            Wizard.GetImage2dView().PropertyChanged -= image2dView_PropertyChanged;
            this.Wizard.WorkScanProfile.PropertyChanged -= TissueDetectionSettings_PropertyChanged;
            this.ScanProfileTissueHistogramViewModel.PropertyChanged -= ScanProfileTissueHistogramViewModel_PropertyChanged;

            // Only the border rectangle is removed from the preview; the border values themselves
            // stay in the profile.
            if (borderLayer != null && borderLayer.Elements.Count > 0)
            {
                // Remove Borders
                borderLayer.Elements.Clear();
            }

            if (graphicBorder != null)
            {
                graphicBorder.PropertyChanged -= graphicBorder_PropertyChanged;
            }

            // A new collection replaces the old one rather than being cleared. It receives every
            // element from the annotation layer, so BeginStepCore can restore the regions on the
            // next visit.
            Wizard.WorkElementCollection = new GraphicElementCollection();

            foreach (GraphicElement ge in annotationLayer.Elements)
            {
                Wizard.WorkElementCollection.Add(ge);
            }

            StoreControlSettings(Wizard.GetImage2dView());
        }


        /// <summary>
        /// Rebuilds the viewer around the current preview image and, outside histogram mode,
        /// replaces the draggable border rectangle. It can run repeatedly, so every subscription is
        /// removed before it is added.
        /// </summary>
        public void SetNewDocument()
        {
            // The old container is dropped before the new one is built around the same preview.
            Wizard.DocumentContainer = null;

            // Preview size in pixels, the reference for converting between the four border margins
            // and the rectangle.
            this.PreviewImageSize = new Rect(new Size(this.Wizard.PreviewImage.Bounds.SizeX, this.Wizard.PreviewImage.Bounds.SizeY));

            UIDocumentWindowTemplate documentTemplate = ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates["ScanProfileWizardTissueDetection"];
            this.Wizard.DocumentContainer = new DocumentContainer(this.Wizard.PreviewImage, documentTemplate);

            Image2dViewModel viewModelVie = Wizard.GetImage2dView();
            viewModelVie.DisableMeasure();
            viewModelVie.Overlay.IsMeasureEnabled = false;
            viewModelVie.Overlay.IsCustomButtonBarVisible = false;
            viewModelVie.Overlay.IsCustomizeButtonVisible = false;
            viewModelVie.Overlay.ScalingChangeMode = Zenlelio.Micro.ViewModels.ScalingChangeMode.ShowInScalingInformation;


            viewModelVie.Overlay.IsAutoColor = false;
            viewModelVie.Overlay.NewElementColor = new SolidColorBrush(Colors.Green);

            viewModelVie.Overlay.StrokeThickness = 2;

            // Pipe-delimited tool names: only the four shape tools are enabled and shown.
            // Measurement is switched off above, so the user can only draw regions.
            viewModelVie.EnabledTools = "|RectangleGraphics|CircleGraphics|PolygonGraphics|BezierGraphics|";
            viewModelVie.VisibleTools = viewModelVie.EnabledTools;

            // Saved display adjustments and the kept drawing tool are reapplied to the freshly
            // created view.
            if (this.LastAdjustmentsAvailable)
            {
                viewModelVie.DisplaySetting = this.DisplaySetting;
            }

            viewModelVie.Overlay.IsShapeSelectionKept = this.KeepTool;
            if (this.KeepTool)
            {
                viewModelVie.Overlay.NextNewShapeCategory = this.ActiveShape;
            }

            // Removing before adding keeps exactly one subscription however often this method runs
            // on the same view model.
            viewModelVie.PropertyChanged -= image2dView_PropertyChanged;
            viewModelVie.PropertyChanged += image2dView_PropertyChanged;

            // TissueDetectionModes holds no Histogram mode (another version's name): the border
            // layer and rectangle are always created, and the profile handler always syncs them.
            {
                borderLayer = this.Wizard.PreviewImage.Metadata.Layers.EnsureLayer(BorderLayerUsage, 0);
                borderLayer.LayerFlags |= GraphicLayerFlags.Move | GraphicLayerFlags.SupportsSubsetBounds |
                        GraphicLayerFlags.NoAutoAlpha;

                // The previous rectangle is detached first so its later geometry changes can no
                // longer write border values.
                if (graphicBorder != null)
                {
                    graphicBorder.PropertyChanged -= graphicBorder_PropertyChanged;
                }

                graphicBorder = new RectangleGraphics();
                graphicBorder.Name = "TD Borders";
                // The margins are measured inward from each image edge. With a 1000 by 800 preview
                // and left 50, top 20, right 30, bottom 40, the rectangle sits at (50, 20) with
                // size 920 by 740.
                graphicBorder.SetRectangle(this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderLeft, this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderTop, this.PreviewImageSize.Width - (this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderLeft + this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderRight), this.PreviewImageSize.Height - (this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderTop + this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderBottom));
                graphicBorder.StrokeThickness = 1.0;
                graphicBorder.Stroke = new SolidColorBrush(Colors.Red);
                graphicBorder.IsMeasurementVisible = false;
                graphicBorder.IsRotationEnable = false;
                borderLayer.Elements.Add(graphicBorder);
                // Subscribed only after SetRectangle, so placing the rectangle doesn't write the
                // borders back.
                graphicBorder.PropertyChanged += graphicBorder_PropertyChanged;
            }
        }


        private void image2dView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Once the view leaves pipette drawing, the profile's pipette mode is reset so no
            // pipette stays armed.
            if (e.PropertyName == "OperationMode" && Wizard.GetImage2dView().OperationMode != ViewOperationModes.Pipette)
            {
                Wizard.WorkScanProfile.CurrentPipetteMode = PipetteMode.None;
            }
        }

        /// <summary>
        /// Runs for every profile property change. With live update on, detection-relevant changes
        /// are deferred through StartTdTimer. Border values move the rectangle, and grey levels
        /// move the histogram markers.
        /// </summary>
        private void TissueDetectionSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)

        {
            // Marks changes that come from the profile, so the histogram handler doesn't write a
            // marker moved from here back as a manual high value; it is cleared at the end of this
            // method.
            isTissueDetectionSettingsChangePending = true;
            if (Wizard.TissueDetectionLiveUpdate)
            {
                switch (e.PropertyName)
                {
                    // These settings don't re-run detection directly but through StartTdTimer.
                    case "MinGreyLevelGlass":
                    case "MaxGreyLevelBlack":
                    case "MaxGreyLevelGlass":
                    case "HighLevelSample":
                    case "BorderRight":
                    case "BorderTop":
                    case "BorderLeft":
                    case "BorderBottom":
                    case "MaxElongation":
                    case "MinRegionSize":
                    case "OverThePeakFactor":
                    case "AirBorderDilate":
                    case "TissueRegionDilation":
                        {
                            if (log.IsDebugEnabled)
                            {
                                log.DebugFormat("ScanProfileWizardStepTissueDetection: TissueDetectionSettings_PropertyChanged: {0}", e.PropertyName);
                            }
                            this.StartTdTimer();
                            break;
                        }
                    // These two need handling beyond starting the timer, done in
                    // HandleTissueDetectionSettingsChange.
                    case "AutomaticHighLevelSample":
                    case "SpecimenHighValue":
                        {
                            HandleTissueDetectionSettingsChange(e.PropertyName);
                            break;
                        }
                }
            }

            // react directly (no timer); no Histogram mode in TissueDetectionModes: always
            {
                switch (e.PropertyName)
                {
                    case "BorderRight":
                    case "BorderTop":
                    case "BorderLeft":
                    case "BorderBottom":
                        
                        // Detached while the rectangle is reset, so the resulting Geometry change
                        // doesn't round-trip into the border properties that just changed.
                        graphicBorder.PropertyChanged -= graphicBorder_PropertyChanged;
                        graphicBorder.SetRectangle(this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderLeft,
                            this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderTop,
                            this.PreviewImageSize.Width - (this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderLeft + this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderRight),
                            this.PreviewImageSize.Height - (this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderTop + this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderBottom)
                            );
                        graphicBorder.PropertyChanged += graphicBorder_PropertyChanged;
                        break;
                   
                    default:
                        // don't do anything
                        break;
                }
            }
            // (no Histogram mode in TissueDetectionModes: always)
            {
                switch (e.PropertyName)
                {
                    case "MaxGreyLevelBlack":
                        // The low marker follows MaxGreyLevelBlack and the high marker follows
                        // SpecimenHighValue.
                        this.ScanProfileTissueHistogramViewModel.LowValue =
                            this.Wizard.WorkScanProfile.MaxGreyLevelBlack;
                        break;
                    case "SpecimenHighValue":
                        this.ScanProfileTissueHistogramViewModel.HighValue =
                            this.Wizard.WorkScanProfile.SpecimenHighValue;
                        break;
                    default:
                        // don't do anything
                        break;
                }
            }

            isTissueDetectionSettingsChangePending = false;
        }

        private void graphicBorder_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only moves and resizes matter; other rectangle property changes are ignored.
            if (e.PropertyName.Equals("Geometry", StringComparison.Ordinal))
            {
                RectangleGraphics border = sender as RectangleGraphics;
                if (border != null)
                {
                    // Detached while the four borders are written, so no single write resets the
                    // rectangle or starts the timer by itself; the timer starts once after all
                    // four.
                    this.Wizard.WorkScanProfile.PropertyChanged -= TissueDetectionSettings_PropertyChanged;
                    // Each margin is truncated to int and clamped at 0 when the rectangle goes
                    // past the image. With a 1000-wide preview, Left 50.7 and Width 920 give
                    // BorderLeft 50 and BorderRight (int)29.3 = 29, while Left -5.3 gives -5,
                    // stored as 0.
                    int value = (int)border.Left;
                    this.Wizard.WorkScanProfile.BorderLeft = value < 0 ? 0 : value;

                    value = (int)border.Top;
                    this.Wizard.WorkScanProfile.BorderTop = value < 0 ? 0 : value;

                    Rect previewSize = this.PreviewImageSize;
                    value = (int)(previewSize.Width - border.Left - border.Width);
                    this.Wizard.WorkScanProfile.BorderRight = value < 0 ? 0 : value;
                    value = (int)(this.PreviewImageSize.Height - border.Top - border.Height);
                    this.Wizard.WorkScanProfile.BorderBottom = value < 0 ? 0 : value;

                    if (Wizard.TissueDetectionLiveUpdate)
                    {
                        this.StartTdTimer();
                    }
                    this.Wizard.WorkScanProfile.PropertyChanged += TissueDetectionSettings_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Carries marker drags on the histogram back into the profile's grey-level settings.
        /// </summary>
        private void ScanProfileTissueHistogramViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Low":
                    {
                        // keep timer activities updated
                        this.Wizard.WorkScanProfile.MaxGreyLevelBlack = (int)(this.ScanProfileTissueHistogramViewModel.LowValue + 0.5);
                        break;
                    }
                case "High":
                    {
                        // keep timer activities updated if not triggered from tissue detection settings change
                        if (!this.isTissueDetectionSettingsChangePending)
                        {
                            this.Wizard.WorkScanProfile.SpecimenHighValue = (int)(this.ScanProfileTissueHistogramViewModel.HighValue + 0.5);
                            this.Wizard.WorkScanProfile.AutomaticHighLevelSample = false;
                        }
                        // Runs whether or not the value was written, keeping MaxGreyLevelGlass
                        // above MinGreyLevelGlass.
                        ValidateTissueDetectionSettings();
                        break;
                    }
            }
        }

        /// <summary>
        /// Turning automatic mode on schedules detection; turning it off does nothing here. A new
        /// SpecimenHighValue under automatic mode sets MinGreyLevelGlass to HighLevelSample, pins
        /// the high marker there and re-checks the glass range.
        /// </summary>
        private void HandleTissueDetectionSettingsChange(string propertyName)
        {
            switch (propertyName)
            {
                case "AutomaticHighLevelSample":
                    {
                        if (this.Wizard.WorkScanProfile.AutomaticHighLevelSample)
                        {
                            StartTdTimer();
                        }
                        break;
                    }
                case "SpecimenHighValue":
                    {
                        if (this.Wizard.WorkScanProfile.AutomaticHighLevelSample)
                        {
                            this.Wizard.WorkScanProfile.MinGreyLevelGlass = this.Wizard.WorkScanProfile.HighLevelSample;
                            this.ScanProfileTissueHistogramViewModel.SetFixedHighValue(this.Wizard.WorkScanProfile.HighLevelSample);
                            ValidateTissueDetectionSettings();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Keeps MaxGreyLevelGlass above MinGreyLevelGlass, capped at WhiteValue: with Min 200, Max
        /// 180 and a WhiteValue of 255, Max becomes 201.
        /// </summary>
        private void ValidateTissueDetectionSettings()
        {
            if (this.Wizard.WorkScanProfile.MinGreyLevelGlass >= this.Wizard.WorkScanProfile.MaxGreyLevelGlass)
            {
                this.Wizard.WorkScanProfile.MaxGreyLevelGlass = System.Math.Min(this.Wizard.WorkScanProfile.MinGreyLevelGlass + 1, this.Wizard.WhiteValue);
            }
        }


        /// <summary>
        /// Points the histogram at the current preview and seeds its low and high markers from
        /// MaxGreyLevelBlack and MinGreyLevelGlass.
        /// </summary>
        private void InitializeScanProfileTissueHistogram()
        {
            this.ScanProfileTissueHistogramViewModel.Image = this.Wizard.PreviewImage;

            this.ScanProfileTissueHistogramViewModel.Initialize(this.Wizard.WorkScanProfile.MaxGreyLevelBlack, this.Wizard.WorkScanProfile.MinGreyLevelGlass);

            // Subscribed after Initialize, so marker values set while seeding aren't written back
            // into the profile.
            this.ScanProfileTissueHistogramViewModel.PropertyChanged += ScanProfileTissueHistogramViewModel_PropertyChanged;

        }
        #endregion
    }
}
