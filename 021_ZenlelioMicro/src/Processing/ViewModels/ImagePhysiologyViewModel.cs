/*
 * Runs a physiology viewer that shows a time-series image next to its intensity charts and
 * measurement tables, built from three child view models created on first use: the split image
 * viewers, the chart/table display and the measurement engine. When new image data arrives,
 * OnDataChanged restores ratio settings and view settings from the document metadata, initializes
 * the children in a fixed order and wires their events to each other. Ratio images and measurement
 * tables are computed on background tasks or workers. The ratio and recalculation controls stay
 * disabled while that work runs and are enabled again when it finishes or when the split viewer
 * reports "RatioRecalculationFinished". Changes of the active viewer and its accessor are
 * forwarded to the measurement and image children, and outside followed acquisition they pass
 * through a short one-shot timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Win32;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Windows;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;


namespace Zenlelio.Micro.Processing.ViewModels
{
	/// <summary>
	/// Hosts the physiology layout on top of ImageViewModel; the base is built with false, and the
	/// image itself is shown by the child viewers in ImageSplitChannelViewModel rather than by this
	/// view's own visual.
	/// </summary>
	public class ImagePhysiologyViewModel : ImageViewModel
	{
		#region Member Variables

		/// <summary>
		/// Fixed list of the three image creation modes, filled once in the constructor and exposed
		/// read-only for a selector.
		/// </summary>
		private readonly MetadataListItemCollection createImageFromPhysiologyListItems;
		private ImageSplitChannelViewModel imageSplitChannelViewModel;
		private DataSplitDisplayViewModel dataSplitDisplayViewModel;
		private PhysiologyMeasurementViewModel physiologyMeasurementViewModel;

		/// <summary>
		/// Current layout; every change is forwarded to the split viewer so it can pick the
		/// matching active viewer.
		/// </summary>
		private ImagePhysiologyViewMode viewMode;

		// Column and row config - (Left, Right) and (Top)
		private double[] columnWidth = { 1, 1 };
		/// <summary>
		/// Relative sizes for the grid: two column weights (left, right) and one row weight, all
		/// equal by default.
		/// </summary>
		private double[] rowHeight = { 1 };

		/// <summary>
		/// Backing flag for IsDataSaving; the getter can force it to true, so read it through the
		/// property.
		/// </summary>
		private bool isDataSaving;
		private bool isTableCreationEnabled = true;

		/// <summary>
		/// Selected creation mode; the setter raises no notification, and CreatePhysiologyImage
		/// raises it on demand instead.
		/// </summary>
		private ImageCreationMode createImageFromPhysiology;

		private MetadataListItem createImageFromPhysiologyListItem;
		/// <summary>
		/// Worker for the current table creation; kept so StopDataTableDocumentCreation can cancel
		/// it.
		/// </summary>
		private BackgroundWorkerWithProgress creationWorker;

		// Ratio handling
		private bool isRatioOptionsEnabled = true;
		/// <summary>
		/// Initial value is taken from the physiology license once, when the view model is built;
		/// later license changes only re-raise the property.
		/// </summary>
		private bool isRatioCreationEnabled = ZENLicensor.Instance.IsEnabledPhysiology;
		/// <summary>
		/// Created on first read of RatioOptions, or replaced when metadata holds an experiment;
		/// either way this view subscribes to its PropertyChanged.
		/// </summary>
		private RatioOptionsViewModel ratioOptions;

		/// <summary>
		/// One-shot timer that delays accessor changes; PhysiologyHelper.SetTimer fills this field
		/// by reference.
		/// </summary>
		private DispatcherTimer handleTimer;
		/// <summary>
		/// Latest accessor reported while the timer runs; only this last value is handled on the
		/// tick.
		/// </summary>
		private ImageAccessor currentActiveViewAccessor;

		#endregion

		#region Constructors

		public ImagePhysiologyViewModel()
			: base(false)
		{
			// Tags the viewer with the "Physiology" subtype before any data is assigned.
			SetViewerSubType("Physiology");

			// Initialize image creation mode collection.
			createImageFromPhysiologyListItems = new MetadataListItemCollection();
			createImageFromPhysiologyListItems.Add(new MetadataListItem(ImageCreationMode.CurrentView, Localizer.Instance.GetString("Image2DPhysiologyView_CurrentView", "Current view")));
			createImageFromPhysiologyListItems.Add(new MetadataListItem(ImageCreationMode.OnlyChart, Localizer.Instance.GetString("Image2DPhysiologyView_OnlyChart", "Only chart")));
			createImageFromPhysiologyListItems.Add(new MetadataListItem(ImageCreationMode.OnlyChartTransparent, Localizer.Instance.GetString("Image2DPhysiologyView_OnlyChartTransparent", "Only chart (transparent)")));

			// Starts on the first entry, "Current view"; the mode field keeps its enum default
			// until an item is assigned through the property.
			createImageFromPhysiologyListItem = createImageFromPhysiologyListItems[0];
		}

		#endregion

		#region Properties

		/// <summary>
		/// Created lazily so the property-change subscription is added exactly once, on first
		/// access.
		/// </summary>
		public ImageSplitChannelViewModel ImageSplitChannelViewModel
		{
			get
			{
				if (imageSplitChannelViewModel == null)
				{
					imageSplitChannelViewModel = new ImageSplitChannelViewModel();
					// Lets the split viewer signal the end of a ratio recalculation, which
					// re-enables the ratio and recalculation controls.
					imageSplitChannelViewModel.PropertyChanged += OnImageSplitChannelViewModelPropertyChanged;
				}

				return imageSplitChannelViewModel;
			}
		}

		public DataSplitDisplayViewModel DataSplitDisplayViewModel
		{
			get
			{
				if (dataSplitDisplayViewModel == null)
				{
					dataSplitDisplayViewModel = new DataSplitDisplayViewModel();
				}

				return dataSplitDisplayViewModel;
			}
		}

		public PhysiologyMeasurementViewModel PhysiologyMeasurementViewModel
		{
			get
			{
				if (physiologyMeasurementViewModel == null)
				{
					physiologyMeasurementViewModel = new PhysiologyMeasurementViewModel();
				}

				return physiologyMeasurementViewModel;
			}
		}

		/// <summary>
		/// Setting the same mode again does nothing; a changed mode raises ViewMode and then moves
		/// the active image viewer to match.
		/// </summary>
		public ImagePhysiologyViewMode ViewMode
		{
			get
			{
				return viewMode;
			}
			set
			{
				if (viewMode != value)
				{
					viewMode = value;
					OnPropertyChanged(@"ViewMode");

					ImageSplitChannelViewModel.SetActiveImageViewerBasedOnViewMode(viewMode);
				}
			}
		}

		/// <summary>
		/// Change detection compares array references, so writing into the existing array's
		/// elements raises no notification; assign a new array to update the layout.
		/// </summary>
		public double[] ColumnWidth
		{
			get
			{
				return columnWidth;
			}
			set
			{
				if (columnWidth != value)
				{
					columnWidth = value;
					OnPropertyChanged(@"ColumnWidth");
				}
			}
		}

		public double[] RowHeight
		{
			get
			{
				return rowHeight;
			}
			set
			{
				if (rowHeight != value)
				{
					rowHeight = value;
					OnPropertyChanged(@"RowHeight");
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the data is being saved. Always true while the table display is not enabled.
		/// </summary>
		public bool IsDataSaving
		{
			// The getter has a side effect: once table display is off, it stores true in the
			// field, so later reads report saving until the setter clears it.
			get
			{
				if (!this.DataSplitDisplayViewModel.IsTableDisplayEnabled)
				{
					isDataSaving = true;
				}

				return isDataSaving;
			}
			set
			{
				if (isDataSaving != value)
				{
					isDataSaving = value;
					OnPropertyChanged(@"IsDataSaving");
				}
			}
		}

		public bool IsTableCreationEnabled
		{
			get
			{
				// Same pattern as IsDataSaving: turning table display off latches the flag to
				// false in the field until a setter writes true again.
				if (!this.DataSplitDisplayViewModel.IsTableDisplayEnabled)
				{
					// If table display is not enabled we can't create a table
					isTableCreationEnabled = false;
				}

				return isTableCreationEnabled;
			}
			set
			{
				if (isTableCreationEnabled != value)
				{
					isTableCreationEnabled = value;
					OnPropertyChanged(@"IsTableCreationEnabled");
				}
			}
		}

		/// <summary>
		/// Read this rather than the field; the first read builds options with this view as owner
		/// and an empty RatioSetup.
		/// </summary>
		public RatioOptionsViewModel RatioOptions
		{
			get
			{
				if (ratioOptions == null)
				{
					ratioOptions = new RatioOptionsViewModel { OwnerViewModel = this, Setup = new RatioSetup() };

					this.ratioOptions.PropertyChanged += OnRatioOptionsPropertyChanged;
				}

				return ratioOptions;
			}

			// Replacing the options moves the subscription from the old instance to the new one
			// and makes this view its owner; assigning null is not supported because the new value
			// is dereferenced.
			set
			{
				if (ratioOptions != value)
				{
					if (ratioOptions != null)
					{
						this.ratioOptions.PropertyChanged -= OnRatioOptionsPropertyChanged;
					}

					ratioOptions = value;
					ratioOptions.OwnerViewModel = this;

					this.ratioOptions.PropertyChanged += OnRatioOptionsPropertyChanged;
				}
			}
		}

		/// <summary>
		/// Handles UI interaction for RatioOptions
		/// </summary>
		public bool IsRatioOptionsEnabled
		{
			get
			{
				return isRatioOptionsEnabled;
			}
			set
			{
				if (isRatioOptionsEnabled != value)
				{
					isRatioOptionsEnabled = value;
					OnPropertyChanged(@"IsRatioOptionsEnabled");
				}
			}
		}

		/// <summary>
		/// Read live from the licensor each time; ResetViewsWithPhysiologyLicense raises its change
		/// notification when the license state changes.
		/// </summary>
		public bool IsRatioOptionsVisible
		{
			get
			{
				return ZENLicensor.Instance.IsEnabledPhysiology;
			}
		}

		public bool IsRatioCreationEnabled
		{
			get
			{
				return isRatioCreationEnabled;
			}
			set
			{
				if (isRatioCreationEnabled != value)
				{
					isRatioCreationEnabled = value;
					OnPropertyChanged(@"IsRatioCreationEnabled");
				}
			}
		}

		/// <summary>
		/// Unlike IsRatioCreationEnabled, which is also switched off while a calculation runs, this
		/// only reflects the physiology license.
		/// </summary>
		public bool IsRatioCreationAllowed
		{
			get
			{
				return ZENLicensor.Instance.IsEnabledPhysiology;
			}
		}

		#region Image creation mode property

		/// <summary>
		/// Gets the 'Image creation from time series' metadata collection.
		/// </summary>
		public MetadataListItemCollection CreateImageFromPhysiologyListItems
		{
			get { return createImageFromPhysiologyListItems; }
		}

		/// <summary>
		/// Gets or sets the 'Image creation from time series' metadata item.
		/// </summary>
		public MetadataListItem CreateImageFromPhysiologyListItem
		{
			get
			{
				return createImageFromPhysiologyListItem;
			}
			set
			{
				// A null item is ignored completely; an item whose Value is null is stored and
				// announced but leaves the creation mode unchanged.
				if (value != null)
				{
					if (value.Value != null)
					{
						// Unboxes the item's value, so every item in the list must carry an
						// ImageCreationMode.
						CreateImageFromPhysiology = (ImageCreationMode)value.Value;
					}

					createImageFromPhysiologyListItem = value;
					OnPropertyChanged(@"CreateImageFromPhysiologyListItem");
				}
			}
		}

		/// <summary>
		/// Gets or sets the 'Image creation from time series' mode.
		/// </summary>
		public ImageCreationMode CreateImageFromPhysiology
		{
			get
			{
				return createImageFromPhysiology;
			}
			set
			{
				createImageFromPhysiology = value;
			}
		}

		#endregion

		#endregion

		#region Public Methods

		/// <summary>
		/// Decides whether this viewer can show a document; for example a time-lapse image that is
		/// not a Z-stack, with no experiment running, is accepted when the licensor's general
		/// enable flag is set.
		/// </summary>
		public static bool SupportsDocument(DocumentBase document)
		{
			ImageDocument imageDocument = document as ImageDocument;

			// Rejects non-image documents, documents that suppress updates for tiles, and
			// documents that are neither a running experiment, nor a time lapse, nor a
			// PhysiologyDefinitionDocument.
			if (imageDocument == null
				|| imageDocument.SuppressUpdateForTiles
				|| (!ExperimentHelper.IsExperimentRunning(imageDocument) && !imageDocument.Bounds.IsTimeLapse && !(document is PhysiologyDefinitionDocument)))
			{
				return false;
			}

			// A running experiment is only accepted when the physiology setup is activated.
			if (ExperimentHelper.IsExperimentRunning(imageDocument) && ExperimentHelper.IsPhysiologySetupActivated() == false)
			{
				return false;
			}

			// Z-stacks are rejected even when they are time lapses.
			if (imageDocument.Bounds.IsZStack)
			{
				return false;
			}

			return ZENLicensor.Instance.IsEnabledZEN;
		}

		#region Commands

		/// <summary>
		/// Command: Image and Chart view. 
		/// </summary>
		public void SetModeImageChart()
		{
			// All SetMode commands go through the ViewMode setter, so choosing the current mode
			// again has no effect.
			ViewMode = ImagePhysiologyViewMode.ImageChartViewMode;
		}

		/// <summary>
		/// Command: Image and multiple charts. 
		/// </summary>
		public void SetModeImageMultiChart()
		{
			ViewMode = ImagePhysiologyViewMode.ImageMultiChartViewMode;
		}

		/// <summary>
        /// Command: Image, Chart and Table view. 
        /// </summary>
        public void SetModeImageChartTable()
        {
			ViewMode = ImagePhysiologyViewMode.ImageChartTableViewMode;
        }

		/// <summary>
		/// Command: Image, multiple charts and Table view. 
		/// </summary>
		public void SetModeImageMultiChartTable()
		{
			ViewMode = ImagePhysiologyViewMode.ImageMultiChartTableViewMode;
		}

		/// <summary>
		/// Command: Multiple Image and multiple charts. 
		/// </summary>
		public void SetModeMultiImageMultiChart()
		{
			ViewMode = ImagePhysiologyViewMode.MultiImageMultiChartViewMode;
		}

		/// <summary>
		/// Command: Multiple Image, multiple charts and Table view. 
		/// </summary>
		public void SetModeMultiImageMultiChartTable()
		{
			ViewMode = ImagePhysiologyViewMode.MultiImageMultiChartTableViewMode;
		}

		/// <summary>
		/// Adds a progress job for saving the extracted data
		/// </summary>
		public void ExtractAllData(string path, string filename)
		{
			ImageDocument imageDocument = (ImageDocument)Data;
			if (imageDocument == null)
			{
				return;
			}

			// create progress bar

			int counter = 1;
			// Fraction of one frame over all T and Z planes; for example SizeT 50 and SizeZ 1 give
			// 0.02, which the job reports as 2 percent.
			double size = imageDocument.Bounds.SizeT * imageDocument.Bounds.SizeZ;
			double progress = counter / size;
			Exception error = null;

			ProgressJob job = ProgressJob.Create(
				() => 100 * progress,
				() => error,
				() =>
				{

				});

			job.Name = "Histogram";
			job.Message = "Saving...";
			ApplicationJobManager.Instance.Add(job);
		}

		/// <summary>
		/// export data as csv file
		/// </summary>
		public void ExportData()
		{
			// A null path means the user cancelled the dialog, and nothing is exported.
			string exportFile = GetExportFilePath();
			if (exportFile == null)
			{
				return;
			}

			ExportData(exportFile);
		}

		/// <summary>
		/// save the ratio image
		/// </summary>
		public void SaveRatioImage()
		{
			string path = GetRatioExportFilePath();
			if (path == null)
			{
				return;
			}

			// The file dialog comes first, so a missing creator is only reported after the user
			// has picked a path.
			if (ImageSplitChannelViewModel.RatioImageCreator == null)
			{
				string message = "No ratio image created";
				ExtendedMessageBox.Show(Localizer.Instance.GetString("ImagePhysiologyViewModel_NoRatioImageCreated", message));
				return;
			}

			// Kept in a local so the background task uses this creator even if the split viewer
			// replaces its own reference meanwhile.
			RatioImageCreator ratioImageCreator = ImageSplitChannelViewModel.RatioImageCreator;

			// Locks the ratio options, ratio creation and recalculation while the calculation
			// runs; the continuation below unlocks all three whatever the result.
			this.RatioOptions.IsRatioOptionEnabled = false;
			this.IsRatioCreationEnabled = false;
			this.PhysiologyMeasurementViewModel.IsRecalculationEnabled = false;


			System.Threading.Tasks.Task.Factory.StartNew(
							() =>
							{
								return ratioImageCreator.CalculateRatioImage();
							}).ContinueWith(t =>
											{
												// Reading Result here would rethrow a fault from
												// CalculateRatioImage; a false result skips saving
												// but still unlocks the controls.
												if (t.Result == true)
												{
													ImageDocument ratioImage = ratioImageCreator.RatioImage;

													if (ratioImage != null)
													{
														try
														{
															// Save errors are shown in a message box and do not
															// stop the controls from being re-enabled.
															ratioImage.SaveCopy(path);
														}
														catch (Exception exception)
														{
															Zenlelio.Micro.Controls.ExtendedMessageBox.Show(exception.Message);
														}
													}
												}

												this.RatioOptions.IsRatioOptionEnabled = true;
												this.IsRatioCreationEnabled = true;
												this.PhysiologyMeasurementViewModel.IsRecalculationEnabled = true;
											});
		}

		/// <summary>
		/// stop data table document creation
		/// </summary>
		public void StopDataTableDocumentCreation()
		{
			// Cancellation is only requested; the worker's completion handler sees Cancelled and
			// adds no table.
			if (creationWorker != null)
			{
				creationWorker.CancelAsync();
			}
		}

		/// <summary>
		/// create a data table document
		/// </summary>
		public void CreateDataTableDocument()
		{
			CreateDataTableInBackground();
		}

		/// <summary>
		/// create physiology image 
		/// </summary>
		public void CreatePhysiologyImage()
		{
			// Shows the working cursor while listeners handle the notification and restores the
			// previous cursor in the finally block, even when a handler throws.
			Cursor previousCursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = Resources.Cursors.Working;
			try
			{
				// Listeners produce the image for the currently selected CreateImageFromPhysiology
				// mode in response to this notification.
				OnPropertyChanged(@"CreateImageFromPhysiology");
			}
			finally
			{
				Mouse.OverrideCursor = previousCursor;
			}
		}

		/// <summary>
		/// create ratio image 
		/// </summary>
		public void CreateRatioImage()
		{
			ImageDocument ratioImage = new ImageDocument();

			// Without a creator the call does nothing and no controls are locked.
			if (ImageSplitChannelViewModel.RatioImageCreator != null)
			{
				RatioImageCreator ratioImageCreator = ImageSplitChannelViewModel.RatioImageCreator;

				this.RatioOptions.IsRatioOptionEnabled = false;
				this.IsRatioCreationEnabled = false;
				this.PhysiologyMeasurementViewModel.IsRecalculationEnabled = false;

				System.Threading.Tasks.Task.Factory.StartNew(
												() =>
												{
													return ratioImageCreator.CalculateRatioImage();
												}).ContinueWith(t =>
																{
																	if (t.Result == true)
																	{
																		ratioImage = ratioImageCreator.RatioImage;

																		if (ratioImage != null)
																		{
																			// The clone is added to the document area on the UI
																			// dispatcher, so the opened document is separate
																			// from the creator's own RatioImage.
																			System.Windows.Application.Current.Dispatcher.Invoke(
																				() => DocumentContainerArea.Instance.Add(ratioImage.Clone()));
																		}
																	}

																	// Unlocks the same three controls that were locked
																	// before the task started, whether or not an image
																	// was produced.
																	this.RatioOptions.IsRatioOptionEnabled = true;
																	this.IsRatioCreationEnabled = true;
																	this.PhysiologyMeasurementViewModel.IsRecalculationEnabled = true;
																});
			}
		}

		#endregion

		#region View and document related

		/// <summary>
		/// Rewires the whole physiology view when the shown image changes: valid new data runs the
		/// full initialization, null data detaches the handlers that earlier data registered.
		/// </summary>
		protected override void OnDataChanged(object oldData, object newData)
		{
			base.OnDataChanged(oldData, newData);

			ImageDocument imageDocument = newData as ImageDocument;

			// First handle the modified images
			this.DataSplitDisplayViewModel.OnImageDataChanged(oldData as ImageDocument, imageDocument, ImageAccessorBounds);
			// Both children get old and new data first, before the ratio setup is rebuilt from the
			// new document's metadata.
			this.PhysiologyMeasurementViewModel.OnImageDataChanged(oldData as ImageDocument, imageDocument, ImageAccessorBounds);

			// Adjust ratio setup, when new data is valid physiology data
			if (imageDocument != null)
			{
				// Define ratio arithmetics experiment
				if (imageDocument.DocumentType.Equals(@"PhysiologyDefinition"))
				{
					// A physiology definition document only defines the ratio experiment, so its
					// ratio options are disabled.
					IsRatioOptionsEnabled = false;
				}
				else
				{
					IsRatioOptionsEnabled = true;
				}

				// Must run before the children are initialized, because they are handed
				// RatioOptions.Setup, its available channels and its reference image.
				InitializeRatioSetup(imageDocument);

				// this.DataSplitDisplayViewModel must be initialized before this.ImageSplitChannelViewModel
				this.DataSplitDisplayViewModel.RegisterMeasurementChangedEvent(this.PhysiologyMeasurementViewModel);
				this.DataSplitDisplayViewModel.RegisterPropertyChangedEvent(this.RatioOptions);
				// Initialized before the split viewer, which registers on it in the next steps.
				this.DataSplitDisplayViewModel.Initialize(imageDocument, RatioOptions.Setup, RatioOptions.AvailableChannels);

				this.ImageSplitChannelViewModel.ActiveImageViewerChanged -= this.OnActiveImageViewerChanged;
				// Removing before adding keeps a single subscription when data is assigned several
				// times.
				this.ImageSplitChannelViewModel.ActiveImageViewerChanged += this.OnActiveImageViewerChanged;
				// Uses the imageSplitChannelViewModel field directly; it is already created by the
				// property access just above.
				this.imageSplitChannelViewModel.Initialize(imageDocument, RatioOptions.Setup, this.PhysiologyMeasurementViewModel.PhysiologyMeasurementOperator.MeasurementData, RatioOptions.AvailableChannels, RatioOptions.RatioReferenceImage);

				//Register its own handler afterwards to handle the order of initialization
				this.ImageSplitChannelViewModel.RegisterPropertyChangedEvents(this.DataSplitDisplayViewModel);

				this.PhysiologyMeasurementViewModel.RegisterPropertyChangedEvents(this.DataSplitDisplayViewModel);
				// Measurement and split viewer share the same ratio reference image and background
				// ROI state from the options.
				this.PhysiologyMeasurementViewModel.SetRatioReferenceImage(this.RatioOptions.RatioReferenceImage);
				this.PhysiologyMeasurementViewModel.IsBackgroundRoiDefined = this.RatioOptions.Setup.IsBackgroundROIDefined;

				// Ensures the measurement ROI layer exists on the document and in this view's
				// overlay.
				ExperimentHelper.CreateRoiLayer(imageDocument, this.Overlay, PhysiologyHelper.MeasureLayerUsage);

				// Restores view mode, chart and measurement settings stored in the document, which
				// can overwrite the view mode set before.
				this.SetAppliancePhysiologyMetadata(imageDocument);

				this.ImageSplitChannelViewModel.IsRatioImageVisible = this.DataSplitDisplayViewModel.IsRatioViewVisible;
				// Applied after the metadata restore so the active viewer matches the restored
				// view mode and ratio view visibility.
				this.ImageSplitChannelViewModel.SetActiveImageViewerBasedOnViewMode(viewMode);

				this.DataSplitDisplayViewModel.InitializeTimeLine();
			}


			// Unregister from old data 
			else
			{
				// Mirrors the registrations of the branch above so the children stop reacting to
				// each other while no data is shown.
				this.ImageSplitChannelViewModel.ActiveImageViewerChanged -= this.OnActiveImageViewerChanged;

				this.DataSplitDisplayViewModel.UnregisterMeasurementChangedEvent(this.PhysiologyMeasurementViewModel);
				this.DataSplitDisplayViewModel.UnregisterPropertyChangedEvent(this.RatioOptions);
				this.ImageSplitChannelViewModel.UnregisterPropertyChangedEvents(this.DataSplitDisplayViewModel);

				this.PhysiologyMeasurementViewModel.UnregisterPropertyChangedEvents(this.DataSplitDisplayViewModel);
				// The measurement child also detaches from the active viewer it followed through
				// OnActiveImageViewerChanged.
				this.PhysiologyMeasurementViewModel.UnregisterPropertyChangedEvents(this.ImageSplitChannelViewModel.ActiveImageViewer);

				this.UnregisterActiveViewDisplaySettingChangedEvents(this.ImageSplitChannelViewModel.ActiveImageViewer);

				RatioOptions.Uninitialize();
			}

			// Runs for both branches, moving the saving hook from the old document to the new one.
			this.HandleImageSaving(oldData as ImageDocument, newData as ImageDocument);
			
		}

		/// <summary>
		/// Left empty; the split viewers draw the images themselves.
		/// </summary>
		protected override void RecalcVisualCore()
		{
		}

		protected override void OnActivated()
		{
			base.OnActivated();

			this.ImageSplitChannelViewModel.Activate();
			// Called after the split viewer is activated so the measurement child prepares against
			// the viewer that is active now.
			this.PhysiologyMeasurementViewModel.PrepareViewActivation(this.ImageSplitChannelViewModel.ActiveImageViewer);

			// Passes true so the timeline view takes its current state into account when
			// license-dependent views are reset.
			this.ResetViewsWithPhysiologyLicense(true);
			ZENLicensor.Instance.PropertyChanged -= this.OnLicensorPropertyChanged;
			// Subscribes only while the view is active; OnDeactivated removes the handler again.
			ZENLicensor.Instance.PropertyChanged += this.OnLicensorPropertyChanged;
		}

		protected override void OnDeactivated()
		{
			base.OnDeactivated();

			// Runs before the split viewer is deactivated, the reverse of the activation order.
			this.PhysiologyMeasurementViewModel.PrepareViewDeactivation(this.ImageSplitChannelViewModel.ActiveImageViewer);
			this.ImageSplitChannelViewModel.Deactivate();

			ZENLicensor.Instance.PropertyChanged -= this.OnLicensorPropertyChanged;
		}

		/// <summary>
		/// Moves every per-viewer subscription from the old active viewer to the new one and points
		/// the options panels at it.
		/// </summary>
		private void OnActiveImageViewerChanged(object sender, ViewerChangedArgs e)
		{
			this.RegisterOptionsDataContext();
			// Old and new viewer may be null; the measurement child receives them as given.
			this.PhysiologyMeasurementViewModel.UnregisterPropertyChangedEvents(e.OldViewer);
			this.PhysiologyMeasurementViewModel.RegisterPropertyChangedEvents(e.NewViewer);

			// Update DisplaySetting property to update Channel switch
			this.UnregisterActiveViewDisplaySettingChangedEvents(e.OldViewer);
			this.RegisterActiveViewDisplaySettingChangedEvents(e.NewViewer);

			// Update current accessor
			this.UnregisterActiveViewPropertyChangedEvents(e.OldViewer);
			this.RegisterActiveViewPropertyChangedEvents(e.NewViewer);
		}

		/// <summary>
		/// Removing before adding keeps at most one subscription per viewer.
		/// </summary>
		private void RegisterActiveViewPropertyChangedEvents(ImageViewModel imageView)
		{
			if (imageView != null)
			{
				imageView.PropertyChanged -= this.OnActiveImageViewPropertyChanged;
				imageView.PropertyChanged += this.OnActiveImageViewPropertyChanged;
			}
		}

		private void UnregisterActiveViewPropertyChangedEvents(ImageViewModel imageView)
		{
			if (imageView != null)
			{
				imageView.PropertyChanged -= this.OnActiveImageViewPropertyChanged;
			}
		}

		private void OnActiveImageViewPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only accessor bound changes matter; the sender must be an ImageViewModel, since it
			// is dereferenced without a check.
			if (e.PropertyName == "ImageAccessorBounds")
			{
				ImageViewModel imageView = sender as ImageViewModel;

				this.OnCurrentImageAccessorChanged(imageView.CurrentImageAccessor);
			}
		}

		/// <summary>
		/// Chooses between immediate and delayed handling of a new accessor.
		/// </summary>
		private void OnCurrentImageAccessorChanged(ImageAccessor currrentImageAccessor)
		{
			// During a running experiment that the display follows, each new accessor is handled
			// at once so charts keep up with acquisition.
			if (ExperimentHelper.IsExperimentRunning(this.Data as ImageDocument) && this.DataSplitDisplayViewModel.FollowAcquisition)
			{
				HandleCurrentImageAccessorChanged(currrentImageAccessor);
			}
			else
			{
				// Otherwise changes are coalesced: the first change starts a short timer, and
				// changes arriving before it ticks only replace the stored accessor; for example
				// three rapid frame steps lead to one handling of the third.
				if (this.handleTimer == null || !this.handleTimer.IsEnabled)
				{
					PhysiologyHelper.SetTimer(ref this.handleTimer, "HandleCurrentImageAccessor", .01, this.OnHandleTimerTicked);
				}
				this.currentActiveViewAccessor = currrentImageAccessor;
			}
		}

		private void HandleCurrentImageAccessorChanged(ImageAccessor currrentImageAccessor)
		{
			// The measurement child is updated before the split viewer for every accessor change.
			this.PhysiologyMeasurementViewModel.OnCurrentImageAccessorChanged(currrentImageAccessor);
			this.ImageSplitChannelViewModel.OnCurrentImageAccessorChanged(currrentImageAccessor);
		}

		private void OnHandleTimerTicked(object sender, EventArgs e)
		{
			// Handles the last accessor stored while the timer ran, then stops the timer and
			// removes this handler, so each started timer fires once.
			this.HandleCurrentImageAccessorChanged(this.currentActiveViewAccessor);

			DispatcherTimer timer = sender as DispatcherTimer;
			if (timer != null)
			{
				timer.Stop();
				timer.Tick -= this.OnHandleTimerTicked;
				timer = null;
			}
		}

		/// <summary>
		/// Points the Dimensions, Player, Display and Graphics option panels at the active child
		/// viewer instead of this host view.
		/// </summary>
		private void RegisterOptionsDataContext()
		{
			this.OptionsDataContexts.RegisterDataContext(@"Dimensions", this.ImageSplitChannelViewModel.ActiveImageViewer);
			this.OptionsDataContexts.RegisterDataContext(@"Player", this.ImageSplitChannelViewModel.ActiveImageViewer);
			this.OptionsDataContexts.RegisterDataContext(@"Display", this.ImageSplitChannelViewModel.ActiveImageViewer);
			this.OptionsDataContexts.RegisterDataContext(@"Graphics", this.ImageSplitChannelViewModel.ActiveImageViewer);
		}

		private void RegisterActiveViewDisplaySettingChangedEvents(ImageViewModel imageView)
		{
			if (imageView != null)
			{
				imageView.DisplaySetting.PropertyChanged -= this.OnActiveViewDisplaySettingPropertyChanged;
				imageView.DisplaySetting.PropertyChanged += this.OnActiveViewDisplaySettingPropertyChanged;
			}
		}

		private void UnregisterActiveViewDisplaySettingChangedEvents(ImageViewModel imageView)
		{
			if (imageView != null)
			{
				imageView.DisplaySetting.PropertyChanged -= this.OnActiveViewDisplaySettingPropertyChanged;
			}
		}

		/// <summary>
		/// A channel selection or merge change in the active viewer is raised as SelectedChannel on
		/// this view, so controls bound here refresh the channel switch.
		/// </summary>
		private void OnActiveViewDisplaySettingPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SelectedChannel" || e.PropertyName == "MergeChannels")
			{
				// to update the Channel switch
				this.OnPropertyChanged("SelectedChannel");
			}
		}

		private void InitializeInternalViews(ImageDocument document)
		{
			// Set data to each view
			this.ImageSplitChannelViewModel.Data = document;
			this.OnPropertyChanged(@"SplitChannelViewModel");
		}

		/// <summary>
		/// Disables table creation, changes the measurement ROI layer flags, then runs
		/// CreateMeasurementTable on a worker; the completion handler reverses both steps.
		/// </summary>
		private void CreateDataTableInBackground()
		{
			IsTableCreationEnabled = false;

			// Make ROI layer temporary invisible while creating table
			ImageDocument includedImageDocument = Data as ImageDocument;
			if (includedImageDocument != null)
			{
				GraphicLayer graphicLayer = includedImageDocument.Metadata.Layers.FindFirstLayer(PhysiologyHelper.MeasureLayerUsage);
				if (graphicLayer != null)
				{
					// The elements are locked for the duration of the creation; completion unlocks
					// them.
					graphicLayer.LayerFlags = GraphicLayerFlags.Visible | GraphicLayerFlags.ElementsNoAction;
				}
			}

			this.creationWorker = new BackgroundWorkerWithProgress();
			this.creationWorker.ProgressJobName = "Create Data Table";
			this.creationWorker.DoWork += this.CreationWorker_DoWork;
			this.creationWorker.RunWorkerCompleted += this.CreationWorker_RunWorkerCompleted;
			this.creationWorker.RunWorkerAsync();
		}

		void CreationWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			// Re-enabling and layer restoration run before the cancellation check, so they also
			// happen on cancel.
			IsTableCreationEnabled = true;

			ImageDocument includedImageDocument = Data as ImageDocument;
			if (includedImageDocument != null)
			{
				GraphicLayer graphicLayer = includedImageDocument.Metadata.Layers.FindFirstLayer(PhysiologyHelper.MeasureLayerUsage);
				if (graphicLayer != null)
				{
					graphicLayer.LayerFlags = GraphicLayerFlags.Visible;
				}
			}


			// Canceled
			if (e.Cancelled)
			{
				// A cancelled run adds no table; the worker is still disposed.
				this.creationWorker.Dispose();
				return;
			}

			// Completed
			TableDocument resultTable = e.Result as TableDocument;
			if (resultTable != null)
			{
				// Opens the finished table as a new document; a null or non-table result is
				// ignored.
				DocumentContainerArea.Instance.Add(resultTable);
			}

			// Release background worker
			this.creationWorker.Dispose();
		}

		void CreationWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			// Process the job in the background thread
			e.Result = this.PhysiologyMeasurementViewModel.PhysiologyMeasurementOperator.CreateMeasurementTable(sender as BackgroundWorkerWithProgress);
		}

		/// <summary>
		/// Builds the measurement table on a worker and writes it to the chosen path; null or empty
		/// paths are ignored.
		/// </summary>
		private void ExportData(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return;
			}

			// Set before the worker starts and cleared in the completion handler, whether or not
			// the save succeeded.
			IsDataSaving = true;

			BackgroundWorkerWithProgress backgroundWorker = new BackgroundWorkerWithProgress();
			backgroundWorker.DoWork += this.SaveWorker_DoWork;
			backgroundWorker.RunWorkerCompleted += this.SaveWorker_RunWorkerCompleted;
			// The path travels as the worker argument and is read back in SaveWorker_DoWork.
			backgroundWorker.RunWorkerAsync(path);
		}

		private void SaveWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			IsDataSaving = false;
			if (e.Error != null)
			{
				ExtendedMessageBox.Show(e.Error.Message);
			}
			(sender as BackgroundWorkerWithProgress).Dispose();
		}

		private void SaveWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			string argument = e.Argument as string;
			// Builds the same measurement table as CreateDataTableDocument, but saves it to the
			// file instead of opening it.
			TableDocument exportTable = this.PhysiologyMeasurementViewModel.PhysiologyMeasurementOperator.CreateMeasurementTable(sender as BackgroundWorkerWithProgress);

			if (exportTable != null)
			{
				// A null table writes no file.
				exportTable.SaveCopy(argument);
			}
		}

		private string GetExportFilePath()
		{
			SaveFileDialog saveFileDlg = new SaveFileDialog();

			CommonFileDialogFilterCollection filterCollection = new CommonFileDialogFilterCollection();
			filterCollection.Add(new CommonFileDialogFilter("Comma Separated File", "*.csv"));
			saveFileDlg.Filter = filterCollection.ToString();
			saveFileDlg.FilterIndex = 0;

			// The dialog is shown over the main window with the "DocumentPath" key; only an
			// accepted dialog yields a path.
			if (saveFileDlg.ShowDialog(System.Windows.Application.Current.MainWindow, "DocumentPath") == true)
			{
				return saveFileDlg.FileName;
			}

			return null;
		}

		private string GetRatioExportFilePath()
		{
			SaveFileDialog saveFileDlg = new SaveFileDialog();

			CommonFileDialogFilterCollection filterCollection = new CommonFileDialogFilterCollection();
			// Same dialog as the CSV export, but filtered to image files for the ratio image.
			filterCollection.Add(new CommonFileDialogFilter("Zenlelio Image", "*.czi"));
			saveFileDlg.Filter = filterCollection.ToString();
			saveFileDlg.FilterIndex = 0;

			if (saveFileDlg.ShowDialog(System.Windows.Application.Current.MainWindow, "DocumentPath") == true)
			{
				return saveFileDlg.FileName;
			}

			return null;
		}

		/// <summary>
		/// Copies the physiology settings stored in the document into the child view models;
		/// documents without physiology metadata keep the current settings.
		/// </summary>
		private void SetAppliancePhysiologyMetadata(ImageDocument imageDocument)
		{
			if (imageDocument == null)
			{
				return;
			}

			Appliance appliance = imageDocument.Metadata.Appliances.Find("Physiology:1");
			// Opens the "Physiology:1" appliance, and its data decides whether anything is
			// restored.
			appliance = imageDocument.Metadata.Appliances.Open("Physiology:1");
			ApplianceData data = appliance.Data;

			if (!data.HasPhysiologyMetadata)
			{
				return;
			}

			// Works on a clone so later changes in the view models don't write back into the
			// document's metadata.
			AppliancesPhysiologyMetadata clonedApplianceMetadata = data.PhysiologyMetadata.Clone();

			// View mode
			this.ViewMode = PropertyConverter.GetEnumFromString(clonedApplianceMetadata.ViewMode.Mode, ImagePhysiologyViewMode.ImageChartViewMode);

			// View mode
			this.DataSplitDisplayViewModel.FollowAcquisition = clonedApplianceMetadata.ViewMode.FollowAcquisition;

			// Timeline settings
			this.DataSplitDisplayViewModel.IsTimeLineViewVisible = clonedApplianceMetadata.ViewMode.ShowTimeLineView;

			// Set save application settings to to default when TimeLineView is not activated
			if (!this.DataSplitDisplayViewModel.IsTimeLineViewVisible)
			{
				// With the timeline hidden, the last X axis scaling type is reset to Fixed before
				// the stored scaling is applied.
				this.DataSplitDisplayViewModel.ChartSettingsViewModel.LastXAxisScalingType = AxisScalingType.Fixed;
			}
			this.DataSplitDisplayViewModel.IsRatioViewVisible = clonedApplianceMetadata.ViewMode.ShowRatioView;
			this.DataSplitDisplayViewModel.IsMarkerSwitchVisible = clonedApplianceMetadata.ViewMode.ShowMarkerSwitch;

			// X axis scaling type
			this.DataSplitDisplayViewModel.ChartSettingsViewModel.XAxisScalingType = PropertyConverter.GetEnumFromString(clonedApplianceMetadata.ChartSettings.XAxisScalingType, AxisScalingType.Auto);

			// Y axis scaling type
			this.DataSplitDisplayViewModel.ChartSettingsViewModel.YAxisLeftScalingType = PropertyConverter.GetEnumFromString(clonedApplianceMetadata.ChartSettings.YAxisScalingType, AxisScalingType.Auto);

			//  X axis scaling unit
			this.DataSplitDisplayViewModel.ChartSettingsViewModel.XAxisUnit = PropertyConverter.GetEnumFromString(clonedApplianceMetadata.ChartSettings.XAxisUnit, TimeUnit.s);

			// X axis scaling unit item
			MetadataListItem item = new MetadataListItem();
			// The unit item is built from the stored unit text; unknown text falls back to seconds
			// as the item's value while the text keeps the stored string.
			var xAxisUnitType = PropertyConverter.GetEnumFromString(clonedApplianceMetadata.ChartSettings.XAxisUnit, TimeUnit.s);
			item.Text = clonedApplianceMetadata.ChartSettings.XAxisUnit;
			item.Value = xAxisUnitType;
			this.DataSplitDisplayViewModel.ChartSettingsViewModel.XAxisUnitItem = item;

			// X axis Min/Max/MinMax
			this.DataSplitDisplayViewModel.ChartSettingsViewModel.XAxisMaxValue = clonedApplianceMetadata.ChartSettings.XAxisMaxValue;
			this.DataSplitDisplayViewModel.ChartSettingsViewModel.XAxisMinValue = clonedApplianceMetadata.ChartSettings.XAxisMinValue;
			this.DataSplitDisplayViewModel.ChartSettingsViewModel.MaxXAxisMinValue = clonedApplianceMetadata.ChartSettings.MaxXAxisMinValue;

			// Y axis left Min/Max/MinMax
			this.DataSplitDisplayViewModel.ChartSettingsViewModel.YAxisLeftMaxValue = clonedApplianceMetadata.ChartSettings.YAxisMaxValue;
			this.DataSplitDisplayViewModel.ChartSettingsViewModel.YAxisLeftMinValue = clonedApplianceMetadata.ChartSettings.YAxisMinValue;
			this.DataSplitDisplayViewModel.ChartSettingsViewModel.MaxYAxisMinValue = clonedApplianceMetadata.ChartSettings.MaxYAxisMinValue;

			// Tick settings
			this.DataSplitDisplayViewModel.ChartSettingsViewModel.TickSettingType = PropertyConverter.GetEnumFromString(clonedApplianceMetadata.ChartSettings.TickSettingType, TickSettingType.Auto);
			// Each enum setting is parsed with PropertyConverter.GetEnumFromString, so unknown or
			// missing text falls back to the named default instead of throwing.
			this.DataSplitDisplayViewModel.ChartSettingsViewModel.TickSettingMinimum = clonedApplianceMetadata.ChartSettings.TickSettingMinimum;
			this.DataSplitDisplayViewModel.ChartSettingsViewModel.TickSettingMajor = clonedApplianceMetadata.ChartSettings.TickSettingMajor;
			
			this.DataSplitDisplayViewModel.ChartSettingsViewModel.XAxisUnitType = PropertyConverter.GetEnumFromString(clonedApplianceMetadata.ChartSettings.XAxisUnitType, AxisUnitType.Auto);
			this.DataSplitDisplayViewModel.ChartSettingsViewModel.XAxisUnit = PropertyConverter.GetEnumFromString(clonedApplianceMetadata.ChartSettings.XAxisUnit, TimeUnit.s);
			
			// Measurement settings
			this.PhysiologyMeasurementViewModel.BackgroundCorrectionMode = PropertyConverter.GetEnumFromString(clonedApplianceMetadata.MeasurementSettings.CorrectionMode, PhysiologyCorrectionMode.BackgroundImageDotConstantValue);
			// Feature and correction mode are restored before the background image, which is only
			// loaded when the metadata says it is used, present and named.
			this.PhysiologyMeasurementViewModel.SelectedFeatureName = PropertyConverter.GetEnumFromString(clonedApplianceMetadata.MeasurementSettings.FeatureMode, MeasurementFeatureMode.MeanIntensity);
			this.PhysiologyMeasurementViewModel.BackgroundValue = clonedApplianceMetadata.MeasurementSettings.ConstantBackgroundValue;

			// Background Image or ROI must be loaded first before this can be done
			if (clonedApplianceMetadata.MeasurementSettings.IsBackgroundImageUsed && clonedApplianceMetadata.MeasurementSettings.HasBackgroundImage && !string.IsNullOrEmpty(clonedApplianceMetadata.MeasurementSettings.BackgroundImageName))
			{
				string errorDialogTitle = Localizer.Instance.GetString("Image2DPhysiologyView_LoadBackgroundImage", "Load Background Image");
				// A missing background file is reported and marks the background image as
				// undefined; the return ends the restore, which is the last step.
				if (!File.Exists(clonedApplianceMetadata.MeasurementSettings.BackgroundImageName))
				{
					ExtendedMessageBox.Show(Localizer.Instance.GetString("Image2DPhysiologyView_BackgroundImageNotExists", "The background image does not exist !"), errorDialogTitle);

					this.PhysiologyMeasurementViewModel.IsBackgroundImageDefined = false;

					return;
				}


				try
				{
					ImageDocument backgroundImageDocument = new ImageDocument();

					// Open or SetBackgroundImage errors are shown in a message box titled "Load
					// Background Image" and leave the background image undefined.
					backgroundImageDocument.Open(clonedApplianceMetadata.MeasurementSettings.BackgroundImageName, true);

					this.PhysiologyMeasurementViewModel.SetBackgroundImage(backgroundImageDocument);
					this.PhysiologyMeasurementViewModel.IsBackgroundImageDefined = true;
				}
				catch (Exception exception)
				{
					ExtendedMessageBox.Show(exception.Message, errorDialogTitle);

					this.PhysiologyMeasurementViewModel.IsBackgroundImageDefined = false;
				}
			}
			else
			{
				// Every path through this method ends with IsBackgroundImageDefined set to true
				// only after a successful load.
				this.PhysiologyMeasurementViewModel.IsBackgroundImageDefined = false;
			}
		}

		private void InitializeRatioSetup(ImageDocument imageDocument)
		{
			// Metadata decides the available channels first; the reference image is then set up
			// for the same document.
			this.InitializeRatioSetupWithMetadata(imageDocument);
			this.RatioOptions.InitializeRatioReferenceImage(imageDocument);
		}

		private void InitializeRatioSetupWithMetadata(ImageDocument imageDocument)
		{
			if (imageDocument == null)
			{
				return;
			}

			// An "Experiment" element in the metadata storage takes priority over deriving
			// channels from display settings.
			IXStorage experimentStorage = imageDocument.Metadata.Storage.GetElement("Experiment");

			if (experimentStorage != null)
			{
				this.InitializeRatioSetupWithExperimentSetting(experimentStorage);
			}

			// If no Ratio Options are found, try to initialize all Channels
			if (this.RatioOptions.AvailableChannels.Count == 0)
			{
				this.InitializeRatioSetupDefaultSetting(imageDocument);
			}
		}

		private void InitializeRatioSetupWithExperimentSetting(IXStorage experimentStorage)
		{
			// Goes through the RatioOptions setter, so the new options get this view as owner and
			// its property-change handler; the previous options are unsubscribed.
			this.RatioOptions = new RatioOptionsViewModel();

			HardwareExperiment hardwareExperiment = new HardwareExperiment();
			hardwareExperiment.LoadFromXml(experimentStorage);

			AcquisitionBlock phAcquisitionBlock = null;
			// Only the first acquisition block is used; if there is none, the experiment's current
			// block stays unchanged.
			foreach (ExperimentBlockBase experimentBlock in hardwareExperiment.ExperimentBlocks)
			{
				if (experimentBlock is AcquisitionBlock)
				{
					phAcquisitionBlock = (AcquisitionBlock)experimentBlock;
					break;
				}
			}

			if (phAcquisitionBlock != null)
			{
				hardwareExperiment.CurrentExperimentBlock = phAcquisitionBlock;
			}

			// Set the Experiment
			this.ratioOptions.HardwareExperiment = hardwareExperiment;
		}

		/// <summary>
		/// Builds one channel setup per display channel, with name and pseudo color, and collects
		/// ROI elements to use for the ratio.
		/// </summary>
		private void InitializeRatioSetupDefaultSetting(ImageDocument imageDocument)
		{
			if (imageDocument == null)
			{
				return;
			}

			// Create channel setups from the channels of the display setting
			if (imageDocument.Metadata.HasDisplaySetting)
			{
				// Cleared only when the document has display settings, so a document without them
				// keeps whatever channels the options held.
				this.RatioOptions.AvailableChannels.Clear();
				foreach (ChannelSetting channel in imageDocument.Metadata.DisplaySetting.Channels)
				{
					ChannelSetup channelSetup = new ChannelSetup();
					channelSetup.Name = channel.Name;
					channelSetup.PseudoColor = channel.Color;
					this.RatioOptions.AvailableChannels.Add(channelSetup);
				}
			}

			if (imageDocument.Metadata.HasLayers)
			{
				this.RatioOptions.PhysiologyRoiElements.Clear();

				// for background region first, for measure region as fallback
				List<GraphicElement> graphicElements = null;
				// Elements from background layers are preferred; measure layers are only searched
				// when background layers exist but contain no elements.
				GraphicLayerCollection graphicLayerCollection = imageDocument.Metadata.Layers.FindLayers(PhysiologyHelper.BackgroundLayerUsage);
				if (graphicLayerCollection != null)
				{
					graphicElements = graphicLayerCollection.GetAllElements();
					if (graphicElements == null || graphicElements.Count == 0)
					{
						graphicLayerCollection = imageDocument.Metadata.Layers.FindLayers(PhysiologyHelper.MeasureLayerUsage);
						if (graphicLayerCollection != null)
						{
							graphicElements = graphicLayerCollection.GetAllElements();
						}
					}
				}

				// Elements are added in the order GetAllElements returns them.
				if (graphicElements != null)
				{
					foreach (GraphicElement graphicElement in graphicElements)
					{
						this.RatioOptions.PhysiologyRoiElements.Add(graphicElement);
					}
				}

			}
		}
		#endregion

		private void HandleImageSaving(ImageDocument oldImageDocument, ImageDocument newImageDocument)
		{
			if (oldImageDocument != null)
			{
				oldImageDocument.Saving -= this.OnImageDocumentSaving;
			}

			if (newImageDocument != null)
			{
				// Removing before adding keeps one handler even if the same document is assigned
				// twice.
				newImageDocument.Saving -= this.OnImageDocumentSaving;
				newImageDocument.Saving += this.OnImageDocumentSaving;
			}
		}

		/// <summary>
		/// Runs before the document is saved, syncing ratio option state and writing a recalculated
		/// ratio experiment into the document metadata.
		/// </summary>
		private void OnImageDocumentSaving(object sender, DocumentSaveEventArgs e)
		{
			ImageDocument imageDocument = sender as ImageDocument;
			this.RatioOptions.IsExperimentRunning = ExperimentHelper.IsExperimentRunning(imageDocument);
			// Ratio options stay editable only while no experiment is running on the document
			// being saved.
			this.RatioOptions.IsRatioOptionEnabled = this.RatioOptions.IsExperimentRunning == false;
			this.RatioOptions.RaisePropertyChanged("IsRatioOptionEnabled");

			// Update the hardware experiment when the ratio was recalculated
			if (imageDocument != null && this.RatioOptions.IsRatioRecalculated == true && this.RatioOptions.HardwareExperiment != null)
			{
				IXStorage hardwareExperimentStorage = imageDocument.Metadata.Storage.GetElement("Experiment");
				if (hardwareExperimentStorage == null)
				{
					imageDocument.Metadata.Storage.SaveElementData("Experiment", this.RatioOptions.HardwareExperiment);
				}
				else
				{
					XElement experimentSettingRoot = hardwareExperimentStorage.StorageElement as XElement;
					if (experimentSettingRoot != null)
					{
						// The old "Experiment" element is removed from its XML parent before the
						// new data is saved, so only one element of that name remains.
						experimentSettingRoot.Remove();
					}

					imageDocument.Metadata.Storage.SaveElementData("Experiment", this.RatioOptions.HardwareExperiment);
				}
			}
		}

		private void OnRatioOptionsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == @"RecalculateRatio")
			{
				// A recalculation request locks recalculation and ratio creation;
				// OnImageSplitChannelViewModelPropertyChanged releases them when the split viewer
				// reports the end.
				this.PhysiologyMeasurementViewModel.IsRecalculationEnabled = false;
				IsRatioCreationEnabled = false;

				// Creates the ratio chart and ratio image viewer on first use.
				bool canUseOldViews = true;
				if (this.DataSplitDisplayViewModel.RatioChartViewModel == null)
				{
					this.DataSplitDisplayViewModel.CreateRatioChartViewModel();
					canUseOldViews = false;
				}
				if (this.ImageSplitChannelViewModel.RatioImageViewer == null)
				{
					this.ImageSplitChannelViewModel.CreateRatioImageView();
					canUseOldViews = false;
				}

				if (!canUseOldViews)
				{
					// Re-raising ViewMode after a view was created lets the layout pick up the new
					// views even though the mode itself didn't change.
					this.OnPropertyChanged(@"ViewMode");
				}
			}
		}

		private void OnLicensorPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case @"IsEnabledPhysiology":
					// A license change at run time resets the views without checking their current
					// state.
					this.ResetViewsWithPhysiologyLicense(false);
					break;
			}
		}

		/// <summary>
		/// Turns the ratio chart, timeline and ratio image views on or off to match the physiology
		/// license, then raises every license-dependent property.
		/// </summary>
		private void ResetViewsWithPhysiologyLicense(bool checkCurrentState = false)
		{
			this.DataSplitDisplayViewModel.EnableRatioChartView(ZENLicensor.Instance.IsEnabledPhysiology);
			this.DataSplitDisplayViewModel.EnableTimeLineView(ZENLicensor.Instance.IsEnabledPhysiology, checkCurrentState);
			this.ImageSplitChannelViewModel.EnableRatioImageView();

			this.OnPropertyChanged(@"IsRatioOptionsVisible");
			this.OnPropertyChanged(@"IsRatioCreationEnabled");
			this.OnPropertyChanged(@"IsRatioCreationAllowed");
			// Raised even though the mode is unchanged, so bindings rebuild the layout around
			// views that may have been enabled or disabled.
			this.OnPropertyChanged(@"ViewMode");

			// The active viewer is chosen again because the set of available views may have
			// changed.
			this.ImageSplitChannelViewModel.SetActiveImageViewerBasedOnViewMode(this.viewMode);
		}

		private void OnImageSplitChannelViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Counterpart of the RecalculateRatio handling: re-enables ratio options,
			// recalculation and ratio creation.
			if (e.PropertyName == "RatioRecalculationFinished")
			{
				this.RatioOptions.IsRatioOptionEnabled = true;
				this.PhysiologyMeasurementViewModel.IsRecalculationEnabled = true;
				IsRatioCreationEnabled = true;
			}
		}

		#endregion
	}
}
