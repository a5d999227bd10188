/*
 * Runs the tissue-detection step of the scan-profile wizard. On entry it makes sure a preview
 * image exists, using a grey placeholder scaled by the preview calibration when nothing was
 * captured, then builds the image view document, restores earlier drawn regions and, outside
 * manual mode, adds a red rectangle that shows the scan borders. Three listeners keep things in
 * step: profile changes move the border rectangle and the histogram markers, dragging the
 * rectangle writes the borders back, and moving the histogram markers writes the grey limits back.
 * Each write path either detaches the opposite handler or relies on the pending flag, so one
 * change does not echo back and forth. On exit the handlers are removed and the annotation layer's
 * elements are copied into the wizard's work collections.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using Zenlelio.Micro.Application;
	using Zenlelio.Micro.Application.Wizards;
	using Zenlelio.Micro.Devices;
	using Zenlelio.Micro.Diagnostics;
	using Zenlelio.Micro.Document;
	using Zenlelio.Micro.Graphics;
	using CyriTix;
	using CyriTix.View;
	using CyriTix.ViewModels;
	using Zenlelio.Micro.ViewModels;
	using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;

	///	<summary>
	///		Scan Profile Wizard Step: Tissue Detection step.
	///	</summary>
	public class ScanProfileWizardStepTissueDetection : StepTissueDetectionBase
	{
		#region Private Fields

		private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ScanProfileWizard));

		/// <summary>
		/// Set once in the constructor from ParentWizard; the parent must be a ScanProfileWizard,
		/// otherwise this stays null and the constructor fails on its next line.
		/// </summary>
		private ScanProfileWizard wizscanProfileWizard;

		#endregion

		#region Public Properties
		public ScanProfileWizard Wizard
		{
			get { return this.wizscanProfileWizard; }
		}

		/// <summary>
		/// Created on first access from the preview image current at that moment; later calls
		/// return the same instance even after PreviewImage is replaced, which is why
		/// InitializeScanProfileTissueHistogram assigns Image again.
		/// </summary>
		public ScanProfileTissueHistogramViewModel ScanProfileTissueHistogramViewModel
		{
			get
			{
				if (this.scanProfileTissueHistogramViewModel == null)
				{
					this.scanProfileTissueHistogramViewModel = new ScanProfileTissueHistogramViewModel(this.Wizard.PreviewImage);
				}

				return this.scanProfileTissueHistogramViewModel;
			}
		}
		#endregion

		///	<summary>
		///		Creates a new instance.
		///	</summary>
		public ScanProfileWizardStepTissueDetection(Zenlelio.Micro.Application.Wizards.WizardBase parentWizard, Type control, string title)
			: base(parentWizard, control, title)
		{
			ObjectObserver.Instance.Register(this);
			this.wizscanProfileWizard = this.ParentWizard as ScanProfileWizard;
			this.ScanProfileCommonData = this.Wizard.WorkScanProfile.ScanProfileCommonData;
		}

		#region WizardStepCore Overrides
		protected override void BeginStepCore(WizardStepOptions stepOptions)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("ScanProfileWizardStepTissueDetection: BeginStepCore");
			}

			// Raised so that anything bound to the wizard's UseAutomaticTissueDetection reads it
			// again when the step opens.
			this.Wizard.RaisePropertyChanged("UseAutomaticTissueDetection");

			// The help topic depends only on whether the wizard is in fluorescence mode.
			this.Wizard.HelpId = (this.Wizard.IsFluorescense)
				? "9059"
				: "9053";

			// While the scan manager is busy, navigation stays locked and progress is shown until
			// ScanManager_PropertyChanged sees IsIdle turn true; removing the handler before
			// adding it keeps a single subscription when the step is entered again.
			if (! ScanManager.Instance.IsIdle)
			{
				ScanManager.Instance.PropertyChanged -= this.ScanManager_PropertyChanged;
				ScanManager.Instance.PropertyChanged += this.ScanManager_PropertyChanged;

				this.CanMoveToNextStep = false;
				this.CanMoveToPreviousStep = false;
				this.ParentWizard.ShowProgress(Localizer.Instance.GetString("ScanProfileWizard_Wait4Loading", "Wait for loading..."));
			}

			// With no preview yet, a Gray8 placeholder the size of the prescan ROI is created and
			// filled with 100, so the view and histogram have an image to work on.
			if (this.Wizard.PreviewImage == null)
			{
				this.Wizard.PreviewImage = new ImageDocument(PixelType.Gray8, new SubsetBounds((int)this.Wizard.PrescanROIRect.Width, (int)this.Wizard.PrescanROIRect.Height));
				this.Wizard.PreviewImage.CreateAccessor().Fill(100, 100, 100);

				//
				// compensate the scaling factor of the presacn image!
				//
				Matrix correctionMatrix = ScanManager.Instance.PreviewCalibrationData.GetTransformationMatrix(SlideScannerTrayTypes.Table);
				// A unit rectangle is pushed through the calibration matrix, and its resulting
				// width and height become the X and Y pixel sizes in micrometres; a matrix that
				// scales x by 2.5 gives a width of 2.5. An identity matrix leaves the image's own
				// scaling untouched.
				if (!correctionMatrix.IsIdentity)
				{
					var testRect = new Rect(0, 0, 1, 1);
					testRect.Transform(correctionMatrix);

					DistanceUnitItem diu_yScale = DistanceUnitItem.FromMicrometers(testRect.Height);
					DistanceUnitItem diu_xScale = DistanceUnitItem.FromMicrometers(testRect.Width);

					this.Wizard.PreviewImage.Metadata.Scaling["X"] = diu_xScale;
					this.Wizard.PreviewImage.Metadata.Scaling["Y"] = diu_yScale;
				}
			}

			// Must run after the preview exists, because it reads the preview bounds and builds
			// the document around it.
			this.SetNewDocument();

			// Earlier regions are restored when the mode is not one of the two automatic modes and
			// saved elements exist, or when the slide has reached at least the Preview processing
			// state.
			if ((((this.Wizard.WorkScanProfile.TissueDetectionMode != TissueDetectionModes.Automatic)
				&& (this.Wizard.WorkScanProfile.TissueDetectionMode != TissueDetectionModes.Interactive))
				&& (this.Wizard.WorkElementCollection != null) && (this.Wizard.WorkElementCollection.Count > 0))
				|| ((this.Wizard.SlideData != null) && (this.Wizard.SlideData.SlideProcessingState >= SlideState.Slide_Preview_InWork)))
			{
				GraphicLayer l = this.Wizard.PreviewImage.Metadata.Layers.EnsureLayer(AnnotationLayerUsage);
				// The layer is cleared first so that entering the step again does not add the same
				// elements twice.
				l.Elements.Clear();
				foreach (var item in this.Wizard.WorkElementCollection)
				{
					// Restored elements get the same stroke thickness as new shapes drawn with the
					// overlay set up in SetNewDocument.
					item.StrokeThickness = 2;
					item.IsMeasurementVisible = false;
					l.Elements.Add(item);
				}

				l.Visibility = Visibility.Visible;
			}

			// The pipette always starts off; image2dView_PropertyChanged also turns it off
			// whenever the view leaves pipette mode.
			this.Wizard.WorkScanProfile.CurrentPipetteMode = PipetteMode.None;

			this.Wizard.WorkScanProfile.PropertyChanged -= TissueDetectionSettings_PropertyChanged;
			this.Wizard.WorkScanProfile.PropertyChanged += TissueDetectionSettings_PropertyChanged;

			// Runs after the document is built and attaches the histogram listener, so marker
			// moves are written back only from here on.
			this.InitializeScanProfileTissueHistogram();

			this.XScaleMm = this.Wizard.PreviewImage.Metadata.Scaling["X"].Value * 1e3; // convert to mm
			this.YScaleMm = this.Wizard.PreviewImage.Metadata.Scaling["Y"].Value * 1e3; // convert to mm
		}

		/// <summary>
		/// Removes every handler that the entry path attached, so the step stops reacting to the
		/// view, the profile and the histogram once it is left.
		/// </summary>
		protected override void EndStepCore(WizardStepOptions stepOptions)
		{
			// EnsureLayer returns the annotation layer, creating it if it is missing, so its
			// elements can be saved below.
			GraphicLayer l = this.Wizard.PreviewImage.Metadata.Layers.EnsureLayer(AnnotationLayerUsage);
			this.Wizard.GetImage2dView().PropertyChanged -= this.image2dView_PropertyChanged;
			this.Wizard.WorkScanProfile.PropertyChanged -= TissueDetectionSettings_PropertyChanged;
			this.ScanProfileTissueHistogramViewModel.PropertyChanged -= this.ScanProfileTissueHistogramViewModel_PropertyChanged;
			// SetNewDocument adds a new border rectangle on every entry, so clearing the layer
			// here keeps rectangles from piling up.
			if ((this.borderLayer != null) && (this.borderLayer.Elements.Count > 0))
			{
				this.borderLayer.Elements.Clear();
			}

			if (this.graphicBorder != null)
			{
				this.graphicBorder.PropertyChanged -= this.graphicBorder_PropertyChanged;
			}

			// make work copy in wizard object
			this.Wizard.WorkElementCollection = new GraphicElementCollection();
			// The work collection receives the same element objects held by the layer;
			// BeginStepCore puts them back after clearing the layer.
			foreach (var item in l.Elements)
			{
				this.Wizard.WorkElementCollection.Add(item);
			}

			// After this the work layer collection holds only the annotation layer.
			this.Wizard.WorkGraphicLayerCollection.Clear();
			this.Wizard.WorkGraphicLayerCollection.Add(l);

			this.StoreControlSettings(this.Wizard.GetImage2dView());
		}
		#endregion

		/// <summary>
		/// Rebuilds the view document around the current preview image and sets up the overlay for
		/// drawing regions; outside manual mode it also adds the editable border rectangle.
		/// </summary>
		public void SetNewDocument()
		{
			this.Wizard.DocumentContainer = null;
			// Full image rectangle at the origin, in pixels; borders are turned into the rectangle
			// and back against this size.
			this.PreviewImageSize = new Rect(
				new System.Windows.Size(this.Wizard.PreviewImage.Bounds.SizeX,
				this.Wizard.PreviewImage.Bounds.SizeY));

			var buildInUITemplateData = ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates["ScanProfileWizardTissueDetection"];
			this.Wizard.DocumentContainer = new DocumentContainer(this.Wizard.PreviewImage, buildInUITemplateData);

			var image2DViewModel = this.Wizard.GetImage2dView();
			image2DViewModel.DisableMeasure();
			image2DViewModel.Overlay.IsMeasureEnabled = false;
			image2DViewModel.Overlay.IsCustomButtonBarVisible = false;
			image2DViewModel.Overlay.IsCustomizeButtonVisible = false;
			image2DViewModel.Overlay.ScalingChangeMode = ScalingChangeMode.Percentage;
			image2DViewModel.Overlay.IsAutoColor = false;
			image2DViewModel.Overlay.NewElementColor = new SolidColorBrush(Colors.Green);
			image2DViewModel.Overlay.StrokeThickness = 2;
			// Only the region-drawing tools are enabled and shown, since measuring is switched off
			// above.
			image2DViewModel.EnabledTools = "|RectangleGraphics|CircleGraphics|PolygonGraphics|BezierGraphics|";
			image2DViewModel.VisibleTools = image2DViewModel.EnabledTools;
			// An earlier display setting is restored only when previous adjustments exist.
			if (LastAdjustmentsAvailable)
			{
				image2DViewModel.DisplaySetting = this.DisplaySetting;
			}

			// With KeepTool set, the chosen shape tool stays active and ActiveShape is preselected
			// for the next shape.
			image2DViewModel.Overlay.IsShapeSelectionKept = this.KeepTool;

			if (this.KeepTool)
			{
				image2DViewModel.Overlay.NextNewShapeCategory = this.ActiveShape;
			}

			// Removing the handler before adding it avoids duplicate subscriptions, because this
			// runs on every entry.
			image2DViewModel.PropertyChanged -= this.image2dView_PropertyChanged;
			image2DViewModel.PropertyChanged += this.image2dView_PropertyChanged;
			// Signals a content-type change on the preview so the views pick up the new document.
			this.Wizard.PreviewImage.RaiseDataChanged(new DataChangedEventArgs(DataChangeHints.DataReplaced));

			//// Next code snipped needed for scaling and inspection manipulation
			if (this.Wizard.TissueDetectionMode != TissueDetectionModes.Manually)
			{
				// The border layer is placed at index 0, and its flags make it the default scaling
				// layer and show it in the inspection thumbnail.
				this.borderLayer = this.Wizard.PreviewImage.Metadata.Layers.EnsureLayer(BorderLayerUsage, 0);
				const GraphicLayerFlags ConstantBorderLayerFlags = GraphicLayerFlags.IsDefaultScalingLayer | GraphicLayerFlags.IsVisibleAtInspectImageControllerThumbnail | GraphicLayerFlags.HideShapesWithSelectionRectangle;
				this.borderLayer.LayerFlags |= ConstantBorderLayerFlags;

				// The old rectangle's handler is removed before it is replaced, so its later
				// changes no longer write borders.
				if (this.graphicBorder != null)
				{
					this.graphicBorder.PropertyChanged -= this.graphicBorder_PropertyChanged;
				}

				this.graphicBorder = new RectangleGraphics();
				this.graphicBorder.Name = "TD Borders";
				// The rectangle is built from the borders as x = left, y = top, width = image
				// width − left − right; an image 1000 wide with left 50 and right 30 gives x 50
				// and width 920.
				this.graphicBorder.SetRectangle(this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderLeft,
												this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderTop,
												this.PreviewImageSize.Width - (this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderLeft + this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderRight),
												this.PreviewImageSize.Height - (this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderTop + this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderBottom));
				this.graphicBorder.StrokeThickness = 1;
				this.graphicBorder.Stroke = new SolidColorBrush(Colors.Red);
				this.graphicBorder.IsMeasurementVisible = false;
				this.graphicBorder.IsRotationEnable = false;
				this.borderLayer.Elements.Add(this.graphicBorder);
				// Attached only after SetRectangle, so setting up the rectangle does not write the
				// borders back.
				this.graphicBorder.PropertyChanged += this.graphicBorder_PropertyChanged;
			}
		}

		#region Event Handlers

		/// <summary>
		/// Reacts only to IsIdle turning true; it then removes itself, hides the progress display
		/// and unlocks navigation in both directions.
		/// </summary>
		private void ScanManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("IsIdle", StringComparison.Ordinal))
			{
				if (ScanManager.Instance.IsIdle)
				{
					ScanManager.Instance.PropertyChanged -= this.ScanManager_PropertyChanged;
					this.ParentWizard.HideProgress();
					this.CanMoveToNextStep = true;
					this.CanMoveToPreviousStep = true;
				}
			}
		}

		private void image2dView_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "OperationMode")
			{
				var image2DViewModel = this.Wizard.GetImage2dView();
				if (image2DViewModel.OperationMode != ViewOperationModes.Pipette)
				{
					this.Wizard.WorkScanProfile.CurrentPipetteMode = PipetteMode.None;
				}
			}
		}

		/// <summary>
		/// The pending flag stays set while this runs, so a histogram "High" change caused by
		/// setting HighValue below is not written back as a user edit.
		/// </summary>
		private void TissueDetectionSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.isTissueDetectionSettingsChangePending = true;
			// With live update on, the listed detection parameters restart the tissue-detection
			// timer, while the two automatic-high properties go through
			// HandleTissueDetectionSettingsChange.
			if (this.Wizard.TissueDetectionLiveUpdate)
			{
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
						if (log.IsDebugEnabled)
						{
							log.DebugFormat("ScanProfileWizardStepTissueDetection: TissueDetectionSettings_PropertyChanged: {0}", e.PropertyName);
						}

						this.StartTdTimer();
						break;

					case "AutomaticHighLevelSample":
					case "SpecimenHighValue":
						this.HandleTissueDetectionSettingsChange(e.PropertyName);
						break;
					default:
						break;
				}
			}

			// Outside manual mode the borders are mirrored into the rectangle and the grey limits
			// into the histogram markers; graphicBorder exists here because SetNewDocument creates
			// it in every mode except Manual.
			if (this.Wizard.TissueDetectionMode != TissueDetectionModes.Manually)
			{
				switch (e.PropertyName)
				{
					case "BorderRight":
					case "BorderTop":
					case "BorderLeft":
					case "BorderBottom":
						// The rectangle handler is removed while the rectangle is moved, so the
						// move does not write the borders back to the profile.
						this.graphicBorder.PropertyChanged -= this.graphicBorder_PropertyChanged;
						this.graphicBorder.SetRectangle(this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderLeft,
														this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderTop,
														this.PreviewImageSize.Width - (this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderLeft + this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderRight),
														this.PreviewImageSize.Height - (this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderTop + this.Wizard.WorkScanProfile.TissueDetectionSettings.BorderBottom));
						this.graphicBorder.PropertyChanged += this.graphicBorder_PropertyChanged;
						break;
					case "MaxGreyLevelBlack":
						this.ScanProfileTissueHistogramViewModel.LowValue = this.Wizard.WorkScanProfile.MaxGreyLevelBlack;
						break;
					case "SpecimenHighValue":
						this.ScanProfileTissueHistogramViewModel.HighValue = this.Wizard.WorkScanProfile.SpecimenHighValue;
						break;
					default:
						break;
				}
			}

			this.isTissueDetectionSettingsChangePending = false;
		}

		/// <summary>
		/// On a Geometry change the rectangle is turned back into four borders, truncated to int
		/// and clamped at 0; with width 1000, left 50.7 and rectangle width 900, left becomes 50
		/// and right becomes (int)49.3 = 49.
		/// </summary>
		private void graphicBorder_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("Geometry", StringComparison.Ordinal))
			{
				var rectangleGraphics = sender as RectangleGraphics;
				if (rectangleGraphics != null)
				{
					// The profile handler is removed while the borders are written, so the
					// rectangle being dragged is not reset by those changes.
					this.Wizard.WorkScanProfile.PropertyChanged -= this.TissueDetectionSettings_PropertyChanged;
					int np = (int)rectangleGraphics.Left;
					this.Wizard.WorkScanProfile.BorderLeft = (np < 0) ? 0 : np;
					np = (int)rectangleGraphics.Top;
					this.Wizard.WorkScanProfile.BorderTop = (np < 0) ? 0 : np;
					var pm = this.PreviewImageSize;
					np = (int)(pm.Width - rectangleGraphics.Left - rectangleGraphics.Width);
					this.Wizard.WorkScanProfile.BorderRight = (np < 0) ? 0 : np;
					np = (int)(this.PreviewImageSize.Height - rectangleGraphics.Top - rectangleGraphics.Height);
					this.Wizard.WorkScanProfile.BorderBottom = (np < 0) ? 0 : np;

					// The timer starts once for all four borders rather than once per border
					// property.
					if (this.Wizard.TissueDetectionLiveUpdate)
					{
						this.StartTdTimer();
					}

					this.Wizard.WorkScanProfile.PropertyChanged += this.TissueDetectionSettings_PropertyChanged;
				}
			}
		}

		private void ScanProfileTissueHistogramViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Low":
					// Adding 0.5 before the cast rounds non-negative values to the nearest
					// integer: 42.6 gives 43 and 42.4 gives 42.
					this.Wizard.WorkScanProfile.MaxGreyLevelBlack = (int)(this.ScanProfileTissueHistogramViewModel.LowValue + 0.5);
					break;

				case "High":
					// A high marker moved by the user fixes SpecimenHighValue and switches
					// automatic mode off; the step is skipped when the change came from the
					// profile handler.
					if (!this.isTissueDetectionSettingsChangePending)
					{
						this.Wizard.WorkScanProfile.SpecimenHighValue = (int)(this.ScanProfileTissueHistogramViewModel.HighValue + 0.5);
						this.Wizard.WorkScanProfile.AutomaticHighLevelSample = false;
					}

					// Validation runs in both cases.
					this.ValidateTissueDetectionSettings();
					break;
			}
		}
		#endregion

		private void HandleTissueDetectionSettingsChange(string propertyName)
		{
			switch (propertyName)
			{
				case "AutomaticHighLevelSample":
					// Only switching automatic mode on restarts the timer; switching it off does
					// nothing here.
					if (this.Wizard.WorkScanProfile.AutomaticHighLevelSample)
					{
						this.StartTdTimer();
					}

					break;
				case "SpecimenHighValue":
					// In automatic mode the glass minimum follows HighLevelSample, and the
					// histogram's high marker is pinned to the same value.
					if (this.Wizard.WorkScanProfile.AutomaticHighLevelSample)
					{
						this.Wizard.WorkScanProfile.MinGreyLevelGlass = this.Wizard.WorkScanProfile.HighLevelSample;
						this.ScanProfileTissueHistogramViewModel.SetFixedHighValue(this.Wizard.WorkScanProfile.HighLevelSample);
						this.ValidateTissueDetectionSettings();
					}

					break;
			}
		}

		/// <summary>
		/// Keeps the glass maximum above the glass minimum: with min 200, max 180 and white 255,
		/// max becomes 201, but with min 255 the cap keeps max at 255.
		/// </summary>
		private void ValidateTissueDetectionSettings()
		{
			if (this.Wizard.WorkScanProfile.MinGreyLevelGlass >= this.Wizard.WorkScanProfile.MaxGreyLevelGlass)
			{
				this.Wizard.WorkScanProfile.MaxGreyLevelGlass = Math.Min(this.Wizard.WorkScanProfile.MinGreyLevelGlass + 1, this.Wizard.WhiteValue);
			}
		}

		/// <summary>
		/// The image is assigned again because the view model is created only once; the black
		/// maximum and glass minimum become the starting low and high markers.
		/// </summary>
		private void InitializeScanProfileTissueHistogram()
		{
			this.ScanProfileTissueHistogramViewModel.Image = this.Wizard.PreviewImage;
			this.ScanProfileTissueHistogramViewModel.Initialize(this.Wizard.WorkScanProfile.MaxGreyLevelBlack, this.Wizard.WorkScanProfile.MinGreyLevelGlass);
			this.ScanProfileTissueHistogramViewModel.PropertyChanged -= this.ScanProfileTissueHistogramViewModel_PropertyChanged;
			this.ScanProfileTissueHistogramViewModel.PropertyChanged += this.ScanProfileTissueHistogramViewModel_PropertyChanged;
		}
	}
}
