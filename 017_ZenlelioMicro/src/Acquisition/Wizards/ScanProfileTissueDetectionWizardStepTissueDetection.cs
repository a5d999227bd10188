/*
 * Runs a wizard step that shows a slide's preview image and keeps three things in sync: the work
 * scan profile's tissue detection settings, a red border rectangle on a hidden border layer, and a
 * histogram view model whose low and high sliders map to grey-level thresholds. OnStepBegin
 * prepares the preview image, rebuilds the document container through SetNewDocument, restores the
 * saved annotation elements and subscribes to change events. OnStepEnd unsubscribes, clears the
 * border layer and copies the annotation elements back into the wizard's work collection. Slide
 * navigation wraps the wizard's slide change in OnStepEnd and OnStepBegin. When one side writes to
 * another, the receiving handler is unsubscribed for a moment or a pending flag is raised, so the
 * update does not echo back.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
    using Application;
    using Application.Configuration;
    using Application.Wizards;
    using Devices;
    using Diagnostics;
    using Document;
    using Graphics;
    using Imaging;
    using Imaging.View;
    using Imaging.ViewModels;
    using Metadata;
    using Micro.ViewModels;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Media;
    using Zenlelio.Micro.UI.Configuration;
    using UnitItem = Micro.UnitItem;
    using DistanceUnitItem = Micro.DistanceUnitItem;
    using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;

    /// <summary>
    /// ScanProfileWizard TissueDetection step
    /// </summary>
    public class ScanProfileTissueDetectionWizardStepTissueDetection : StepTissueDetectionBase
    {
        /// <summary>
        /// the diagnostics log
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ScanProfileTissueDetectionWizardStepTissueDetection));


		/// <summary>
		/// The ScanProfileImagewizard
		/// </summary>
		private ScanProfileTissueDetectionWizard wizscanProfileWizard;

		/// <summary>
		/// Gets the ScanProfileTissueDetectionWizard
		/// </summary>
		public ScanProfileTissueDetectionWizard Wizard { get { return this.wizscanProfileWizard; } }

        /// <summary>
        /// Gets the ScanProfileTissueDetectionHistogramViewModel which is being used by the tissue detection
        /// </summary>
        public ScanProfileTissueHistogramViewModel ScanProfileTissueHistogramViewModel
        {
            get
            {
                // Created on first access from whatever preview image the wizard holds at that
                // moment; InitializeScanProfileTissueHistogram later assigns the current image
                // explicitly.
                if (this.scanProfileTissueHistogramViewModel == null)
                {
                    this.scanProfileTissueHistogramViewModel = new ScanProfileTissueHistogramViewModel(this.Wizard.PreviewImage);
                }

                return this.scanProfileTissueHistogramViewModel;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScanProfileTissueDetectionWizardStepTissueDetection"/> class.
        /// </summary>
        /// <param name="parentWizard">The parent wizard</param>
        /// <param name="control">The control type</param>
        /// <param name="title">The step title</param>
        public ScanProfileTissueDetectionWizardStepTissueDetection(WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            // The `as` cast yields null when the parent is another wizard type, and every later
            // access through Wizard would then throw.
            this.wizscanProfileWizard = this.ParentWizard as ScanProfileTissueDetectionWizard;
            IsSlideNavigationEnabled = true;
        }

        /// <summary>
        /// Called to step to previous slide.
        /// </summary>
        public void StepToPreviousSlide()
        {
            // Ending first saves the drawn elements into WorkElementCollection and detaches the
            // handlers from the current profile before the wizard switches slides; common data is
            // then re-read so the restarted step uses the profile that is current after the
            // switch.
            this.OnStepEnd();
            this.Wizard.StepToPreviousSlide();
            this.ScanProfileCommonData = Wizard.WorkScanProfile.ScanProfileCommonData;
            this.OnStepBegin();
        }

        /// <summary>
        /// Called to step to next slide.
        /// </summary>
        public void StepToNextSlide()
        {
            this.OnStepEnd();
            this.Wizard.StepToNextSlide();
            this.ScanProfileCommonData = Wizard.WorkScanProfile.ScanProfileCommonData;
            this.OnStepBegin();
        }

        /// <summary>
        /// OnBegin method
        /// </summary>
        public void OnStepBegin()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("ScanProfileTissueDetectionWizardStepTissueDetection: BeginStepCore");
            }

            // create preview image if necessary
            if (Wizard.PreviewImage == null)
            {
                // The placeholder takes the prescan ROI size, truncated to whole pixels, and is
                // filled with a uniform grey (100,100,100) until a real image replaces it.
                this.Wizard.PreviewImage = new ImageDocument(PixelType.Bgr24, new SubsetBounds(
                (int)Wizard.PrescanROIRect.Width,
                (int)Wizard.PrescanROIRect.Height));
                this.Wizard.PreviewImage.CreateAccessor().Fill(100, 100, 100);

                // Override Metadata.Scaling
                Matrix preAndPostviewTransformationMatrix = ScanManager.Instance.PreviewCalibrationData.GetTransformationMatrix(SlideScannerTrayTypes.PrimaryScanningTube);
                // With an identity matrix the metadata scaling the new document already carries is
                // kept unchanged.
                if (!preAndPostviewTransformationMatrix.IsIdentity)
                {
                    // Transforming a one-pixel unit rectangle gives the size of one pixel after
                    // calibration; for example, a matrix scaling by 2.5 in both axes yields 2.5 by
                    // 2.5, stored as 2.5 micrometers per pixel in X and Y. Rect.Transform returns
                    // axis-aligned bounds, so a rotated matrix enlarges both values.
                    var overscan = new Rect(0, 0, 1, 1);
                    overscan.Transform(preAndPostviewTransformationMatrix);

                    DistanceUnitItem scalingY = DistanceUnitItem.FromMicrometers(overscan.Height);
                    DistanceUnitItem scalingX = DistanceUnitItem.FromMicrometers(overscan.Width);

                    this.Wizard.PreviewImage.Metadata.Scaling["X"] = scalingX;
                    this.Wizard.PreviewImage.Metadata.Scaling["Y"] = scalingY;
                }
            }

            // Fill document container
            this.SetNewDocument();

			// Reset Graphics.
			// TissueDetectionModes holds no ByBorder/ByRectangle mode (another version's names), so
			// those two tests always held and are left out.
			if(((this.Wizard.WorkElementCollection != null) && (this.Wizard.WorkElementCollection.Count > 0)) || ((this.Wizard.SlideData != null) && ((int)this.Wizard.SlideData.SlideProcessingState >= (int)SlideState.Slide_New)))
			{
				// The layer is refilled from the saved collection either when saved elements
				// exist, or when the slide has reached at least the New state (initialised);
				// clearing first keeps re-entry from adding duplicates.
				var annotationLayer = this.Wizard.PreviewImage.Metadata.Layers.EnsureLayer(AnnotationLayerUsage);
				annotationLayer.Elements.Clear();

				foreach(var graphicElement in this.Wizard.WorkElementCollection)
				{
					// Restored elements get the same stroke thickness that SetNewDocument sets for
					// newly drawn shapes, with measurements hidden.
					graphicElement.StrokeThickness = 2;
					graphicElement.IsMeasurementVisible = false;
					annotationLayer.Elements.Add(graphicElement);
				}

				annotationLayer.Visibility = System.Windows.Visibility.Visible;
			}

			// Starting with no pipette mode keeps a picking mode from a previous slide or visit
			// from staying active.
			this.Wizard.WorkScanProfile.CurrentPipetteMode = PipetteMode.None;

			// register property changed at tissue detection settings
			this.Wizard.WorkScanProfile.PropertyChanged += TissueDetectionSettings_PropertyChanged;

			// This runs after SetNewDocument so the histogram is bound to the preview image the
			// view now shows.
			this.InitializeScanProfileTissueHistogram();

			// Read after any scaling override above, so both values follow the calibrated scaling
			// when one applied.
			XScaleMm = this.Wizard.PreviewImage.Metadata.Scaling["X"].Value * 1000;
			YScaleMm = this.Wizard.PreviewImage.Metadata.Scaling["Y"].Value * 1000;
		}

		/// <summary>
		/// Called when [wizard end].
		/// </summary>
		public void OnStepEnd()
		{
			// The layer is fetched up front because its elements are copied into the work
			// collection once the handlers have been detached.
			var annotationLayer = this.Wizard.PreviewImage.Metadata.Layers.EnsureLayer(AnnotationLayerUsage);
			// Unregister from view change
			this.Wizard.GetImage2dView().PropertyChanged -= image2dView_PropertyChanged;

			// unregister property changed at tissue detection settings
			this.Wizard.WorkScanProfile.PropertyChanged -= TissueDetectionSettings_PropertyChanged;

			// Paired with the subscription in InitializeScanProfileTissueHistogram, so each begin
			// and end leaves exactly one handler attached.
			this.ScanProfileTissueHistogramViewModel.PropertyChanged -= this.ScanProfileTissueHistogramViewModel_PropertyChanged;

			// Clearing the border layer keeps the rectangle that SetNewDocument adds on the next
			// begin from stacking on top of this one.
			if (this.borderLayer != null && this.borderLayer.Elements.Count > 0)
			{
				this.borderLayer.Elements.Clear();
			}

			if (this.graphicBorder != null)
			{
				this.graphicBorder.PropertyChanged -= this.graphicBorder_PropertyChanged;
			}

			// A new collection replaces the old one instead of clearing it, then receives the
			// annotation layer's element objects themselves, ready for the next OnStepBegin to put
			// back.
			this.Wizard.WorkElementCollection = new GraphicElementCollection();
			foreach (var graphicElement in annotationLayer.Elements)
			{
				this.Wizard.WorkElementCollection.Add(graphicElement);
			}
		}

		/// <summary>
		/// Handles <see cref="BeginStepCore(WizardStepOptions)"/> events
		/// </summary>
		/// <param name="stepOptions">step options</param>
		protected override void BeginStepCore(WizardStepOptions stepOptions)
		{
			this.ScanProfileCommonData = Wizard.WorkScanProfile.ScanProfileCommonData;
			this.OnStepBegin();
		}

		/// <summary>
		/// Handles <see cref="EndStepCore(WizardStepOptions)"/> events
		/// </summary>
		/// <param name="stepOptions">step options</param>
		protected override void EndStepCore(WizardStepOptions stepOptions)
		{
			this.OnStepEnd();
		}

		/// <summary>
		/// Fills the document container with an new preview image.
		/// </summary>
		public void SetNewDocument()
		{
            // The old view model must be read before DocumentContainer is replaced; a null result
            // means there is nothing to carry over.
            var oldImageViewModel = this.Wizard.GetImage2dView();

            // Keep display properties, if applicable
            bool haveOldImageViewModel = oldImageViewModel != null;

            DisplaySetting displaySetting = haveOldImageViewModel ? oldImageViewModel.DisplaySetting : null;
            // With no earlier view model, shape selection defaults to kept and the next shape
            // category to null.
            bool isShapeSelectionKept = haveOldImageViewModel ? oldImageViewModel.Overlay.IsShapeSelectionKept : true;
            string nextNewShapeCategory = haveOldImageViewModel ? oldImageViewModel.Overlay.NextNewShapeCategory : null;

            this.Wizard.DocumentContainer = null;
            // The size rectangle starts at 0,0 and holds the image's pixel size; every
            // border-to-rectangle conversion in this class measures against it.
            PreviewImageSize = new Rect(new Size(this.Wizard.PreviewImage.Bounds.SizeX, this.Wizard.PreviewImage.Bounds.SizeY));

            UIDocumentWindowTemplate uiDocumentTemplate = 
				ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates["ScanProfileWizardTissueDetection"];
            this.Wizard.DocumentContainer = new DocumentContainer(this.Wizard.PreviewImage, uiDocumentTemplate);

            // Prepare Image
            Image2dViewModel image2dView = this.Wizard.GetImage2dView();
            image2dView.DisableMeasure();
            image2dView.Overlay.IsMeasureEnabled = false;
            image2dView.Overlay.IsCustomButtonBarVisible = false;
            image2dView.Overlay.IsCustomizeButtonVisible = false;
            image2dView.Overlay.ScalingChangeMode = ScalingChangeMode.DoNotChange;
            image2dView.Overlay.IsAutoColor = false;
            image2dView.Overlay.NewElementColor = new SolidColorBrush(Colors.Green);
            image2dView.Overlay.StrokeThickness = 2.0;		    
            // A pipe-delimited list that limits drawing to the four shape tools; the visible tools
            // match the enabled ones.
            image2dView.EnabledTools = "|RectangleGraphics|CircleGraphics|PolygonGraphics|BezierGraphics|";
            image2dView.VisibleTools = image2dView.EnabledTools;

            // Restore Display properties, if applicable
            if (haveOldImageViewModel) 
            {
                // Only display settings that came from an earlier view model are restored;
                // otherwise the template's defaults stay.
                image2dView.DisplaySetting = displaySetting;
            }

            // Restore shape section
            image2dView.Overlay.IsShapeSelectionKept = isShapeSelectionKept;
            if (isShapeSelectionKept) 
            {
                image2dView.Overlay.NextNewShapeCategory = nextNewShapeCategory;
            }

            // Removing before adding guarantees a single subscription even when the same view
            // model instance is returned again.
            image2dView.PropertyChanged -= this.image2dView_PropertyChanged;
			image2dView.PropertyChanged += this.image2dView_PropertyChanged;

			// TissueDetectionModes holds no AfterZstack mode (another version's name): the border
			// rectangle is always built, and the handlers below always sync it.
			{
				this.borderLayer = this.Wizard.PreviewImage.Metadata.Layers.EnsureLayer(BorderLayerUsage, 0);
				this.borderLayer.LayerFlags |= GraphicLayerFlags.Hidden | GraphicLayerFlags.Synchronized | GraphicLayerFlags.CanDelete;

				// The previous rectangle is detached so its later geometry changes no longer write
				// border settings.
				if (this.graphicBorder != null)
				{
					this.graphicBorder.PropertyChanged -= graphicBorder_PropertyChanged;
				}

				this.graphicBorder = new RectangleGraphics();

				this.graphicBorder.Name = "TD Borders";
				// Border values are insets from each image edge, so the width is the image width
				// minus both side borders; for example, width 1000 with left 50 and right 30 gives
				// a rectangle at x 50, 920 wide.
				this.graphicBorder.SetRectangle(
								Wizard.WorkScanProfile.TissueDetectionSettings.BorderLeft,
								Wizard.WorkScanProfile.TissueDetectionSettings.BorderTop,
								PreviewImageSize.Width - (Wizard.WorkScanProfile.TissueDetectionSettings.BorderLeft + Wizard.WorkScanProfile.TissueDetectionSettings.BorderRight),
								PreviewImageSize.Height - (Wizard.WorkScanProfile.TissueDetectionSettings.BorderTop + Wizard.WorkScanProfile.TissueDetectionSettings.BorderBottom));

				this.graphicBorder.StrokeThickness = 1.0;
				this.graphicBorder.Stroke = new SolidColorBrush(System.Windows.Media.Colors.Red);
				this.graphicBorder.IsMeasurementVisible = false;
				this.graphicBorder.IsRotationEnable = false;

				this.borderLayer.Elements.Add(this.graphicBorder);

				this.graphicBorder.PropertyChanged += graphicBorder_PropertyChanged;
			}

            // Slide availability can change after a slide switch, so bindings are told to re-query
            // it.
            this.OnPropertyChanged("IsPreviousSlideAvailable");
            this.OnPropertyChanged("IsNextSlideAvailable");
		}

		/// <summary>
		/// Handles the PropertyChanged event of the image2dView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void image2dView_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "OperationMode")
			{
				// Leaving region-measure mode ends any active pipette pick.
				if (this.Wizard.GetImage2dView().OperationMode != ViewOperationModes.Pipette)
				{
					this.Wizard.WorkScanProfile.CurrentPipetteMode = PipetteMode.None;
				}
			}
		}

		/// <summary>
		/// Handles <see cref="TissueDetectionSettings_PropertyChanged"/> events.
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event args</param>
		private void TissueDetectionSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The flag stays raised while this handler runs, so a histogram "High" notification it
			// triggers is not taken as a manual pick (see the histogram handler); its earlier value
			// is restored at the end.
			bool wasTissueDetectionSettingsChangePending = this.isTissueDetectionSettingsChangePending;
			this.isTissueDetectionSettingsChangePending = true;
			if (this.Wizard.TissueDetectionLiveUpdate)
			{
				// With live update on, threshold and border changes restart the tissue detection
				// timer, while the automatic-high and specimen-high changes go through
				// HandleTissueDetectionSettingsChange.
				switch (e.PropertyName)
				{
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
					}

					break;
				case "AutomaticHighLevelSample":
				case "SpecimenHighValue":
					{
						this.HandleTissueDetectionSettingsChange(e.PropertyName);
					}

					break;
				}
			}

			// handle changes on border settings
			// (no AfterZstack mode in TissueDetectionModes: the border settings are always synced)
			{
				switch (e.PropertyName)
				{
				case "BorderRight":
				case "BorderTop":
				case "BorderLeft":
				case "BorderBottom":
					{
						// The rectangle's handler is detached while it is moved, so its Geometry
						// change is not converted back into border values.
						this.graphicBorder.PropertyChanged -= this.graphicBorder_PropertyChanged;
						this.graphicBorder.SetRectangle(
													this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderLeft,
													this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderTop,
													PreviewImageSize.Width - (this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderLeft + this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderRight),
													PreviewImageSize.Height - (this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderTop + this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderBottom));
						this.graphicBorder.PropertyChanged += this.graphicBorder_PropertyChanged;
					}

					break;
				case "MaxGreyLevelBlack":
					{
						// update slider position
						this.ScanProfileTissueHistogramViewModel.LowValue = this.Wizard.WorkScanProfile.MaxGreyLevelBlack;
					}

					break;
				case "SpecimenHighValue":
					{
						// update slider position
						this.ScanProfileTissueHistogramViewModel.HighValue = this.Wizard.WorkScanProfile.SpecimenHighValue;
					}

					break;
				}
			}

			this.isTissueDetectionSettingsChangePending = wasTissueDetectionSettingsChangePending;
		}

		/// <summary>
		/// Handles the PropertyChanged event of the graphicBorder control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void graphicBorder_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only geometry edits matter; other rectangle property changes are ignored.
			if (e.PropertyName.Equals("Geometry", StringComparison.Ordinal))
			{
			    var rectangle = sender as RectangleGraphics;
			    if (rectangle != null)
			    {
			        // The profile handler is detached so the four border writes below do not each
			        // reset the rectangle and restart the timer; it is reattached at the end.
			        this.Wizard.WorkScanProfile.PropertyChanged -= this.TissueDetectionSettings_PropertyChanged;
			        // Casts truncate toward zero and negatives are clamped to 0; for example,
			        // image width 1000 with Left 40.7 and Width 900 gives left 40 and right
			        // (int)59.3 = 59.
			        int borderLeft = (int)rectangle.Left;
			        Wizard.WorkScanProfile.BorderLeft = (borderLeft < 0) ? 0 : borderLeft;
			        int borderTop = (int)rectangle.Top;
			        Wizard.WorkScanProfile.BorderTop = (borderTop < 0) ? 0 : borderTop;
			        Rect preViewImageBounds = this.PreviewImageSize;
			        int borderRight = (int)(preViewImageBounds.Width - rectangle.Left - rectangle.Width);
			        Wizard.WorkScanProfile.BorderRight = (borderRight < 0) ? 0 : borderRight;
			        int borderBottom = (int)(this.PreviewImageSize.Height - rectangle.Top - rectangle.Height);
			        Wizard.WorkScanProfile.BorderBottom = (borderBottom < 0) ? 0 : borderBottom;
			        if (this.Wizard.TissueDetectionLiveUpdate)
			        {
			            // One timer start covers all four border writes, because the profile
			            // handler is detached during them.
			            this.StartTdTimer();
			        }

			        this.Wizard.WorkScanProfile.PropertyChanged += this.TissueDetectionSettings_PropertyChanged;
			    }
            }
		}

		/// <summary>
		/// Event handler which handles the PropertyChanged event from the ScanProfileTissueHistogramViewModel.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The PropertyChangedEventArgs instance containing the event data.</param>
		private void ScanProfileTissueHistogramViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
			case "Low":
				// Adding 0.5 before truncating rounds the slider value, so 37.6 becomes 38.
				this.Wizard.WorkScanProfile.MaxGreyLevelBlack = (int)(this.ScanProfileTissueHistogramViewModel.LowValue + 0.5);
				break;
			case "High":
				// only update if the change is coming from a mouse click on the histogram
				if (!this.isTissueDetectionSettingsChangePending)
				{
				     this.Wizard.WorkScanProfile.SpecimenHighValue = (int)(this.ScanProfileTissueHistogramViewModel.HighValue + 0.5);
                     // Picking a high value by hand turns automatic high-level sampling off.
                     this.Wizard.WorkScanProfile.AutomaticHighLevelSample = false;
				}

				// Validation runs for every High change, including ones that came from settings.
				this.ValidateTissueDetectionSettings();
				break;
			}
		}

		/// <summary>
		/// Method to handle changes in the tissue detection settings.
		/// </summary>
		/// <param name="propertyName">The changed property name.</param>
		private void HandleTissueDetectionSettingsChange(string propertyName)
		{
			switch (propertyName)
			{
			case "AutomaticHighLevelSample":
			    {
			        // Only turning automatic sampling on starts a detection run; turning it off
			        // does nothing here.
			        if (this.Wizard.WorkScanProfile.AutomaticHighLevelSample)
			        {
			            this.StartTdTimer();
			        }
                }

				break;
			case "SpecimenHighValue":
				{
				    if (this.Wizard.WorkScanProfile.AutomaticHighLevelSample)
				    {
				        // In automatic mode the glass minimum follows HighLevelSample, the
				        // histogram's high marker is fixed there, and the glass range is validated
				        // again.
				        this.Wizard.WorkScanProfile.MinGreyLevelGlass = this.Wizard.WorkScanProfile.HighLevelSample;
				        this.ScanProfileTissueHistogramViewModel.SetFixedHighValue(this.Wizard.WorkScanProfile.HighLevelSample);
				        this.ValidateTissueDetectionSettings();
				    }
                }

				break;
			}
		}

		/// <summary>
		/// Validates the tissue detection thresholds and fixes overlaps.
		/// </summary>
		private void ValidateTissueDetectionSettings()
		{
		    // Keeps MaxGreyLevelGlass above MinGreyLevelGlass, capped at WhiteValue; for example,
		    // min 250, max 240 and white 255 give max 251, while a min at or above white leaves
		    // max equal to white.
		    if (Wizard.WorkScanProfile.MinGreyLevelGlass >= Wizard.WorkScanProfile.MaxGreyLevelGlass)
		    {
		        Wizard.WorkScanProfile.MaxGreyLevelGlass = Math.Min(Wizard.WorkScanProfile.MinGreyLevelGlass + 1, this.Wizard.WhiteValue);
		    }
		}

		/// <summary>
		/// Initializes the ScanProfileTissueHistogram.
		/// </summary>
		private void InitializeScanProfileTissueHistogram()
		{
			// The lazily created view model may still hold the image from an earlier slide, so the
			// current preview image is assigned on every begin.
			this.ScanProfileTissueHistogramViewModel.Image = this.Wizard.PreviewImage;

            this.ScanProfileTissueHistogramViewModel.Initialize(this.Wizard.WorkScanProfile.MaxGreyLevelBlack, this.Wizard.WorkScanProfile.MinGreyLevelGlass);
            // Subscribing after Initialize means any notifications raised while the sliders are
            // set to MaxGreyLevelBlack and MinGreyLevelGlass are not written back into the
            // profile.
            this.ScanProfileTissueHistogramViewModel.PropertyChanged += this.ScanProfileTissueHistogramViewModel_PropertyChanged;
		}
	}
}
