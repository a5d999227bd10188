/*
 * Keeps each region of interest in two places: as a clone in subsetMetadataNodes, grouped under
 * metadata nodes whose bounds give a first time point and a span, and as a clone in the image's
 * measure or background layer for the current time point. The two copies are linked only by
 * UniqueName. Edits arrive through weak collection and property listeners, pass through
 * OnElementsCollectionChanged or OnOverlayPropertyChanged into the Handle* methods, update the
 * stored nodes, then call MakeMeasurementAsync with a time range clipped to the image end.
 * Deletions are soft: names go into invalidRois, a list shared by reference with every measurement
 * storage, and are purged only when the document saves. InitializeRois must run for each new image
 * first, because it picks the online or offline operator, sets subsetMetadataNodes and creates the
 * storages the other members read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Processing.ViewModels
{
	/// <summary>
	/// Receives collection events through ICollectionChangedHandler and property events through the
	/// base class override. Both kinds of event are routed by sender type, so one instance can
	/// observe views, overlays, layers, elements, the split display and the ratio setup together.
	/// </summary>
	public class PhysiologyMeasurementViewModel : ExtendedViewModelBase, ICollectionChangedHandler
	{
		/// <summary>
		/// Raised with Select, Change or Remove, the affected elements (or null for global
		/// changes), the current start time point, and a tag such as "TimePoint", "Stroke",
		/// "DisplayId" or "SelectedFeatureName" that tells listeners what changed.
		/// </summary>
		public event EventHandler<GraphicElementsChangedEventArgs> RoisChanged;

		private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(PhysiologyMeasurementViewModel));
		/// <summary>
		/// Created on first use by StartListening. It holds this instance weakly, so observed
		/// collections do not keep the view model alive, and it calls back into
		/// OnObservedObjectCollectionChanged.
		/// </summary>
		private WeakCollectionChangedEventListener collectionListener;
		/// <summary>
		/// Held weakly so a closed view's overlay can be collected. ActiveOverlay then reads as
		/// null, and every caller here checks for that.
		/// </summary>
		private WeakReference overlayReference;
		private string[] featureNames;
		/// <summary>
		/// Created only when an experiment is running or the image was reopened after one. It
		/// shares the invalidRois list by reference, so soft deletions are visible to it without
		/// copying.
		/// </summary>
		private SubsetRoisStorage subsetRoisStorage;
		private ChannelRoisMeasurementsStorage timeSeriesMeasurementsStorage;
		/// <summary>
		/// The stored ROI copies, one metadata node per time range. A node whose bounds start at
		/// T=20 holds the ROIs as they look from time point 20 onward. Depending on the path
		/// through InitializeRois, this may be the same collection object as the document's
		/// metadata nodes.
		/// </summary>
		private ImageMetadataNodeCollection subsetMetadataNodes = new ImageMetadataNodeCollection();
		/// <summary>
		/// Snapshot taken by BackupAllRois when the view deactivates. EvaluateExternalRoisChange
		/// diffs against it, and IsBackgroundElement also searches it.
		/// </summary>
		private ImageMetadataNodeCollection backupMetadataNodes;
		/// <summary>
		/// Its Size is written into new node bounds as the T span. HandleChangedElements compares a
		/// node's SizeT with it to decide whether a split node keeps that span or is cut to the old
		/// node's end.
		/// </summary>
		private ImageDimensionRange initialTimeRange = new ImageDimensionRange(ImageDimension.T, 0, 1073741823);
		private PhysiologyMeasurementOperator physiologyMeasurementOperator;
		private DispatcherTimer updateSelectionTimer;
		/// <summary>
		/// Bounds of the image accessor currently shown. StartT here is the time point every new or
		/// changed ROI is anchored to, and it is the time reported in RoisChanged.
		/// </summary>
		private SubsetBounds currentImageAccessorBounds = new SubsetBounds();
		/// <summary>
		/// Cleared while SetRoisWithSubsetLayers rebuilds an image layer. While it is false, the
		/// adds that the rebuild raises are neither backed up nor measured as new ROIs.
		/// </summary>
		private bool isActiveRoisCollectionFree = true;
		/// <summary>
		/// Set from the image when it is loaded. While it is true, feature and background changes
		/// skip their display refresh, and CreateMeasurementsStorage deletes the storage file after
		/// loading it.
		/// </summary>
		private bool isImageReopenedAfterExperiment;
		/// <summary>
		/// Unique names of ROIs the user removed. The same list instance is handed to
		/// subsetRoisStorage and to three measurement storages, so it must be mutated in place and
		/// never replaced.
		/// </summary>
		private List<string> invalidRois = new List<string>();
		private bool followAcquisition = true;
		private string backgroundValueText;
		private bool isBackgroundImageDefined;
		private bool isRecalculationEnabled;
		private bool isBackgroundRoiDefined;
		private RatioSetup ratioSetup;
		/// <summary>
		/// Debounce timer for geometry edits in continuous mode. A new one is created whenever the
		/// previous one has stopped.
		/// </summary>
		private DispatcherTimer elementTimer;
		/// <summary>
		/// Batch of ROIs whose geometry changed since the debounce timer started. It is cleared
		/// when a new timer starts and read when the timer ticks.
		/// </summary>
		private GraphicElementCollection changedElements = new GraphicElementCollection();
		private bool isContinuousMode;

		/// <summary>
		/// Lazily creates an online operator, so reads before InitializeRois still get a usable
		/// object. InitializeRois later replaces it with an online or offline operator, depending
		/// on whether an experiment is running.
		/// </summary>
		public PhysiologyMeasurementOperator PhysiologyMeasurementOperator
		{
			get
			{
				if (physiologyMeasurementOperator == null)
				{
					physiologyMeasurementOperator =
						new OnlinePhysiologyMeasurementOperator(true);
				}

				return physiologyMeasurementOperator;
			}

			private set
			{
				physiologyMeasurementOperator = value;
				// Each new operator starts with the Mean feature selected. This goes through the
				// SelectedFeatureName setter, so listeners are notified too.
				InitializeMeasurementOperator();
			}
		}

		/// <summary>
		/// Defaults to every MeasurementFeatureMode name. SetMeasurementFeatures passes this list
		/// to the feature selector for each new ROI.
		/// </summary>
		public string[] FeatureNames
		{
			get
			{
				if (featureNames == null)
				{
					featureNames =
						Enum.GetNames(typeof (MeasurementFeatureMode));
				}

				return featureNames;
			}
			set { featureNames = value; }
		}

		public LayersViewModel ActiveOverlay
		{
			get
			{
				if (overlayReference == null)
				{
					return null;
				}

				return (overlayReference.Target as LayersViewModel);
			}
			set
			{
				// Replaces the weak reference only when the target differs. Setting null stores a
				// reference to null, which reads back as null.
				if (ActiveOverlay != value)
				{
					overlayReference = new WeakReference(value);
				}
			}
		}

		public bool FollowAcquisition
		{
			get { return followAcquisition; }
			// Turning following on during a running experiment jumps the ROI layers to the
			// experiment's current time point. Turning it off leaves the layers where they are.
			// OnCurrentImageAccessorChanged rebuilds layers only while following is off or no
			// experiment runs.
			set
			{
				if (followAcquisition != value)
				{
					followAcquisition = value;
					if (followAcquisition)
					{
						if (PhysiologyMeasurementOperator.ImageData != null &&
							ExperimentHelper.IsExperimentRunning(PhysiologyMeasurementOperator.ImageData))
						{
							// The image bounds are cloned before StartT is changed, so the
							// operator's image bounds are left untouched.
							var bounds = PhysiologyMeasurementOperator.ImageData.Bounds.Clone();
							bounds.StartT = ExperimentManager.Instance.TimeSeriesCurrent;
							SetRoisWithSubsetLayers(PhysiologyMeasurementOperator.ImageData,
							                        bounds);
						}
					}

					OnPropertyChanged("FollowAcquisition");
				}
			}
		}

		public MeasurementFeatureMode SelectedFeatureName
		{
			// Stored in the operator's MeasurementData rather than here, so a new operator brings
			// its own value.
			get { return PhysiologyMeasurementOperator.MeasurementData.SelectedFeatureName; }
			set
			{
				if (SelectedFeatureName != value)
				{
					PhysiologyMeasurementOperator.MeasurementData.SelectedFeatureName = value;
					OnSelectedFeatureNameChanged();
					OnPropertyChanged("SelectedFeatureName");
				}
			}
		}

		public PhysiologyCorrectionMode BackgroundCorrectionMode
		{
			get { return PhysiologyMeasurementOperator.MeasurementData.BackgroundCorrectionMode; }
			set
			{
				if (BackgroundCorrectionMode != value)
				{
					PhysiologyMeasurementOperator.MeasurementData.BackgroundCorrectionMode =
						value;
					// Raises RoisChanged and refreshes the display, unless the image was reopened
					// after an experiment.
					OnBackgroundCorrectionChanged();
					OnPropertyChanged("BackgroundCorrectionMode");
				}
			}
		}

		public double BackgroundValue
		{
			get { return PhysiologyMeasurementOperator.MeasurementData.BackgroundValue; }
			set
			{
				// A change is accepted only when the values differ by more than double.Epsilon.
				// Assigning the same number again raises nothing.
				if (Math.Abs(BackgroundValue - value) > double.Epsilon)
				{
					PhysiologyMeasurementOperator.MeasurementData.BackgroundValue = value;
					OnBackgroundCorrectionChanged();
					OnPropertyChanged("BackgroundValue");
				}
			}
		}

		public string BackgroundValueText
		{
			get { return backgroundValueText; }
			// The text is kept even when it does not parse. BackgroundValue changes only on a
			// successful parse: "12.5" sets 12.5, while "abc" leaves the previous value. The text
			// comparison ignores case.
			set
			{
				if (!String.Equals(backgroundValueText, value, StringComparison.OrdinalIgnoreCase))
				{
					backgroundValueText = value;
					double backgroundValue;
					// double.TryParse here uses the current culture's number format.
					if (double.TryParse(value, out backgroundValue))
					{
						BackgroundValue = backgroundValue;
					}
				}
			}
		}

		public bool IsBackgroundImageDefined
		{
			get { return isBackgroundImageDefined; }
			set
			{
				if (isBackgroundImageDefined != value)
				{
					isBackgroundImageDefined = value;
					OnPropertyChanged("IsBackgroundImageDefined");
				}
			}
		}

		public bool IsRecalculationEnabled
		{
			get { return isRecalculationEnabled; }
			set
			{
				if (isRecalculationEnabled != value)
				{
					isRecalculationEnabled = value;
					OnPropertyChanged("IsRecalculationEnabled");
				}
			}
		}

		public bool IsBackgroundRoiDefined
		{
			get { return isBackgroundRoiDefined; }
			set
			{
				if (isBackgroundRoiDefined != value)
				{
					isBackgroundRoiDefined = value;
					OnPropertyChanged("IsBackgroundRoiDefined");
				}
			}
		}

		public RatioSetup RatioSetup
		{
			get { return ratioSetup; }
			// Detaches from the old setup before attaching to the new one, so only the current
			// setup's SelectedBackgroundCorrection changes reach OnRatioSetupPropertyChanged. The
			// correction mode is mapped once right away.
			set
			{
				if (ratioSetup != value)
				{
					StopListening(ratioSetup);
					ratioSetup = value;
					OnRatioSetupChanged();
					StartListening(ratioSetup);
				}
			}
		}

		/// <summary>
		/// When true, geometry changes are batched and re-measured while a ROI is being moved. When
		/// false, geometry edits are handled only through the overlay's ChangedElements
		/// notification.
		/// </summary>
		public bool IsContinuousMode
		{
			get { return isContinuousMode; }
			set { isContinuousMode = value; }
		}

		public void InitializeMeasurement(ImageDocument imageDocument)
		{
			if (imageDocument == null)
			{
				return;
			}

			// Display ids are renumbered before stored data is read, so measurements loaded
			// afterwards can find current ROI numbers.
			ResetRoisDisplayIds();
			// After a reopened experiment, only the extra data is read and the flag is cleared, so
			// later feature and background changes refresh normally. For a finished image, event
			// markers are read as well. While an experiment runs, nothing is loaded here.
			if (isImageReopenedAfterExperiment)
			{
				PhysiologyMeasurementOperator.GetExtraDataFromImage(imageDocument);
				PhysiologyMeasurementOperator.UpdateMesurementDisplayInIdle();
				isImageReopenedAfterExperiment = false;
			}
			else if (!ExperimentHelper.IsExperimentRunning(imageDocument))
			{
				PhysiologyMeasurementOperator.GetExtraDataFromImage(imageDocument);
				PhysiologyMeasurementOperator.GetEventsMarkers(imageDocument);
				PhysiologyMeasurementOperator.UpdateMesurementDisplayInIdle();
			}
		}

		/// <summary>
		/// Returns false when no background ROI is stored in any subset node, whatever its time
		/// range. Otherwise it starts measuring those ROIs over the whole image time range. The
		/// callback then sets IsBackgroundRoiDefined and refreshes the display.
		/// </summary>
		public bool InitializeBackgroundMeasurement(ImageDocument imageDocument)
		{
			var bgRois = PhysiologyHelper.GetBackgroundElementsFrom(
				PhysiologyHelper.GetSubsetLayers(subsetMetadataNodes, PhysiologyHelper.BackgroundLayerUsage));
			if (bgRois == null || bgRois.Count == 0)
			{
				return false;
			}

			// The range's third argument is a size, not an end. An image with StartT 5 and SizeT
			// 100 gives time points 5 to 104.
			var timeRange = new ImageDimensionRange(ImageDimension.T,
			                                        imageDocument.Bounds.StartT,
			                                        imageDocument.Bounds.SizeT);
			PhysiologyMeasurementOperator.MakeMeasurementAsync(bgRois, timeRange, CallbackOfflineMeaurement);
			return true;
		}

		/// <summary>
		/// Subscribes to the view, its overlay, the overlay's layer collection, and every measure
		/// and background layer with its elements. The overlay is also remembered as ActiveOverlay.
		/// </summary>
		public void RegisterPropertyChangedEvents(ImageViewModel view)
		{
			if (view == null)
			{
				return;
			}

			StartListening(view);
			if (view.Overlay != null)
			{
				StartListening(view.Overlay);
				StartListening(view.Overlay.Layers);
				RegisterPropertyChangedEvents(GetMeasureLayersFrom(view.Overlay));
				ActiveOverlay = view.Overlay;
			}
		}

		/// <summary>
		/// Mirrors RegisterPropertyChangedEvents. It also clears ActiveOverlay, so selection
		/// syncing stops until the view is registered again.
		/// </summary>
		public void UnregisterPropertyChangedEvents(ImageViewModel view)
		{
			if (view == null)
			{
				return;
			}

			StopListening(view);
			if (view.Overlay != null)
			{
				StopListening(view.Overlay);
				StopListening(view.Overlay.Layers);
				UnregisterPropertyChangedEvents(GetMeasureLayersFrom(view.Overlay));
				ActiveOverlay = null;
			}
		}

		public void RegisterPropertyChangedEvents(DataSplitDisplayViewModel dataSplitDisplayViewModel)
		{
			StartListening(dataSplitDisplayViewModel);
		}

		public void UnregisterPropertyChangedEvents(DataSplitDisplayViewModel dataSplitDisplayViewModel)
		{
			StopListening(dataSplitDisplayViewModel);
		}

		/// <summary>
		/// Picks the storage model and operator for the image, then builds the image layers for the
		/// current time point. The accessor bounds are stored first, because SetRoisInActiveLayer
		/// at the end reads them.
		/// </summary>
		public void InitializeRois(ImageDocument imageDocument, SubsetBounds currentImageAccessorBounds)
		{
			if (imageDocument == null)
			{
				return;
			}

			var isImageReopenAfterExperiment = PhysiologyHelper.IsImageReopenedAfterExperiment(imageDocument);
			this.currentImageAccessorBounds = currentImageAccessorBounds;
			// While an experiment runs, recalculation is disabled, and ROIs are kept in a fresh
			// subset storage seeded from the image's current layers.
			if (ExperimentHelper.IsExperimentRunning(imageDocument))
			{
				IsRecalculationEnabled = false;
				subsetRoisStorage = PhysiologyMeasurementOperator.PhysiologyMeasurementStorage.
				                                                  CreateSubsetRoisStorage(
				                                                                          imageDocument,
				                                                                          PhysiologyHelper
				                                                                          	.PrefixSubsetRois,
				                                                                          PhysiologyMeasurementOperator
				                                                                          	.PhysiologyMeasurementStorage.
				                                                                          	PersistencePath);
				subsetRoisStorage.InvalidRois = invalidRois;
				subsetMetadataNodes = subsetRoisStorage.ImageMetadataNodes;
				// The storage's node collection is emptied and then refilled by
				// InitializeSubsetLayers. It is also kept as subsetMetadataNodes, so both names
				// refer to the same collection.
				subsetMetadataNodes.Clear();
				InitializeSubsetLayers(imageDocument);
				// Assigning through the property resets the selected feature to Mean. The new
				// operator then receives the same subset storage.
				PhysiologyMeasurementOperator = new OnlinePhysiologyMeasurementOperator(true);
				PhysiologyMeasurementOperator.PhysiologyMeasurementStorage.SubsetRoisStorage = subsetRoisStorage;
			}
			else
			{
				IsRecalculationEnabled = true;
				subsetRoisStorage = null;

				// For an image reopened after an experiment, or the file the experiment is
				// writing, the stored nodes are copied into the document's metadata. A node whose
				// bounds are already present is skipped. The live measure and background layers
				// are then dropped from the document, because they are rebuilt from the nodes.
				if (isImageReopenAfterExperiment ||
				    (imageDocument.FileInfo != null &&
				     string.Equals(ExperimentManager.Instance.FullImageName, imageDocument.FileInfo.FullName, StringComparison.Ordinal)))
				{
					subsetRoisStorage = PhysiologyMeasurementOperator.PhysiologyMeasurementStorage.
					                                                  CreateSubsetRoisStorage(
					                                                                          imageDocument,
					                                                                          PhysiologyHelper
					                                                                          	.PrefixSubsetRois,
					                                                                          PhysiologyMeasurementOperator
					                                                                          	.PhysiologyMeasurementStorage.
					                                                                          	PersistencePath);
					subsetRoisStorage.InvalidRois = invalidRois;
					foreach (ImageMetadataNode node in subsetRoisStorage.ImageMetadataNodes)
					{
						if (!imageDocument.Metadata.MetadataNodes.Contains(node.Bounds))
						{
							imageDocument.Metadata.MetadataNodes.Add(node);
						}
					}
					RemoveMeasureLayerFromDocument(imageDocument);
					imageDocument.IsMetadataModified = true;
				}
				// From here on, subsetMetadataNodes is the document's own node collection, so
				// edits to stored ROIs change the document metadata directly.
				subsetMetadataNodes = imageDocument.Metadata.MetadataNodes;
				PhysiologyMeasurementOperator = new OfflineAsyncPhysiologyMeasurementOperator();
				// A physiology setup image instead gets a single node that covers the whole image
				// and holds clones of its current background and measure layers.
				if (ExperimentHelper.IsUsedForPhysiologySetup(imageDocument))
				{
					InitializeSetupRois(imageDocument);
				}
			}

			// The storage must know the image before CreateMeasurementsStorage runs. When the
			// saved storage path no longer exists, that method reads the image's directory from
			// here.
			PhysiologyMeasurementOperator.PhysiologyMeasurementStorage.ImageData = imageDocument;
			CreateMeasurementsStorage(imageDocument);
			PhysiologyMeasurementOperator.SubsetMetadataNodes = subsetMetadataNodes;
			PhysiologyMeasurementOperator.ImageData = imageDocument;
			SetRoisInActiveLayer(imageDocument);
		}

		public void SetBackgroundImage(ImageDocument backgroundImage)
		{
			PhysiologyMeasurementOperator.BackgroundImage = backgroundImage;
		}

		public void SetRatioReferenceImage(ImageDocument ratioReferenceImage)
		{
			PhysiologyMeasurementOperator.RatioReferenceImage = ratioReferenceImage;
		}

		/// <summary>
		/// Requires subsetRoisStorage to have been created by InitializeRois. Every stored node is
		/// appended to the document as it is.
		/// </summary>
		public void SaveRoisInMetadata(ImageDocument imageDocument)
		{
			if (imageDocument == null ||
			    subsetRoisStorage.ImageMetadataNodes == null ||
			    subsetRoisStorage.ImageMetadataNodes.Count < 1)
			{
				return;
			}

			foreach (var metadataNode in subsetRoisStorage.ImageMetadataNodes)
			{
				imageDocument.Metadata.MetadataNodes.Add(metadataNode);
			}
		}

		/// <summary>
		/// 1. set rois from one subsetlayers with usage of "MeasureRoi"
		/// 2. set rois from one subsetlayers with usage of "Background"
		/// </summary>
		public void SetRoisWithSubsetLayers(ImageDocument imageDocument, SubsetBounds subsetBounds)
		{
			// With a null image nothing happens. After both layers are rebuilt, UpdateSelectedRois
			// reselects the new clones that share names with the overlay's current selection.
			if (imageDocument == null)
				return;

			SetRoisWithSubsetLayers(imageDocument, PhysiologyHelper.MeasureLayerUsage,
			                        subsetBounds);
			SetRoisWithSubsetLayers(imageDocument, PhysiologyHelper.BackgroundLayerUsage,
			                        subsetBounds);

			UpdateSelectedRois(imageDocument);
		}

		public void SyncSelectedChartsWithRois(IEnumerable<string> selectedDataSeriesKeys)
		{
			// Chart series keys are matched against ROI unique names by substring, in
			// SyncSelectedDatasWithRois.
			SyncSelectedDatasWithRois(selectedDataSeriesKeys);
		}

		public void SyncSelectedTableItemsWithRois(IList<string> selectedColumns)
		{
			SyncSelectedDatasWithRois(selectedColumns);
		}

		public void SyncSelectedTableItemsWithViewAspect(IList<int> selectedRows)
		{
			// The overlay, a non-empty selection and an image are all required. Otherwise the
			// view's time point is left alone.
			if (ActiveOverlay == null || selectedRows == null || selectedRows.Count == 0 || PhysiologyMeasurementOperator.ImageData == null)
			{
				return;
			}

			// Only the last selected row counts. A row number is taken as a time point, so with
			// StartT 0 and SizeT 100, row 42 moves the view to T=42, and row 100 is ignored.
			var selectedRow = selectedRows[selectedRows.Count - 1];

			var bounds = PhysiologyMeasurementOperator.ImageData.Bounds;
			if (selectedRow >= bounds.StartT && selectedRow < bounds.StartT + bounds.SizeT)
			{
				ActiveOverlay.View.ViewAspect.T = selectedRow;
			}
		}

		public void SyncSelectedRoisWithChartTables()
		{
			// Reads ActiveOverlay without a null check, so it expects a registered overlay
			// whenever handlers are attached.
			if (RoisChanged != null)
			{
				RoisChanged(this,
				            new GraphicElementsChangedEventArgs(GraphicElementsChangedAction.Select,
				                                                ActiveOverlay.SelectedElements,
				                                                currentImageAccessorBounds.StartT,
				                                                String.Empty));
			}
		}

		/// <summary>
		/// ResetRoisDisplayIds for measurement layer and background layer
		/// </summary>
		public void ResetRoisDisplayIds()
		{
			// Background ROIs are numbered separately from measure ROIs, each group starting at 1.
			ResetRoisDisplayIds(PhysiologyHelper.MeasureLayerUsage);
			ResetRoisDisplayIds(PhysiologyHelper.BackgroundLayerUsage);
		}

		public List<string> GetValidRoisDisplayNames()
		{
			// Grouping by unique name gives one entry per ROI even when several time-range copies
			// exist. Each entry yields one display name built from its DisplayId.
			var rois = PhysiologyHelper.GroupRoisInUniqueName(GetValidRois());
			if (rois != null)
			{
				var roiNames = new List<String>();
				foreach (var roi in rois)
				{
					roiNames.Add(PhysiologyHelper.GetRoiDisplayNameFromId(roi.DisplayId));
				}

				return roiNames;
			}

			return null;
		}

		/// <summary>
		/// Listeners are removed first, so the snapshot and the measurability change raise no
		/// handler calls. Soft-deleted ROIs are then purged from the stored nodes, because the
		/// snapshot already holds what EvaluateExternalRoisChange needs.
		/// </summary>
		public void PrepareViewDeactivation(ImageViewModel view)
		{
			UnregisterPropertyChangedEvents(view);
			BackupAllRois();
			SetRoisMeasurable(false);
			PhysiologyHelper.RemoveInvalidRois(invalidRois, subsetMetadataNodes);
		}

		public void PrepareViewActivation(ImageViewModel view)
		{
			// Unregistering first keeps repeated activations from stacking duplicate
			// subscriptions. Changes made elsewhere while the view was inactive are then applied
			// before the layers are rebuilt for the current time point.
			UnregisterPropertyChangedEvents(view);
			RegisterPropertyChangedEvents(view);
			SetRoisMeasurable(true);
			EvaluateExternalRoisChange();
			SetRoisInActiveLayer(PhysiologyMeasurementOperator.ImageData);
		}

		public void OnViewControlLoaded()
		{
			EvaluateExternalRoisChange();
		}

		public void OnImageDataChanged(ImageDocument oldImage, ImageDocument newImage, SubsetBounds currentImageAccessorBounds)
		{
			if (oldImage != null)
			{
				oldImage.Saving -= OnImageDocumentSaving;
				oldImage.Closing -= OnImageDocumentClosing;
			}

			if (newImage == null)
			{
				return;
			}

			// Removing before adding leaves exactly one subscription, even when the same image is
			// passed twice.
			newImage.Closing -= OnImageDocumentClosing;
			newImage.Saving -= OnImageDocumentSaving;
			newImage.Saving += OnImageDocumentSaving;
			newImage.Closing += OnImageDocumentClosing;

			// The flag must be set before InitializeRois. CreateMeasurementsStorage reads it to
			// decide whether to delete the storage file it loads.
			isImageReopenedAfterExperiment = PhysiologyHelper.IsImageReopenedAfterExperiment(newImage);
			InitializeRois(newImage, currentImageAccessorBounds);
		}

		public void OnDataSplitDisplayViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var dataSplitDisplayViewModel = (sender as DataSplitDisplayViewModel);
			if (dataSplitDisplayViewModel == null)
			{
				return;
			}
			switch (e.PropertyName)
			{
				// Each case copies one setting from the split display view into this view model or
				// the measurement data. Other property names are ignored.
				case "FollowAcquisition":
					FollowAcquisition = dataSplitDisplayViewModel.FollowAcquisition;
					break;
				case "SelectedTableRows":
					SyncSelectedTableItemsWithViewAspect(dataSplitDisplayViewModel.SelectedTableRows);
					break;
				case "SelectedTableColumns":
					SyncSelectedTableItemsWithRois(dataSplitDisplayViewModel.SelectedTableColumns);
					break;
				case "XAxisUnit":
					PhysiologyMeasurementOperator.MeasurementData.XAxisUnit =
						dataSplitDisplayViewModel.ChartSettingsViewModel.XAxisUnit;
					break;
			}
		}

		/// <summary>
		/// Gathers ROIs of one usage from both the stored nodes and the overlay's layers, then
		/// drops soft-deleted names. The result can hold several elements with the same unique
		/// name.
		/// </summary>
		public List<GraphicElement> GetValidRois(string layerUsage)
		{
			var layers = GetAllMeasureLayers(layerUsage);
			if (layers != null)
			{
				var rois = new List<GraphicElement>();
				foreach (var layer in layers)
				{
					int elementsCount = layer.Elements.Count;
					for (int elementIndex = 0; elementIndex < elementsCount; elementIndex++)
					{
						rois.Add(layer.Elements[elementIndex]);
					}
				}

				return GetValidRois(rois);
			}

			return null;
		}

		#region Measurements

		/// <summary>
		/// Create and initializ measurements storage
		/// </summary>
		public void CreateMeasurementsStorage(ImageDocument imageDocument)
		{
			// Builds seven storages, keyed by a prefix plus a measurement source. Each key is
			// recorded in the image's custom attributes and filled from one shared storage file.
			var section = new TimingSection(this,
				System.Diagnostics.TraceLevel.Verbose,
				"CreateMeasurementsStorage");
			
			var attributeDictionary = new Dictionary<string, IXPersistable>();
			timeSeriesMeasurementsStorage =
				new ChannelRoisMeasurementsStorage(PhysiologyHelper.PrefixTimeSeriesMeasurement +
				                                   PhysiologyMeasurementSource.Subset);
			// The time-series, background-image and reference-image storages all share the
			// invalidRois list instance, so measurements of removed ROIs can be skipped without
			// copying the list.
			timeSeriesMeasurementsStorage.InvalidRois = invalidRois;
			PhysiologyMeasurementOperator.MeasurementData.TimeSeriesMeasurementsStorage =
				timeSeriesMeasurementsStorage;
			PhysiologyMeasurementOperator.MeasurementData.ExtraFeatureMeasurementsStorage =
				new FeatureMeasurementsStorage(PhysiologyHelper.PrefixExtraMeasurement +
				                               PhysiologyMeasurementSource.Subset);
			PhysiologyMeasurementOperator.MeasurementData.EventMarkersStorage =
				new CustomEventMarkersStorage(PhysiologyHelper.PrefixEventMarkers);
			PhysiologyMeasurementOperator.MeasurementData.RatioMeasurementsStorage =
				new RoiFeaturesMeasurementsStorage(PhysiologyHelper.PrefixRatioMeasurements);
			// The acquisition time storage takes its directory from the current measurement data,
			// so that directory must be set before this call.
			PhysiologyMeasurementOperator.MeasurementData.AcquisitionTimeStorage =
				new AcquisitionTimeStorage(PhysiologyHelper.PrefixAcquisitionTime)
				{
					AcquisitionTimeDir = PhysiologyMeasurementOperator.MeasurementData.AcquisitionTimeDir
				};
			PhysiologyMeasurementOperator.MeasurementData.BackgroundImageMeasurementsStorage =
				new ChannelRoisMeasurementsStorage(PhysiologyHelper.PrefixTimeSeriesMeasurement +
				                                   PhysiologyMeasurementSource.BackgroundImage);
			PhysiologyMeasurementOperator.MeasurementData.BackgroundImageMeasurementsStorage.
			                              InvalidRois = invalidRois;
			PhysiologyMeasurementOperator.MeasurementData.ReferenceImageMeasurementsStorage =
				new ChannelRoisMeasurementsStorage(PhysiologyHelper.PrefixTimeSeriesMeasurement +
				                                   PhysiologyMeasurementSource.RatioReferenceImage);
			PhysiologyMeasurementOperator.MeasurementData.ReferenceImageMeasurementsStorage.
			                              InvalidRois = invalidRois;
			attributeDictionary[PhysiologyHelper.PrefixTimeSeriesMeasurement +
			                    PhysiologyMeasurementSource.Subset] = timeSeriesMeasurementsStorage;
			attributeDictionary[PhysiologyHelper.PrefixExtraMeasurement +
			                    PhysiologyMeasurementSource.Subset] =
				PhysiologyMeasurementOperator.MeasurementData.ExtraFeatureMeasurementsStorage;
			attributeDictionary[PhysiologyHelper.PrefixEventMarkers] =
				PhysiologyMeasurementOperator.MeasurementData.EventMarkersStorage;
			attributeDictionary[PhysiologyHelper.PrefixRatioMeasurements] =
				PhysiologyMeasurementOperator.MeasurementData.RatioMeasurementsStorage;
			attributeDictionary[PhysiologyHelper.PrefixAcquisitionTime] =
				PhysiologyMeasurementOperator.MeasurementData.AcquisitionTimeStorage;
			attributeDictionary[PhysiologyHelper.PrefixTimeSeriesMeasurement +
			                    PhysiologyMeasurementSource.BackgroundImage] =
				PhysiologyMeasurementOperator.MeasurementData.
				                              BackgroundImageMeasurementsStorage;
			attributeDictionary[PhysiologyHelper.PrefixTimeSeriesMeasurement +
			                    PhysiologyMeasurementSource.RatioReferenceImage] =
				PhysiologyMeasurementOperator.MeasurementData.ReferenceImageMeasurementsStorage;
			// Holds the file path named by keys already present in the image. It stays empty when
			// every key is new.
			var commonSDTFilePath = string.Empty;
			foreach (var key in attributeDictionary.Keys)
			{
				// A missing key is recorded with the current persistence path but does not count
				// toward the shared path. An image seen for the first time therefore loads
				// nothing.
				if (!imageDocument.Metadata.CustomAttributes.Contains(key))
				{
					imageDocument.Metadata.CustomAttributes[key] =
						PhysiologyMeasurementOperator.PhysiologyMeasurementStorage.PersistencePath;
				}
				else
				{
					var sdtFilePath = imageDocument.Metadata.CustomAttributes[key];
					// All existing keys must name one file. With two keys pointing to "a.sdt" and
					// "b.sdt", the second throws, and none of the storages are filled.
					if (!String.IsNullOrEmpty(commonSDTFilePath) && !String.Equals(sdtFilePath, commonSDTFilePath))
					{
						section.Stop();
						throw new ExportImageWriterException(
							"Inconsistant storage of the Physiology measurements!");
					}
					commonSDTFilePath = sdtFilePath;
				}
			}

			log.DebugFormat("Measurement Storage Path : {0}", commonSDTFilePath);
			LocalEventLog.Instance.Add(LocalEventType.Info,
			                           "Measurement Storage Path : " +
			                           commonSDTFilePath);
			if (string.IsNullOrEmpty(commonSDTFilePath))
			{
				section.Stop();
				return;
			}

			// If the recorded path is gone, the same file name is tried in the image's own folder,
			// so an image moved together with its storage file still loads.
			if (!File.Exists(commonSDTFilePath))
			{
				var sdtFileName = Path.GetFileName(commonSDTFilePath);
				var sdtFileDirectory =
					PhysiologyMeasurementOperator.PhysiologyMeasurementStorage.ImageData.FileInfo.
					                              DirectoryName;
				if (!string.IsNullOrEmpty(sdtFileName) && !string.IsNullOrEmpty(sdtFileDirectory))
				{
					commonSDTFilePath = Path.Combine(sdtFileDirectory, sdtFileName);
				}
			}

			if (!File.Exists(commonSDTFilePath))
			{
				section.Stop();
				return;
			}
			try
			{
				var storage = new XStorage();
				storage.Load(commonSDTFilePath);
				// Keys with no matching element in the file keep the empty storages created above.
				foreach (var key in attributeDictionary.Keys)
				{
					var xStorage = storage.GetElement(key);
					if (xStorage != null)
					{
						attributeDictionary[key].LoadFromXml(xStorage);
					}
				}

				// After an experiment image is reopened, the file is deleted once it has been
				// read. The data then lives only in memory until the next save.
				if (isImageReopenedAfterExperiment)
				{
					File.Delete(commonSDTFilePath);
				}
			}
			catch (Exception exception)
			{
				ExtendedMessageBox.Show(exception.Message);
			}

			section.Stop();
		}
		
		/// <summary>
		/// Rebuilding the layers is skipped while following a running acquisition. In that state,
		/// the FollowAcquisition setter controls the shown time point. RoisChanged with "TimePoint"
		/// is raised in either case, so charts can move their cursor.
		/// </summary>
		public void OnCurrentImageAccessorChanged(ImageAccessor currentImageAccessor)
		{
			if (currentImageAccessor != null)
			{
				var imageDocument = currentImageAccessor.Container as ImageDocument;
				// Cloned so that later changes to the accessor do not shift the time point new
				// ROIs are anchored to.
				currentImageAccessorBounds = currentImageAccessor.Bounds.Clone();
				if (!FollowAcquisition || !ExperimentHelper.IsExperimentRunning(imageDocument))
				{
					SetRoisInActiveLayer(imageDocument);
				}

				if (RoisChanged != null)
				{
					RoisChanged(this,
					            new GraphicElementsChangedEventArgs(GraphicElementsChangedAction.Change, null,
					                                                currentImageAccessorBounds.StartT, "TimePoint"));
				}
			}
		}

		public void RecalculateMeasurements()
		{
			if (PhysiologyMeasurementOperator != null &&
			    PhysiologyMeasurementOperator.ImageData != null)
			{
				// The recalculation command stays disabled until CallbackRecalculation runs when
				// the measurement completes.
				IsRecalculationEnabled = false;
				var timeRange =
					new ImageDimensionRange(ImageDimension.T, PhysiologyMeasurementOperator.ImageData.Bounds.StartT,
					                        PhysiologyMeasurementOperator.ImageData.Bounds.SizeT);
				PhysiologyMeasurementOperator.MakeMeasurementAsync(null, timeRange, CallbackRecalculation);
			}
		}

		public void LoadBackgroundImage()
		{
			// A cancelled dialog returns null and ends the call without changes.
			var importFilePath = GetImportFilePath();
			if (string.IsNullOrEmpty(importFilePath))
			{
				return;
			}

			try
			{
				// Open errors and measurement start errors are shown to the user rather than
				// thrown.
				var document = new ImageDocument();
				document.Open(importFilePath);
				SetBackgroundImage(document);
				if (PhysiologyMeasurementOperator.ImageData != null)
				{
					var timeRange = new ImageDimensionRange(ImageDimension.T,
					                                        PhysiologyMeasurementOperator.ImageData.
					                                                                      Bounds.
					                                                                      StartT,
					                                        PhysiologyMeasurementOperator.ImageData.
					                                                                      Bounds.
					                                                                      SizeT);
					// Re-measures the whole image time range with no callback, so
					// IsBackgroundRoiDefined is not changed here.
					PhysiologyMeasurementOperator.MakeMeasurementAsync(null, timeRange, null);
				}
			}
			catch (Exception exception)
			{
				ExtendedMessageBox.Show(exception.Message);
			}
		}

		#endregion

		public void PhysiologyChartDeleteSeriesAndROI()
		{
			// Deletes through the overlay command.
			var overlay = ActiveOverlay;
			if (overlay != null)
			{
				overlay.Command.Delete();
			}
		}

		public void PhysiologyChartCopySettings(Object chartControlViewer)
		{
			var viewer = chartControlViewer as MeasurementChartViewModel;
			if (viewer == null)
			{
				return;
			}

			var chartSettings = viewer.ChartSettingsViewModel;
		}

		public void PhysiologyChartPasteSettings(Object chartControlViewer)
		{
		}

		/// <summary>
		/// Element collections and layer collections arrive through the same weak listener. The
		/// sender's type picks the handler, and other senders are ignored.
		/// </summary>
		public void OnObservedObjectCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (sender is GraphicElementCollection)
			{
				OnElementsCollectionChanged(sender, e);
			}
			else if (sender is GraphicLayerCollection)
			{
				OnGraphicLayersCollectionChanged(sender, e);
			}
		}

		/// <summary>
		/// Each sender type goes to its own handler, and only the first matching type is used.
		/// </summary>
		protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender is ImageViewModel)
			{
				OnViewPropertyChanged(sender, e);
				return;
			}

			if (sender is LayersViewModel)
			{
				OnOverlayPropertyChanged(sender, e);
				return;
			}

			if (sender is GraphicElement)
			{
				OnElementPropertyChanged(sender, e);
				return;
			}

			if (sender is DataSplitDisplayViewModel)
			{
				OnDataSplitDisplayViewModelPropertyChanged(sender, e);
				return;
			}

			if (sender is RatioSetup)
			{
				OnRatioSetupPropertyChanged(sender, e);
			}
		}

		#region Private Methods

		/// <summary>
		/// Clone alone is not relied on for identity. UniqueName and DisplayId are copied
		/// explicitly, because every lookup between stored copies and image layer copies matches on
		/// UniqueName.
		/// </summary>
		private static GraphicElement CloneRoi(GraphicElement roi)
		{
			if (roi == null)
			{
				return null;
			}

			var newRoi = roi.Clone();
			newRoi.UniqueName = roi.UniqueName;
			newRoi.DisplayId = roi.DisplayId;
			return newRoi;
		}


		/// <summary>
		/// 1. Load one graphiclayer roi set and save in ImageMetadataNodes
		/// </summary>
		private static void AddSubsetLayer(ImageDocument imageDocument,
		                                   ImageMetadataNodeCollection metadataNodes, string layerUsage,
		                                   SubsetBounds bounds)
		{
			// Builds one stored node, with the given bounds, from all elements of the document's
			// layers of this usage. Nothing is added when those layers are missing or empty.
			if (imageDocument == null || bounds == null || metadataNodes == null)
			{
				return;
			}

			var graphicLayers = imageDocument.Metadata.Layers.FindLayers(layerUsage);
			if (graphicLayers == null)
			{
				return;
			}

			var elements = graphicLayers.GetAllElements();
			if (elements != null && elements.Count > 0)
			{
				// The elements themselves are added, not clones, so the stored node and the
				// document layer share those objects.
				var usageLayer = PhysiologyHelper.CreateSubsetLayer(metadataNodes, layerUsage, bounds);
				foreach (var element in elements)
				{
					usageLayer.Elements.Add(element);
				}
			}
		}

		private string GetImportFilePath()
		{
			// Offers the open filters for image documents, with single selection.
			var openFileDialog = new Microsoft.Win32.OpenFileDialog();
			var filterCollection = new CommonFileDialogFilterCollection();
			FileTypeInfoPool.AddCommonFileFilters(filterCollection,
			                                      FileTypeUsage.Load,
			                                      new ImageDocument());
			openFileDialog.Filter = filterCollection.ToString();
			openFileDialog.FilterIndex = 0;
			openFileDialog.Multiselect = false;

			var dialogResult = openFileDialog.ShowDialog(System.Windows.Application.Current.MainWindow, "DocumentPath");
			// Returns the chosen path only when the dialog result was true. Cancel or close
			// returns null.
			if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
			{
				return openFileDialog.FileName;
			}

			return null;
		}

		/// <summary>
		/// Creates a new started timer each call and hands it back through the ref parameter. The
		/// caller's tick handler is responsible for stopping it.
		/// </summary>
		private static void SetTimer(ref DispatcherTimer timer,
		                             Object tag,
		                             double secondInterval,
		                             EventHandler tickEventHandler)
		{
			timer = new DispatcherTimer();
			timer.Tag = tag;
			timer.Interval = TimeSpan.FromSeconds(secondInterval);
			timer.Tick += tickEventHandler;
			timer.Start();
		}

		private void InitializeMeasurementOperator()
		{
			// Only a real operator is initialized, so the lazy getter is not triggered here.
			if (physiologyMeasurementOperator != null)
			{
				SelectedFeatureName = MeasurementFeatureMode.Mean;
			}
		}

		private void InitializeSubsetLayers(ImageDocument imageDocument)
		{
			if (imageDocument == null)
			{
				return;
			}

			// The node starts at the document's StartT and uses the initial T span. Both the
			// measure node and the background node cover the same time range.
			var bounds = imageDocument.Bounds.Clone();
			bounds.SetSize(ImageDimension.T, initialTimeRange.Size);
			AddSubsetLayer(imageDocument, subsetRoisStorage.ImageMetadataNodes, PhysiologyHelper.MeasureLayerUsage,
			               bounds);
			AddSubsetLayer(imageDocument, subsetRoisStorage.ImageMetadataNodes,
			               PhysiologyHelper.BackgroundLayerUsage, bounds);
		}

		private void SetRoisInActiveLayer(ImageDocument imageDocument)
		{
			SetRoisWithSubsetLayers(imageDocument, currentImageAccessorBounds);
		}

		/// <summary>
		/// 1. get sublayers of the layer usage from the subset metadata nodes matching the bounds.
		/// 2. replace the elements of the image layer with the same usage by clones of the valid rois.
		/// </summary>
		private void SetRoisWithSubsetLayers(ImageDocument imageDocument, string layerUsage,
		                                     SubsetBounds subsetBounds)
		{
			// Clears the image layer of this usage, then fills it with clones of the stored ROIs
			// whose nodes match subsetBounds. Soft-deleted names are skipped, and nothing changes
			// when no node matches.
			if (imageDocument == null || subsetBounds == null)
			{
				return;
			}

			var subsetLayers = PhysiologyHelper.GetSubsetLayers(subsetMetadataNodes, layerUsage, subsetBounds);
			if (subsetLayers == null)
			{
				return;
			}

			var imageLayer = imageDocument.Metadata.Layers.EnsureLayer(layerUsage);
			if (imageLayer == null)
			{
				return;
			}

			// While the flag is false, the adds raised below are not treated as user-drawn ROIs.
			// The Handle* calls are skipped and BackupRoi returns early.
			isActiveRoisCollectionFree = false;
			// Listening stops before the clear so the old elements' property changes no longer
			// reach OnElementPropertyChanged.
			foreach (var element in imageLayer.Elements)
			{
				StopListening(element);
			}

			imageLayer.Elements.Clear();

			foreach (var element in from layer in subsetLayers
			                        from element in layer.Elements
			                        select element)
			{
				// The name is set on the stored element before cloning, so the clone and its
				// source share it.
				if (String.IsNullOrEmpty(element.UniqueName))
				{
					element.UniqueName = Guid.NewGuid().ToString();
				}

				if (!invalidRois.Contains(element.UniqueName))
				{
					imageLayer.Elements.Add(CloneRoi(element));
				}
			}
			isActiveRoisCollectionFree = true;
		}
		

		private GraphicLayerCollection GetMeasureLayersFrom(LayersViewModel overlay)
		{
			if (overlay != null)
			{
				return GetMeasureLayersFrom(overlay.Layers);
			}

			return null;
		}

		private GraphicLayerCollection GetMeasureLayersFrom(GraphicLayerCollection layers)
		{
			if (layers != null)
			{
				// Merges background layers into the measure layer collection, which means a single
				// listener pass covers both usages. When there are no measure layers, the
				// background collection, possibly null, is returned.
				var measureLayers = layers.FindLayers(PhysiologyHelper.MeasureLayerUsage);
				var backgroundLayers = layers.FindLayers(PhysiologyHelper.BackgroundLayerUsage);
				if (measureLayers != null)
				{
					measureLayers.Merge(backgroundLayers);
					return measureLayers;
				}
				return backgroundLayers;
			}

			return null;
		}

		private GraphicLayerCollection GetMeasureLayersFrom(LayersViewModel overlay,
		                                                    string layerUsage)
		{
			if (overlay != null)
			{
				return overlay.Layers.FindLayers(layerUsage);
			}

			return null;
		}

		private void SetMeasurementFeatures(GraphicElement roi)
		{
			// Selects the features named in FeatureNames, then turns off each one's display flag,
			// so the ROI is measured but no values are drawn on it.
			FeatureSelectionManager.SelectFeatures(roi, FeatureNames);
			if (roi.Metadata.ElementInfo != null && roi.Metadata.ElementInfo.SelectedFeatures != null)
			{
				foreach (var value in roi.Metadata.ElementInfo.SelectedFeatures)
				{
					value.IsDisplayEnabled = false;
				}
			}
		}

		private void RegisterPropertyChangedEvents(GraphicLayerCollection graphicLayers)
		{
			if (graphicLayers != null)
			{
				// The layer collection is watched as well as each layer's elements, so ROIs added
				// or removed later are seen.
				StartListening(graphicLayers);
				foreach (var graphicLayer in graphicLayers)
				{
					RegisterPropertyChangedEvents(graphicLayer);
				}
			}
		}

		private void UnregisterPropertyChangedEvents(GraphicLayerCollection graphicLayers)
		{
			if (graphicLayers != null)
			{
				StopListening(graphicLayers);
				foreach (var graphicLayer in graphicLayers)
				{
					UnregisterPropertyChangedEvents(graphicLayer);
				}
			}
		}

		private void RegisterPropertyChangedEvents(GraphicLayer graphicLayer)
		{
			// Only layers with one of the interest usages are watched. Other overlay layers raise
			// nothing here.
			if (graphicLayer == null ||
			    !PhysiologyHelper.InterestLayerUsages.Contains(graphicLayer.Usage))
			{
				return;
			}

			StartListening(graphicLayer.Elements);
			// Subscribes from a copy of the elements, so StartListening cannot change the live
			// collection while it is being enumerated.
			var roiCollection = new GraphicElementCollection();
			graphicLayer.Elements.CopyTo(roiCollection);
			foreach (var roi in roiCollection)
			{
				StartListening(roi);
			}
		}

		private void UnregisterPropertyChangedEvents(GraphicLayer graphicLayer)
		{
			if (graphicLayer == null ||
			    !PhysiologyHelper.InterestLayerUsages.Contains(graphicLayer.Usage))
			{
				return;
			}

			StopListening(graphicLayer.Elements);
			var roiCollection = new GraphicElementCollection();
			graphicLayer.Elements.CopyTo(roiCollection);
			foreach (var roi in roiCollection)
			{
				StopListening(roi);
			}
		}

		private void StartListening(System.Collections.Specialized.INotifyCollectionChanged source)
		{
			if (source == null)
			{
				return;
			}

			if (collectionListener == null)
			{
				collectionListener = new WeakCollectionChangedEventListener(this);
			}

			collectionListener.StartListening(source);
		}

		private void StopListening(System.Collections.Specialized.INotifyCollectionChanged source)
		{
			if (source == null)
			{
				return;
			}

			if (collectionListener != null)
			{
				collectionListener.StopListening(source);
			}
		}

		private void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var viewModel = sender as ImageViewModel;
			if (viewModel == null)
			{
				return;
			}

			switch (e.PropertyName)
			{
				case "DocumentDataPixels":
				{
                                 // Pixel changes need no ROI work.
                                 break;
				}
				case "Data":
				{
					// Re-subscribes to the measure and background layers of the document now held
					// by the view. Unregistering first avoids double handlers.
					var oldImageDocument = viewModel.Data as ImageDocument;
					if (oldImageDocument != null)
					{
						var graphicLayerCollection = GetMeasureLayersFrom(oldImageDocument.Metadata.Layers);
						UnregisterPropertyChangedEvents(graphicLayerCollection);
						RegisterPropertyChangedEvents(graphicLayerCollection);
					}
					break;
				}
			}
		}

		private void OnOverlayPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var viewModel = sender as LayersViewModel;
			switch (e.PropertyName)
			{
				// The old layer set is unsubscribed and the new one subscribed. The layer
				// collection is also re-watched, so later layer adds and removes arrive.
				case "Layers":
				{
					UnregisterPropertyChangedEvents(GetMeasureLayersFrom(viewModel.OldLayers));
					RegisterPropertyChangedEvents(GetMeasureLayersFrom(viewModel));
					StopListening(viewModel.Layers);
					StartListening(viewModel.Layers);
					break;
				}
				case "ChangedElements":
				{
					// Overlay edits count only while a measure or background layer is active, so
					// edits to other layers never re-measure.
					if (ActiveOverlay.ActiveLayer != null && (
					                                         	ActiveOverlay.ActiveLayer.Usage ==
					                                         	PhysiologyHelper.MeasureLayerUsage ||
					                                         	ActiveOverlay.ActiveLayer.Usage ==
					                                         	PhysiologyHelper.BackgroundLayerUsage))
					{
						HandleChangedElements(viewModel.ChangedElements);
						OnPropertyChanged("PhysiologyOverlay");
					}
					break;
				}
				case "SelectedElements":
				{
					SyncSelectedRoisWithChartTables();
					break;
				}
			}
		}

		/// <summary>
		/// Added layers are re-subscribed, with unregister first so no layer is watched twice.
		/// Removed layers are unsubscribed. Other actions are ignored.
		/// </summary>
		private void OnGraphicLayersCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
			{
				foreach (var layer in e.NewItems)
				{
					var newLayer = layer as GraphicLayer;
					UnregisterPropertyChangedEvents(newLayer);
					RegisterPropertyChangedEvents(newLayer);
				}
			}
			else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
			{
				if (e.OldItems != null)
				{
					foreach (var layer in e.OldItems)
					{
						var oldLayer = layer as GraphicLayer;
						UnregisterPropertyChangedEvents(oldLayer);
					}
				}
			}
		}

		/// <summary>
		/// Handles ROIs appearing in or leaving a watched layer. The notification
		/// "ElementsCollectionChanged" is raised for every action.
		/// </summary>
		private void OnElementsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
			{
				if (e.NewItems != null)
				{
					var addedElements = new List<GraphicElement>();
					var restoredElements = new List<GraphicElement>();
					foreach (var element in e.NewItems)
					{
						var newElement = element as GraphicElement;
						// Each new element gets a name, a measurement feature set and a fresh
						// subscription. A stored "SubsetBounds" value is dropped from it.
						if (String.IsNullOrEmpty(newElement.UniqueName))
						{
							newElement.UniqueName = Guid.NewGuid().ToString();
						}

						newElement.FontSize = Double.NaN;
						StopListening(newElement);
						StartListening(newElement);
						SetMeasurementFeatures(newElement);
						newElement.IsMeasurementVisible = true;
						if (newElement.Metadata.AdditionalValues.Contains("SubsetBounds"))
						{
							newElement.Metadata.AdditionalValues.Remove("SubsetBounds");
						}

						// A finished drawing whose name is stored nowhere is new: it may be given
						// the overlay's auto color and is backed up into a node. A finished
						// drawing whose name exists already is a restored ROI, for example one
						// brought back after removal. Unfinished drawings are neither.
						if (newElement.IsDrawingFinished)
						{
							if (!PhysiologyHelper.FindSameNameElement(newElement, subsetMetadataNodes))
							{
								if (ActiveOverlay != null && ActiveOverlay.IsAutoColor)
								{
									var newColor = ActiveOverlay.NewElementColor;
									newElement.Foreground = newColor;
									newElement.Stroke = newColor;
								}
								BackupRoi(newElement);
								addedElements.Add(newElement);
							}
							else
							{
								restoredElements.Add(newElement);
							}
						}
						// Any element that reappears is taken out of invalidRois and shown again,
						// whether it is new or restored.
						SetValid(newElement);
					}
					// Adds raised while SetRoisWithSubsetLayers rebuilds the layer skip measuring
					// and restoring, because those ROIs are already stored.
					if (isActiveRoisCollectionFree)
					{
						HandleAddedElements(addedElements, true);
						HandleRestoredElements(restoredElements);
					}
				}
			}
			else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
			{
				if (e.OldItems != null)
				{
					var removedElements = new List<GraphicElement>();
					// Removal is soft: the name goes into invalidRois and every stored copy is
					// hidden. The stored nodes are cleaned later by RemoveInvalidRois on
					// deactivation or save.
					foreach (var element in e.OldItems)
					{
						var oldElement = element as GraphicElement;
						removedElements.Add(oldElement);
						StopListening(oldElement);
						SetInvalid(oldElement);
					}

					HandleRemovedElements(removedElements, true);
				}
			}

			OnPropertyChanged("ElementsCollectionChanged");
		}

		private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// With no subscribers to RoisChanged, property changes are ignored entirely, including
			// syncing to stored copies and geometry handling.
			if (RoisChanged == null)
			{
				return;
			}

			switch (e.PropertyName)
			{
				case "Stroke":
				{
					// A stroke change is reported with time point 0 and tag "Stroke", so charts
					// can recolor the series. The change is then copied to the stored copies.
					RoisChanged(this,
					            new GraphicElementsChangedEventArgs(GraphicElementsChangedAction.Change,
					                                                new List<GraphicElement> {sender as GraphicElement},
					                                                0, "Stroke"));
					SyncRoiProperty(sender as GraphicElement, e.PropertyName);
					break;
				}
				case "StrokeThickness":
				case "LineDrawStyle":
				case "FontSize":
				case "FontWeight":
				case "FontStyle":
				case "FontFamily":
				case "FontStretch":
				case "IsFontStrikethrough":
				case "IsFontUnderline":
				case "IsFontUppercase":
				case "IsFontSmallCaps":
				case "Foreground":
				case "HorizontalAlignment":
				case "LineBeginStyle":
				case "LineEndStyle":
				case "Opacity":
				case "StrokeZoomWithImage":
				case "VerticalAlignment":
				case "Visibility":
				case "DataSource":
				case "DataSourceFormat":
				case "Fill":
				case "FillStyle":
				case "Background":
				{
					// Style changes are copied to all stored copies of the same ROI but raise
					// nothing.
					SyncRoiProperty(sender as GraphicElement, e.PropertyName);
					break;
				}
				case "Geometry":
				{
					// Outside continuous mode, geometry changes here are ignored.
					if (IsContinuousMode)
					{
						HandleGeometryChange(sender as GraphicElement);
					}
					break;
				}
			}
		}

		private void HandleGeometryChange(GraphicElement element)
		{
			if (element == null) return;

			// The first change after the timer stops starts a 10 ms timer and empties the batch.
			// Later changes before the tick only join the batch. Three moves of ROI A and one of
			// ROI B within 10 ms give the batch [A, B].
			if ((elementTimer == null) || (!elementTimer.IsEnabled))
			{
				SetTimer(ref elementTimer,"HandleGeometry",0.01,OnElementTimerTicked);
				changedElements.Clear();
			}
			
			if (!changedElements.Contains(element))
			{
				changedElements.Add(element);
			}
		}

		private void OnElementTimerTicked(object sender, EventArgs e)
		{
			// The whole batch is handled in one pass, then this timer unsubscribes and stops, so
			// the next change starts a new one.
			HandleChangedElements(changedElements);
			var timer = sender as DispatcherTimer;
			if (timer!=null)
			{
				timer.Stop();
				timer.Tick -= OnElementTimerTicked;
				timer = null;
			}
		}

		private void SyncRoiProperty(GraphicElement roi, string propertyName)
		{
			if (roi == null || string.IsNullOrEmpty(propertyName))
			{
				return;
			}

			// Copies one property, by name and through reflection, from the edited ROI to every
			// stored element with the same unique name. A copy whose type lacks the property is
			// skipped.
			var sameNameRois = PhysiologyHelper.FindSameNameElements(roi, subsetMetadataNodes);
			if (sameNameRois == null)
			{
				return;
			}

			var propertyInfo = roi.GetType().GetProperty(propertyName);
			if (propertyInfo == null)
			{
				return;
			}

			var value = propertyInfo.GetValue(roi, null);
			foreach (var sameRoi in sameNameRois)
			{
				var savedPropertyInfo = sameRoi.GetType().GetProperty(propertyName);
				if (savedPropertyInfo != null)
				{
					savedPropertyInfo.SetValue(sameRoi, value, null);
				}
			}
		}

		private void OnImageDocumentSaving(object sender, DocumentSaveEventArgs e)
		{
			var document = sender as ImageDocument;
			// The file the experiment is writing gets the experiment marker attribute before the
			// measurements are saved.
			if (document != null && document.FileInfo != null && string.Equals(ExperimentManager.Instance.FullImageName, document.FileInfo.FullName, StringComparison.Ordinal))
			{
				PhysiologyHelper.SetCustomAttribute(document, PhysiologyHelper.ExperimentID, PhysiologyHelper.ExperimentID);
			}
			// Measurements of soft-deleted ROIs are removed before saving, so they never reach the
			// storage file.
			PhysiologyMeasurementOperator.RemoveInvalidMeasurements(invalidRois);
			PhysiologyMeasurementOperator.SaveMeasurements();
			// The live layers are removed and the document keeps only the stored nodes, with
			// soft-deleted ROIs purged. Subset storage nodes whose bounds are not yet in the
			// document are then appended.
			RemoveMeasureLayerFromDocument(document);
			PhysiologyHelper.RemoveInvalidRois(invalidRois, document.Metadata.MetadataNodes);
			if (subsetRoisStorage != null)
			{
				PhysiologyHelper.RemoveInvalidRois(invalidRois, subsetRoisStorage.ImageMetadataNodes);
				foreach (var node in subsetRoisStorage.ImageMetadataNodes)
				{
					if (!document.Metadata.MetadataNodes.Contains(node.Bounds))
					{
						document.Metadata.MetadataNodes.Add(node);
					}
				}
			}
		}

		private void OnImageDocumentClosing(object sender, DocumentCloseEventArgs e)
		{
			// Uses the field, so closing never creates an operator just to uninitialize it.
			if (physiologyMeasurementOperator != null)
			{
				physiologyMeasurementOperator.Uninitialize();
			}
		}

		private void OnSelectedFeatureNameChanged()
		{
			// Skipped after a reopened experiment. InitializeMeasurement refreshes the display
			// itself in that case.
			if (isImageReopenedAfterExperiment)
			{
				return;
			}

			// Tells charts to redraw for the new feature, then asks the operator to refresh its
			// display when idle.
			if (RoisChanged != null)
			{
				RoisChanged(this,
				            new GraphicElementsChangedEventArgs(GraphicElementsChangedAction.Change, null,
				                                                currentImageAccessorBounds.StartT,
				                                                "SelectedFeatureName"));
			}
			PhysiologyMeasurementOperator.UpdateMesurementDisplayInIdle();
		}

		private void OnBackgroundCorrectionChanged()
		{
			// Follows the same rule as OnSelectedFeatureNameChanged, so changing the correction
			// mode on a reopened experiment image raises nothing.
			if (isImageReopenedAfterExperiment)
			{
				return;
			}
			if (RoisChanged != null)
			{
				RoisChanged(this,
				            new GraphicElementsChangedEventArgs(GraphicElementsChangedAction.Change, null,
				                                                currentImageAccessorBounds.StartT,
				                                                "BackgroundCorrectionMode"));
			}
			PhysiologyMeasurementOperator.UpdateMesurementDisplayInIdle();
		}

		private void RemoveMeasureLayerFromDocument(ImageDocument imageDocument)
		{
			// Removes every measure and background layer from the document metadata. Stored nodes
			// are not touched.
			if (imageDocument != null)
			{
				var measureLayers = imageDocument.Metadata.Layers.FindLayers(PhysiologyHelper.MeasureLayerUsage);
				var backgroundLayers = imageDocument.Metadata.Layers.FindLayers(PhysiologyHelper.BackgroundLayerUsage);
				if (measureLayers != null)
				{
					foreach (var layer in measureLayers)
					{
						imageDocument.Metadata.Layers.Remove(layer);
					}
				}

				if (backgroundLayers != null)
				{
					foreach (var layer in backgroundLayers)
					{
						imageDocument.Metadata.Layers.Remove(layer);
					}
				}
			}
		}

		private void BackupRoi(GraphicElement roi)
		{
			// Stores a clone of a new ROI in a node, so it persists beyond the image layer.
			// Nothing is stored during a layer rebuild, without an image, or when any stored copy
			// already has the name.
			if (roi == null)
				return;

			if (!isActiveRoisCollectionFree)
			{
				return;
			}

			if (PhysiologyMeasurementOperator.ImageData == null)
			{
				return;
			}

			if (String.IsNullOrEmpty(roi.UniqueName))
			{
				roi.UniqueName = Guid.NewGuid().ToString();
			}
			SubsetBounds bounds;
			// On a time-lapse image the ROI is anchored at the shown time point, otherwise at the
			// image start. Either way it spans the initial T size. On a time-lapse at T=20, the
			// node starts at 20.
			if (currentImageAccessorBounds != null && PhysiologyMeasurementOperator.ImageData.Bounds.IsTimeLapse)
			{
				bounds = currentImageAccessorBounds.Clone();
			}
			else
			{
				bounds = PhysiologyMeasurementOperator.ImageData.Bounds.Clone();
			}
			bounds.SetSize(ImageDimension.T, initialTimeRange.Size);
			if (!PhysiologyHelper.FindSameNameElement(roi, subsetMetadataNodes))
			{
				// A ROI counts as background when its name appears in any background layer.
				// Otherwise it goes into a measure node.
				if (IsBackgroundElement(roi))
				{
					var usageLayer = PhysiologyHelper.CreateSubsetLayer(subsetMetadataNodes,
					                                                    PhysiologyHelper.BackgroundLayerUsage,
					                                                    bounds);
					usageLayer.Elements.Add(CloneRoi(roi));
				}
				else
				{
					var usageLayer = PhysiologyHelper.CreateSubsetLayer(subsetMetadataNodes,
					                                                    PhysiologyHelper.MeasureLayerUsage,
					                                                    bounds);
					usageLayer.Elements.Add(CloneRoi(roi));
				}
			}
		}

		/// <summary>
		/// Updates stored copies after an ROI was edited at the current time point, then
		/// re-measures. An ROI with no node for that time point is treated as newly added.
		/// </summary>
		private void HandleChangedElements(IList<GraphicElement> changedElements)
		{
			if (changedElements == null || changedElements.Count < 1)
			{
				return;
			}
			var addedElements = new List<GraphicElement>();
			var bgElements = new List<GraphicElement>();
			// A start of -1 means no range has been collected yet. The first non-background
			// element's range replaces it.
			var timeRange = new ImageDimensionRange(ImageDimension.T, -1, 0);
			foreach (var element in changedElements)
			{
				var node = PhysiologyHelper.FindImageMetadataNode(subsetMetadataNodes,
				                                                  currentImageAccessorBounds,
				                                                  element);
				if (node == null)
				{
					BackupRoi(element);
					addedElements.Add(element);
					continue;
				}
				var isBackground = IsBackgroundElement(element);
				var nodeBounds = node.Bounds.Clone();
				var bounds = nodeBounds.Clone();
				// Distance from the node's first time point to the shown time point. Zero means
				// the edit happens where the node starts, so the stored copy can be updated in
				// place.
				var index = currentImageAccessorBounds.GetStart(ImageDimension.T) - nodeBounds.StartT;
				if (index != 0)
				{
					// Splits the node. With a node at StartT 10, SizeT 30 and the view at T=25,
					// index is 15. The edited clone goes to a node at 25 with size 10+30-25=15,
					// and the old copy goes to a node at 10 with size 15. A node with the initial
					// span keeps that span in the new node.
					var newElement = PhysiologyHelper.FindSameNameElement(element, node);
					PhysiologyHelper.RemoveSameNameElement(newElement, node);
					bounds.SetStart(ImageDimension.T, currentImageAccessorBounds.GetStart(ImageDimension.T));
					if (nodeBounds.SizeT != initialTimeRange.Size)
					{
						bounds.SetSize(ImageDimension.T, nodeBounds.StartT + nodeBounds.SizeT - bounds.StartT);
					}
					var layerUsage = PhysiologyHelper.MeasureLayerUsage;
					if (isBackground)
					{
						layerUsage = PhysiologyHelper.BackgroundLayerUsage;
					}
					var usageLayer = PhysiologyHelper.CreateSubsetLayer(subsetMetadataNodes, layerUsage, bounds);
					// Events are frozen so adding the clone to the stored layer does not reach the
					// element collection handler as a user add.
					usageLayer.Elements.FreezeEvents(true);
					usageLayer.Elements.Add(CloneRoi(element));
					usageLayer.Elements.FreezeEvents(false);
					if (newElement != null)
					{
						nodeBounds.SetSize(ImageDimension.T, index);
						var oldLayer = PhysiologyHelper.CreateSubsetLayer(subsetMetadataNodes, layerUsage, nodeBounds);
						oldLayer.Elements.Add(newElement);
					}
				}
				else
				{
					// Edited at the node's own start, so every stored copy with the same name
					// takes all properties and the display id from the edited ROI.
					var foundElements =
						from sameLayer in node.Layers
						from foundElement in sameLayer.Elements
						where string.Equals(element.UniqueName, foundElement.UniqueName, StringComparison.Ordinal)
						select new {Layer = sameLayer, Element = foundElement};
					foreach (var foundElement in foundElements.Select(a => a.Element))
					{
						foundElement.CopyAllPropertiesFrom(element);
						foundElement.DisplayId = element.DisplayId;
					}
				}
				// Measurement is skipped while an experiment runs, because the online operator
				// measures incoming frames.
				if (PhysiologyMeasurementOperator.ImageData != null && !ExperimentHelper.IsExperimentRunning(PhysiologyMeasurementOperator.ImageData))
				{
					// The range runs from the bounds' start and is clipped to the image end. With
					// an image at StartT 0, SizeT 100 and bounds starting at 25, the size is
					// min(bounds size, 75).
					var measurementTimeRange = new ImageDimensionRange(ImageDimension.T, bounds.StartT, Math.Min(bounds.SizeT, PhysiologyMeasurementOperator.ImageData.Bounds.SizeT + PhysiologyMeasurementOperator.ImageData.Bounds.StartT - bounds.StartT));
					var reMeasureRois = new List<GraphicElement> { element };
					if (isBackground)
					{
						// A background ROI is re-measured at once, with the callback that
						// refreshes background correction.
						PhysiologyMeasurementOperator.MakeMeasurementAsync(reMeasureRois, measurementTimeRange, CallbackOfflineMeaurement);
					}
					else
					{
                        // Other ROIs are collected in bgElements under one shared range: the
                        // smallest start and the largest size. Ranges (10, 90) and (30, 70) give
                        // (10, 90). One call then measures them all.
                        if (timeRange.Start < 0)
						{
							timeRange.Start = measurementTimeRange.Start;
						}
						else
						{
							timeRange.Start = Math.Min(measurementTimeRange.Start, timeRange.Start);
						}
						timeRange.Size = Math.Max(measurementTimeRange.Size, timeRange.Size);
						bgElements.Add(element);
					}
				}
			}
			if (bgElements.Count > 0)
			{
				PhysiologyMeasurementOperator.MakeMeasurementAsync(bgElements, timeRange, null);
			}
			// When nothing was added, the changed flag is set here. Otherwise HandleAddedElements
			// sets it.
			HandleAddedElements(addedElements, true);
			if (addedElements.Count == 0)
			{
				PhysiologyMeasurementOperator.IsRoiChanged = true;
			}
		}

		private void HandleAddedElements(IList<GraphicElement> addedElements)
		{
			if (PhysiologyMeasurementOperator.ImageData == null)
			{
				return;
			}

			// Anchors at the shown time point on a time-lapse image, otherwise at the image start,
			// and uses the initial T span.
			SubsetBounds bounds;
			if (currentImageAccessorBounds != null &&
			    PhysiologyMeasurementOperator.ImageData.Bounds.IsTimeLapse)
			{
				bounds = currentImageAccessorBounds.Clone();
			}
			else
			{
				bounds = PhysiologyMeasurementOperator.ImageData.Bounds.Clone();
			}

			bounds.SetSize(ImageDimension.T, initialTimeRange.Size);
			HandleAddedElements(addedElements, bounds);
		}

		private void HandleAddedElements(IList<GraphicElement> addedElements, SubsetBounds bounds)
		{
			// Measures ROIs from the given bounds' start to the image end. Used for external
			// changes, where the bounds come from the backup node rather than the shown time
			// point.
			if (addedElements == null || addedElements.Count < 1 || PhysiologyMeasurementOperator.ImageData == null)
			{
				return;
			}
			var timeRange = new ImageDimensionRange(ImageDimension.T, bounds.StartT,
			                                        Math.Min(bounds.SizeT, PhysiologyMeasurementOperator.ImageData.Bounds.SizeT + PhysiologyMeasurementOperator.ImageData.Bounds.StartT - bounds.StartT));
			// Any background ROI among the added ones re-measures with no ROI list and the
			// background callback. Other ROIs are measured by list alone.
			if (ContainsBackgroundElement(addedElements))
			{
				PhysiologyMeasurementOperator.MakeMeasurementAsync(null, timeRange, CallbackOfflineMeaurement);
			}
			else
			{
				PhysiologyMeasurementOperator.MakeMeasurementAsync(addedElements, timeRange);
			}
			PhysiologyMeasurementOperator.IsRoiChanged = true;
		}

		/// <summary>
		/// Same bounds and range as the other overloads. The flag chooses whether display ids are
		/// renumbered when the measurement completes.
		/// </summary>
		private void HandleAddedElements(IList<GraphicElement> addedElements, bool resetRoiDisplayId)
		{
			if (addedElements == null || addedElements.Count < 1 || PhysiologyMeasurementOperator.ImageData == null)
			{
				return;
			}

			SubsetBounds bounds;
			if (currentImageAccessorBounds != null &&
			    PhysiologyMeasurementOperator.ImageData.Bounds.IsTimeLapse)
			{
				bounds = currentImageAccessorBounds.Clone();
			}
			else
			{
				bounds = PhysiologyMeasurementOperator.ImageData.Bounds.Clone();
			}

			bounds.SetSize(ImageDimension.T, initialTimeRange.Size);
			var timeRange = new ImageDimensionRange(ImageDimension.T, bounds.StartT, Math.Min(bounds.SizeT, PhysiologyMeasurementOperator.ImageData.Bounds.SizeT + PhysiologyMeasurementOperator.ImageData.Bounds.StartT - bounds.StartT));
			if (ContainsBackgroundElement(addedElements))
			{
				// With a background ROI, the callback can renumber ids and refresh background
				// correction, or only refresh correction.
				if (resetRoiDisplayId)
				{
					PhysiologyMeasurementOperator.MakeMeasurementAsync(null, timeRange,
					                                                   UpdateMeasurementsAndResetRoisDisplayIds);
				}
				else
				{
					PhysiologyMeasurementOperator.MakeMeasurementAsync(null, timeRange,
					                                                   CallbackOfflineMeaurement);
				}
			}
			else if (resetRoiDisplayId)
			{
				PhysiologyMeasurementOperator.MakeMeasurementAsync(addedElements, timeRange, ResetRoisDisplayIds);
			}
			else
			{
				PhysiologyMeasurementOperator.MakeMeasurementAsync(addedElements, timeRange);
			}

			PhysiologyMeasurementOperator.IsRoiChanged = true;
		}
		
		/// <summary>
		/// Renumbers ids first, so the refreshed display shows the new numbers.
		/// </summary>
		private void UpdateMeasurementsAndResetRoisDisplayIds(IAsyncResult result)
		{
			ResetRoisDisplayIds();
			CallbackOfflineMeaurement(result);
		}

		private void ResetRoisDisplayIds(IAsyncResult result)
		{
			ResetRoisDisplayIds();
		}

		private void CallbackOfflineMeaurement(IAsyncResult result)
		{
			// Runs when a measurement involving background ROIs completes. It refreshes the
			// display and marks a background ROI as defined.
			PhysiologyMeasurementOperator.UpdateMesurementDisplayAsync();
			IsBackgroundRoiDefined = true;
			OnPropertyChanged("BackgroundRoiChanged");
		}

		private void CallbackRecalculation(IAsyncResult result)
		{
			// Re-enables the recalculation command that RecalculateMeasurements disabled.
			IsRecalculationEnabled = true;
		}

		/// <summary>
		/// Re-files restored background ROIs into background layers, then refreshes either the
		/// operator flag or the display.
		/// </summary>
		private void HandleRestoredElements(IList<GraphicElement> restoredElements)
		{
			if (restoredElements == null || restoredElements.Count < 1)
			{
				return;
			}

			foreach (var element in restoredElements)
			{
				// Restored measure ROIs need no moving, because their stored copies are already in
				// measure layers.
				if (!IsBackgroundElement(element))
				{
					continue;
				}
				
				var bgRoiExisted = false;
                foreach (var node in subsetMetadataNodes)
				{
					if (!node.HasLayers)
					{
						continue;
					}
                    // Same-name copies found in non-background layers are moved into the node's
                    // background layer. This happens per node, so each time range keeps its own
                    // copy.
                    var movedElements = new GraphicElementCollection();
					foreach (var layer in node.Layers)
					{
						if (layer.Usage == PhysiologyHelper.BackgroundLayerUsage)
						{
							continue;
						}
                        var elements = new GraphicElementCollection();
						// Iterates a copy of the layer elements, so removing matches from the live
						// collection is allowed.
						layer.Elements.CopyTo(elements);
						foreach (var elementInSubsetLayer in elements)
						{
                            if (string.Equals(elementInSubsetLayer.UniqueName, element.UniqueName, StringComparison.Ordinal))
							{
								layer.Elements.Remove(elementInSubsetLayer);
								movedElements.Add(elementInSubsetLayer);
							}
						}
					}
					if (movedElements.Count > 0)
					{
						bgRoiExisted = true;
						var backgroundLayer = node.Layers.EnsureLayer(PhysiologyHelper.BackgroundLayerUsage);
						foreach (var movedElement in movedElements)
						{
							backgroundLayer.Elements.Add(movedElement);
						}
					}
				}
				// With no stored copy anywhere, a clone goes into a background node spanning from
				// the image start. The returned layer is checked for a same-name element before
				// the clone is added.
				if (!bgRoiExisted)
				{
					if (string.IsNullOrEmpty(element.UniqueName))
					{
						element.UniqueName = Guid.NewGuid().ToString();
					}
					var bounds = PhysiologyMeasurementOperator.ImageData.Bounds.Clone();
					bounds.SetSize(ImageDimension.T, initialTimeRange.Size);
					var usageLayer = PhysiologyHelper.CreateSubsetLayer(subsetMetadataNodes,
					                                                    PhysiologyHelper.
					                                                    	BackgroundLayerUsage,
					                                                    bounds);
					var elements = usageLayer.Elements;
					var found =
						elements.Any(
						             gel =>
						             string.Equals(gel.UniqueName, element.UniqueName,
						                           StringComparison.Ordinal));
					if (!found)
					{
						usageLayer.Elements.Add(CloneRoi(element));
					}
				}
			}
			// While an experiment runs, only the changed flag is set. Otherwise the display is
			// refreshed right away.
			if (physiologyMeasurementOperator != null &&
			    ExperimentHelper.IsExperimentRunning(physiologyMeasurementOperator.ImageData))
			{
				PhysiologyMeasurementOperator.IsRoiChanged = true;
			}
			else
			{
				// Restoring any background ROI refreshes the whole correction. Restoring measure
				// ROIs only republishes their data and renumbers ids.
				var restoreBgRoi = ContainsBackgroundElement(restoredElements);
				if (restoreBgRoi)
				{
					ResetRoisDisplayIds();
					PhysiologyMeasurementOperator.UpdateMesurementDisplayAsync();
					IsBackgroundRoiDefined = true;
					OnPropertyChanged("BackgroundRoiChanged");
				}
				else
				{
					RestoreDisplayData(restoredElements);
					ResetRoisDisplayIds();
				}
			}
		}

		private void HandleRemovedElements(IList<GraphicElement> removedElements, bool resetRoiDisplayId)
		{
			// Listeners learn of the removal before ids are renumbered, so they still see the old
			// numbers of the removed ROIs.
			if (RoisChanged != null)
			{
				RoisChanged(this,
				            new GraphicElementsChangedEventArgs(GraphicElementsChangedAction.Remove,
				                                                removedElements,
				                                                currentImageAccessorBounds.StartT, String.Empty));
			}

			if (resetRoiDisplayId)
			{
				ResetRoisDisplayIds();
			}

			// Losing a background ROI outside an experiment clears IsBackgroundRoiDefined.
			// BackgroundImage correction then falls back to NoCorrection, which goes through the
			// property setter and notifies.
			if (ContainsBackgroundElement(removedElements) &&
			    !ExperimentHelper.IsExperimentRunning(PhysiologyMeasurementOperator.ImageData))
			{
				PhysiologyMeasurementOperator.UpdateMesurementDisplayAsync();
				IsBackgroundRoiDefined = false;
				if (BackgroundCorrectionMode == PhysiologyCorrectionMode.BackgroundImage)
				{
					BackgroundCorrectionMode = PhysiologyCorrectionMode.NoCorrection;
				}
				OnPropertyChanged("BackgroundRoiChanged");
			}

			if (removedElements != null && removedElements.Count > 0)
			{
				PhysiologyMeasurementOperator.IsRoiChanged = true;
			}
		}

		private void SetInvalid(GraphicElement roi)
		{
			if (roi == null)
			{
				return;
			}

			// A ROI without a name gets one, so it can be tracked in invalidRois.
			if (String.IsNullOrEmpty(roi.UniqueName))
			{
				roi.UniqueName = Guid.NewGuid().ToString();
			}

			if (!invalidRois.Contains(roi.UniqueName))
			{
				invalidRois.Add(roi.UniqueName);
			}

			// Hides the element and every stored copy with the same name. Adding a name twice to
			// invalidRois is avoided.
			roi.Visibility = Visibility.Collapsed;
			SetRoisVisibility(roi.UniqueName, roi.Visibility);
		}

		private void SetValid(GraphicElement roi)
		{
			if (roi == null)
			{
				return;
			}

			// Acts only when the name was soft-deleted. Other ROIs keep their current visibility.
			if (invalidRois.Contains(roi.UniqueName))
			{
				invalidRois.Remove(roi.UniqueName);
				roi.Visibility = Visibility.Visible;
				SetRoisVisibility(roi.UniqueName, roi.Visibility);
			}
		}

		private bool ContainsBackgroundElement(IList<GraphicElement> elements)
		{
			if (elements != null)
			{
				foreach (var element in elements)
				{
					if (IsBackgroundElement(element))
					{
						return true;
					}
				}
			}
			return false;
		}

		private bool IsBackgroundElement(GraphicElement element)
		{
			if (element == null)
			{
				return false;
			}
			// Background status is decided by name across the overlay, the stored nodes and the
			// backup snapshot. A name found only in the snapshot still counts as background.
			var bgLayers = new GraphicLayerCollection();
			if (ActiveOverlay != null && ActiveOverlay.Layers != null)
			{
				bgLayers.Merge(ActiveOverlay.Layers.FindLayers(PhysiologyHelper.BackgroundLayerUsage));
			}
			bgLayers.Merge(PhysiologyHelper.GetSubsetLayers(subsetMetadataNodes,
			                                                PhysiologyHelper.BackgroundLayerUsage));
			bgLayers.Merge(PhysiologyHelper.GetSubsetLayers(backupMetadataNodes,
			                                                PhysiologyHelper.BackgroundLayerUsage));
			var names = PhysiologyHelper.GetBackgroundElementsNamesFrom(bgLayers);
			return names != null && names.Count>0 && names.Contains(element.UniqueName);
		}

		private void SetRoisVisibility(string referenceRoiName, Visibility visibility)
		{
			if (String.IsNullOrEmpty(referenceRoiName))
			{
				return;
			}

			// Applies the visibility to every stored copy in measure or background layers that
			// shares the name.
			var renderedRois = PhysiologyHelper.GetElementsFromSubsetLayers(subsetMetadataNodes,
			                                                                PhysiologyHelper.InterestLayerUsages);

			if (renderedRois == null)
			{
				return;
			}

			foreach (var roi in renderedRois)
			{
				if (string.Equals(roi.UniqueName, referenceRoiName, StringComparison.Ordinal))
				{
					roi.Visibility = visibility;
				}
			}
		}

		private void RestoreDisplayData(IList<GraphicElement> rois)
		{
			if (physiologyMeasurementOperator == null ||
			    physiologyMeasurementOperator.ImageData == null)
			{
				return;
			}

			// Republishes measurement data for the given ROIs over every channel and time point of
			// the image without measuring again. The current background ROI names are passed
			// along.
			var bounds = physiologyMeasurementOperator.ImageData.Bounds;
			var channelRange = new ImageDimensionRange(ImageDimension.C, bounds.StartC, bounds.SizeC);
			var timeRange = new ImageDimensionRange(ImageDimension.T, bounds.StartT, bounds.SizeT);
			physiologyMeasurementOperator.MeasurementData.MeasureRois = rois;
			physiologyMeasurementOperator.MeasurementData.BackgroundRoisNames =
				PhysiologyHelper.GetBackgroundElementsNamesFrom(
				                                                PhysiologyHelper.GetSubsetLayers(
				                                                                                 subsetMetadataNodes,
				                                                                                 PhysiologyHelper
				                                                                                 	.BackgroundLayerUsage));
			physiologyMeasurementOperator.RaiseMeasurementChanged(
			                                                      new MeasurementChangedEventArgs(
			                                                                                      MeasurementChangedAction.
			                                                                                      	Update,
			                                                                                      PhysiologyMeasurementOperator.
			                                                                                      	MeasurementData,
			                                                                                      channelRange, timeRange));
		}

		private GraphicLayerCollection GetAllMeasureLayers()
		{
			// Stored layers and overlay layers of both usages together. The result is never null
			// but may be empty.
			var unionLayers = new GraphicLayerCollection();
			var subsetLayers = PhysiologyHelper.GetSubsetLayers(subsetMetadataNodes,
			                                                    PhysiologyHelper.InterestLayerUsages);
			unionLayers.Merge(subsetLayers);
			unionLayers.Merge(GetMeasureLayersFrom(ActiveOverlay));
			return unionLayers;
		}

		private GraphicLayerCollection GetAllMeasureLayers(string layerUsage)
		{
			var unionLayers = new GraphicLayerCollection();
			var subsetLayers = PhysiologyHelper.GetSubsetLayers(subsetMetadataNodes, layerUsage);
			unionLayers.Merge(subsetLayers);
			unionLayers.Merge(GetMeasureLayersFrom(ActiveOverlay, layerUsage));
			return unionLayers;
		}

		/// <summary>
		/// Rewrites the display name of every stored series whose ROI key matches a given ROI's
		/// unique name. Only the first matching ROI is used.
		/// </summary>
		private void UpdateRoisDisplayIdsInMeasurements(IList<GraphicElement> rois)
		{
			if (rois == null || rois.Count < 1 ||
			    timeSeriesMeasurementsStorage == null)
			{
				return;
			}

			foreach (var measurementKey in timeSeriesMeasurementsStorage.ChannelRoisMeasurements.Keys)
			{
				var roisMeasurements =
					timeSeriesMeasurementsStorage.ChannelRoisMeasurements[measurementKey];
				var count = roisMeasurements.Keys.Count;
				// The keys are copied into an array before the loop, so the display name
				// dictionary can be written while walking them.
				var oldRoiKeys = new string[count];
				roisMeasurements.Keys.CopyTo(oldRoiKeys, 0);
				for (var index = 0; index < count; index++)
				{
					var roiKey = oldRoiKeys[index];
					foreach (var roi in rois.Where(roi => String.Equals(roiKey, roi.UniqueName, StringComparison.Ordinal)))
					{
						roisMeasurements.RoiDisplayNames[roiKey] = PhysiologyHelper.GetRoiDisplayNameFromId(roi.DisplayId);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Rebuilding layers replaces ROI objects with clones, so the overlay selection is carried
		/// over by name to the new elements in the document layers.
		/// </summary>
		private void UpdateSelectedRois(ImageDocument imageDocument)
		{
			if (imageDocument == null || ActiveOverlay == null)
			{
				return;
			}

			if (!imageDocument.Metadata.HasLayers || ActiveOverlay.SelectedElements == null ||
			    ActiveOverlay.SelectedElements.Count == 0)
			{
				return;
			}

			var metadataLayerElements = imageDocument.Metadata.Layers.GetAllElements();
			var selectedRois = new GraphicElementCollection();

			foreach (var element in ActiveOverlay.SelectedElements)
			{
				foreach (var layerElement in metadataLayerElements)
				{
					if (!selectedRois.Contains(layerElement) &&
					    string.Equals(layerElement.UniqueName, element.UniqueName,
					                  StringComparison.Ordinal))
					{
						selectedRois.Add(layerElement);
					}
				}
			}
			// Layers are announced first. The selection is applied 10 ms later by the timer, and
			// no timer starts while one is still pending.
			ActiveOverlay.RaisePropertyChanged("Layers");
			if (updateSelectionTimer == null || !updateSelectionTimer.IsEnabled)
			{
				if (selectedRois.Count > 0)
				{
					PhysiologyHelper.SetTimer(ref updateSelectionTimer, 0.01,
					                          OnUpsateSelectionTimerTicked, selectedRois);
				}
			}
		}

		private void OnUpsateSelectionTimerTicked(object sender, EventArgs e)
		{
			// The elements to select travel in the timer's Tag. The timer stops and unsubscribes
			// after one tick.
			var timer = sender as DispatcherTimer;
			if (timer != null)
			{
				var selectedRois = timer.Tag as GraphicElementCollection;
				if (selectedRois != null && ActiveOverlay != null)
				{
					ActiveOverlay.SelectedElements = selectedRois;
				}
				timer.Stop();
				timer.Tick -= OnUpsateSelectionTimerTicked;
			}
		}

		/// <summary>
		/// Numbers the ROIs of one usage 1, 2, 3 in group order. Only ROIs whose id changes are
		/// touched, and only visible ids are marked modified. Ids 1, 3, 4 become 1, 2, 3.
		/// </summary>
		private void ResetRoisDisplayIds(string layerUsage)
		{
			var validRois = GetValidRois(layerUsage);
			if (validRois == null || validRois.Count < 1)
			{
				return;
			}

			var updatedRois = PhysiologyHelper.GroupRoisInUniqueName(validRois);
			var displayId = 1;
			foreach (var uniqueRoi in updatedRois)
			{
				if (uniqueRoi.DisplayId != displayId)
				{
					uniqueRoi.DisplayId = displayId;
					if (uniqueRoi.IsDisplayIdVisible)
					{
						uniqueRoi.SetModified();
					}
				}
				displayId++;
			}

			// Every other copy with the same name takes its group's new id, so all time-range
			// copies show one number.
			foreach (var roi in validRois)
			{
				foreach (var uniqueRoi in updatedRois)
				{
					if (roi != uniqueRoi &&
					    String.Equals(roi.UniqueName, uniqueRoi.UniqueName,
					                  StringComparison.Ordinal))
					{
						roi.DisplayId = uniqueRoi.DisplayId;
						break;
					}
				}
			}

			// Measurement series and listeners get the new numbers with tag "DisplayId".
			UpdateRoisDisplayIdsInMeasurements(validRois);
			if (RoisChanged != null)
			{
				RoisChanged(this,
				            new GraphicElementsChangedEventArgs(GraphicElementsChangedAction.Change, validRois,
				                                                currentImageAccessorBounds.StartT, "DisplayId"));
			}
		}

		private List<GraphicElement> GetValidRois()
		{
			var layers = GetAllMeasureLayers();
			if (layers != null)
			{
				return GetValidRois(layers.GetAllElements());
			}

			return null;
		}

		/// <summary>
		/// get Valid Roi
		/// - matched between invalidRois and selected rois's unique name
		/// </summary>
		/// <param name="rois">
		/// selected rois
		/// </param>
		/// <returns>
		/// validated rois - The roi is not invalidated.
		/// </returns>
		private List<GraphicElement> GetValidRois(IList<GraphicElement> rois)
		{
			if (rois == null)
			{
				return null;
			}

			// Returns a new list without the soft-deleted names. A null input returns null.
			return (from roi in rois where !invalidRois.Contains(roi.UniqueName) select roi).ToList();
		}

		private void SetRoisMeasurable(bool isMeasureEnabled)
		{
			// Sets measurement display on every stored copy. The measure-enable option is always
			// turned off.
			var renderedRois = PhysiologyHelper.GetElementsFromSubsetLayers(subsetMetadataNodes,
			                                                                PhysiologyHelper.InterestLayerUsages);
			if (renderedRois == null)
			{
				return;
			}

			foreach (var roi in renderedRois)
			{
				roi.IsMeasurementVisible = isMeasureEnabled;
				roi.CanMeasureEnable = false;
			}
		}

		private void BackupAllRois()
		{
			// Deep-copies the stored nodes with their layers, so later edits do not alter the
			// snapshot.
			backupMetadataNodes = PhysiologyHelper.CloneImageMetadataNodesWithLayers(subsetMetadataNodes);
		}

		/// <summary>
		/// Applies ROI changes made while the view was inactive. Nothing happens without a snapshot
		/// or an image.
		/// </summary>
		private void EvaluateExternalRoisChange()
		{
			if (backupMetadataNodes == null || PhysiologyMeasurementOperator.ImageData == null)
			{
				return;
			}

			var isRoiChanged = false;
			// During an experiment, every snapshot node is diffed against all ROIs in the image's
			// current layers. Added and modified ROIs are split into nodes as edits at the shown
			// time point.
			if (ExperimentHelper.IsExperimentRunning(PhysiologyMeasurementOperator.ImageData))
			{
				foreach (var backupNode in backupMetadataNodes)
				{
					var backupRois = backupNode.Layers.GetAllElements();
					var currentRois = PhysiologyMeasurementOperator.ImageData.Metadata.Layers.GetAllElements();
					var addedRois = new List<GraphicElement>();
					var removedRois = new List<GraphicElement>();
					var modifiedRois = new List<GraphicElement>();
					FindAddedRois(backupRois, currentRois, addedRois);
					FindRemovedRois(backupRois, currentRois, removedRois);
					FindModifiedRois(backupRois, currentRois, modifiedRois);
					if (addedRois.Count > 0 || removedRois.Count > 0)
					{
						isRoiChanged = true;
					}
					// Although the removed roi has have same name with the added, 
					// we treat the rois which have been removed from the changed elements
					var totalChangedRois = new List<GraphicElement> ();
					totalChangedRois.AddRange(addedRois);
					totalChangedRois.AddRange(modifiedRois);
					HandleChangedElements(totalChangedRois);
					HandleExternalRoisChange(backupNode.Bounds, addedRois, removedRois, modifiedRois);
				}
			}
			else
			{
				// Otherwise, only nodes with matching bounds are compared, so each time range is
				// diffed against its own snapshot.
				foreach (var backupNode in backupMetadataNodes)
				{
					var backupRois = backupNode.Layers.GetAllElements();
					foreach (var currentNode in
						PhysiologyMeasurementOperator.ImageData.Metadata.MetadataNodes)
					{
						if (!backupNode.Bounds.Matches(currentNode.Bounds))
						{
							continue;
						}

						var currentRois = currentNode.Layers.GetAllElements();
						var addedRois = new List<GraphicElement>();
						var removedRois = new List<GraphicElement>();
						var modifiedRois = new List<GraphicElement>();
						FindAddedRois(backupRois, currentRois, addedRois);
						FindRemovedRois(backupRois, currentRois, removedRois);
						FindModifiedRois(backupRois, currentRois, modifiedRois);
						if (addedRois.Count > 0 || removedRois.Count > 0)
						{
							isRoiChanged = true;
						}
						HandleExternalRoisChange(backupNode.Bounds, addedRois, removedRois, modifiedRois);
					}
				}
			}
			// Any add or remove rebuilds the shown layers from the stored nodes.
			if (isRoiChanged)
			{
				SetRoisInActiveLayer(PhysiologyMeasurementOperator.ImageData);
			}
		}

		private void HandleExternalRoisChange(SubsetBounds bounds, IList<GraphicElement> addedRois, IList<GraphicElement> removedRois, IList<GraphicElement> modifiedRois)
		{
			var validateDisplayId = false;
			var invalidateDisplayId = false;

			// Validity is updated before ids are renumbered once. Removals are then reported with
			// false, so ids are not renumbered a second time.
			if (addedRois != null && addedRois.Count > 0)
			{
				validateDisplayId = true;
				foreach (var roi in addedRois)
				{
					SetValid(roi);
				}
			}

			if (removedRois != null && removedRois.Count > 0)
			{
				invalidateDisplayId = true;
				foreach (var roi in removedRois)
				{
					SetInvalid(roi);
				}
			}

			if (validateDisplayId || invalidateDisplayId)
			{
				ResetRoisDisplayIds();
			}

			if (validateDisplayId)
			{
				HandleAddedElements(addedRois, bounds);
			}

			if (invalidateDisplayId)
			{
				HandleRemovedElements(removedRois,false);
			}

			if (PhysiologyMeasurementOperator.ImageData == null)
				return;
			// Modified ROIs are re-measured from the node's start to the image end. Bounds at
			// StartT 20 on an image with StartT 0 and SizeT 100 give the range (20, 80).
			if (modifiedRois != null && modifiedRois.Count > 0 && bounds != null &&
				PhysiologyMeasurementOperator.ImageData != null &&
			    !ExperimentHelper.IsExperimentRunning(PhysiologyMeasurementOperator.ImageData))
			{
				var reTimeRange = new ImageDimensionRange(ImageDimension.T, bounds.StartT, PhysiologyMeasurementOperator.ImageData.Bounds.SizeT + PhysiologyMeasurementOperator.ImageData.Bounds.StartT - bounds.StartT);
				PhysiologyMeasurementOperator.MakeMeasurementAsync(modifiedRois, reTimeRange, null);
			}
		}

		/// <summary>
		///	Find new address roi(newly added)
		/// </summary>
		private void FindAddedRois(IList<GraphicElement> backupRois, IList<GraphicElement> currentRois, List<GraphicElement> addedRois)
		{
			// An empty snapshot makes every current ROI an added one. Each added ROI is named if
			// needed, gets its features selected, and has its measurement display turned on.
			if (addedRois == null)
			{
				return;
			}

			if (backupRois == null || backupRois.Count < 1)
			{
				if (currentRois != null && currentRois.Count > 0)
				{
					foreach (var currentRoi in currentRois)
					{
						if (string.IsNullOrEmpty(currentRoi.UniqueName))
						{
							currentRoi.UniqueName = Guid.NewGuid().ToString();
						}
						SetMeasurementFeatures(currentRoi);
						currentRoi.IsMeasurementVisible = true;
						addedRois.Add(currentRoi);
					}
				}
			}
			else
			{
				foreach (var currentRoi in currentRois)
				{
					// Matching is by unique name only. A ROI whose name is missing from the
					// snapshot counts as added.
					var found = backupRois.Any((backupRoi => String.Equals(backupRoi.UniqueName, currentRoi.UniqueName, StringComparison.Ordinal)));
					if (!found)
					{
						if (string.IsNullOrEmpty(currentRoi.UniqueName))
						{
							currentRoi.UniqueName = Guid.NewGuid().ToString();
						}
						SetMeasurementFeatures(currentRoi);
						currentRoi.IsMeasurementVisible = true;
						addedRois.Add(currentRoi);
					}
				}
			}
		}

		private void FindRemovedRois(IList<GraphicElement> backupRois, IList<GraphicElement> currentRois, List<GraphicElement> removedRois)
		{
			// Empty current ROIs make every snapshot ROI a removed one. Otherwise, a snapshot name
			// missing from the current ROIs is removed.
			if (removedRois == null)
			{
				return;
			}

			if (currentRois == null || currentRois.Count < 1)
			{
				if (backupRois != null && backupRois.Count > 0)
				{
					removedRois.AddRange(backupRois);
				}
			}
			else
			{
				foreach (var backupRoi in backupRois)
				{
			       	var found = currentRois.Any((currentRoi => String.Equals(backupRoi.UniqueName, currentRoi.UniqueName, StringComparison.Ordinal)));
					if (!found)
					{
						removedRois.Add(backupRoi);
					}
				}
			}
		}

		private void FindModifiedRois(IList<GraphicElement> backupRois,
		                              IList<GraphicElement> currentRois,
		                              List<GraphicElement> modifiedRois)
		{
			// Compares rendered geometry for same-name pairs. Changed ones have their measurement
			// display turned on and are collected once each.
			if (modifiedRois == null || backupRois == null || currentRois == null)
			{
				return;
			}

			foreach (var backupRoi in backupRois)
			{
				foreach (var currentRoi in currentRois)
				{
					if (String.Equals(backupRoi.UniqueName, currentRoi.UniqueName, StringComparison.Ordinal))
					{
						var oldGeometry = InteractiveMeasurementHelper.GetRenderGeometry(backupRoi);
						var newGeometry = InteractiveMeasurementHelper.GetRenderGeometry(currentRoi);
						if (!InteractiveMeasurementHelper.IsGeometryChanged(oldGeometry, newGeometry))
						{
							break;
						}
						currentRoi.IsMeasurementVisible = true;
						modifiedRois.Add(currentRoi);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Selects overlay ROIs whose unique name appears inside any selected key. Soft-deleted
		/// ROIs are never selected.
		/// </summary>
		private void SyncSelectedDatasWithRois(IEnumerable<string> selectedDataKeys)
		{
			if (ActiveOverlay == null || selectedDataKeys == null)
			{
				return;
			}

			var selectedRois = new GraphicElementCollection();
			var sourceLayers = GetMeasureLayersFrom(ActiveOverlay);
			if (sourceLayers != null)
			{
				var validRois = GetValidRois(sourceLayers.GetAllElements());
				if (validRois != null)
				{
					foreach (var roi in validRois)
					{
						foreach (var dataKey in selectedDataKeys)
						{
							if (dataKey != null && dataKey.Contains(roi.UniqueName))
							{
								selectedRois.Add(roi);
								break;
							}
						}
					}
				}
			}

			// The overlay selection is always replaced. The extra notification fires only when
			// something matched or no keys were given, so clearing the table selection also clears
			// the image selection.
			ActiveOverlay.SelectedElements = selectedRois;
			if (selectedRois.Count != 0 || selectedDataKeys.Count() == 0)
			{
				ActiveOverlay.RaisePropertyChanged("SelectedElements");
			}
		}

		private void InitializeSetupRois(ImageDocument imageDocument)
		{
			if (imageDocument == null)
			{
				return;
			}

			// Replaces the stored nodes with one node over the whole image, holding cloned
			// background and then measure layers. A usage with no elements adds no layer.
			var node = new ImageMetadataNode(imageDocument.Bounds.Clone());
			var layer = CloneLayerFrom(imageDocument.Metadata.Layers,
			                           PhysiologyHelper.BackgroundLayerUsage);
			if (layer != null)
			{
				node.Layers.Add(layer);
			}
			layer = CloneLayerFrom(imageDocument.Metadata.Layers, PhysiologyHelper.MeasureLayerUsage);
			if (layer != null)
			{
				node.Layers.Add(layer);
			}
			subsetMetadataNodes = new ImageMetadataNodeCollection {node};
		}

		private GraphicLayer CloneLayerFrom(GraphicLayerCollection layers, string layerUsage)
		{
			if (layers == null)
			{
				return null;
			}

			// Returns a new layer of the given usage with clones of all matching elements, or null
			// when there are none.
			var sourceLayers = layers.FindLayers(layerUsage);
			var elements = sourceLayers != null ? sourceLayers.GetAllElements() : null;
			if (elements != null && elements.Count > 0)
			{
				var bgLayer = new GraphicLayer(layerUsage) {Usage = layerUsage};
				foreach (var element in elements)
				{
					bgLayer.Elements.Add(element.Clone());
				}

				return bgLayer;
			}

			return null;
		}
		#region New Ratio Workflow
		private void OnRatioSetupChanged()
		{
			// Applies the chosen setup's correction at once, so switching setups never leaves the
			// old mode active.
			ResetBackgroundCorrectionMode(RatioSetup);
		}


		private void OnRatioSetupPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the correction choice matters here. Other ratio setup changes are ignored.
			if (String.Equals(e.PropertyName, "SelectedBackgroundCorrection", StringComparison.Ordinal))
			{
				ResetBackgroundCorrectionMode(sender as RatioSetup);
			}
		}

		private void ResetBackgroundCorrectionMode(RatioSetup currentRatioSetuo)
		{
			if (currentRatioSetuo != null)
			{
				// Maps the ratio choice to a correction mode: None to NoCorrection, Roi to
				// BackgroundImage, ConstantIntegerValue to Offset. The setter refreshes the display only when the
				// mode actually changes.
				switch (currentRatioSetuo.SelectedBackgroundCorrection)
				{
					case RatioSetup.RatioBackgroundCorrection.None:
						BackgroundCorrectionMode =
							PhysiologyCorrectionMode.NoCorrection;
						break;

					case RatioSetup.RatioBackgroundCorrection.Roi:
						BackgroundCorrectionMode = PhysiologyCorrectionMode.BackgroundImage;
						break;

					case RatioSetup.RatioBackgroundCorrection.ConstantIntegerValue:
						BackgroundCorrectionMode = PhysiologyCorrectionMode.Offset;
						break;
				}
			}
		}
		#endregion
		#endregion
	}
}
