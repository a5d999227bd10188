/*
 * Swaps the displayed image for the output of a structured-illumination processing function
 * (SimDisplay), and runs it again whenever the view mode, correction, filter or normalization
 * settings change. Render requests go through GetRenderImageAccessor. GetStateBounds reduces the
 * visible region to a block of subblocks. BoundsCache records, per block, whether it needs
 * processing, is in progress or is cached. The function runs for an uncached block, and
 * OnSIMDisplayCompleted marks the block, keeps the result in viewImage and asks the host to
 * redraw. Document events feed the same state: data changes invalidate the view, and a
 * Thumbnail-then-ImageSubsetDefinitions property sequence turns on acquisition handling until
 * saving. An optional deconvolution path, reached through a view model loaded by reflection, is
 * given the same view image as output and takes over rendering until settings change; the
 * create-image command turns either result into a new document.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

using Zenlelio.Micro;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;


namespace CyriTix.View
{
	#region  Plugin

	internal class SIMViewerPlugin : ViewerPlugin
	{
		private readonly ICommand createImageCommand;
        /// <summary>
        /// Starts true and is recomputed by GetIsSIMBlock on every render request; it only feeds
        /// the IsSIMBlock notification.
        /// </summary>
        private bool isSIMBlock = true;

		#region [Construction and Destruction] 

        /// <summary>
        /// Builds the choice lists, creates the processing function and its cache, then applies the
        /// default settings. simDisplayFunction and boundsCache must exist before any property
        /// setter runs, because every setter writes through the function and resets the cache.
        /// </summary>
        public SIMViewerPlugin()
		{
			// Each pair is an enum value followed by a resource key with a fallback text after the
			// bar.
			viewModeListItems = new MetadataListItemCollection(SimViewMode.Sectioned, "@ApoTomeProcessingMode_Sectioned|Sectioned",
			                                                   SimViewMode.Widefield, "@ApoTomeProcessingMode_Widefield|Widefield",
			                                                   SimViewMode.RawData, "@ApoTomeProcessingMode_RawData|RawData");
			correctionModeListItems =
				new MetadataListItemCollection(SimCorrectionMode.None, "@SimCorrectionMode_None|None",
				                               SimCorrectionMode.LocalIntensity, "@SimCorrectionMode_LocalIntensity|LocalIntensity",
				                               SimCorrectionMode.GlobalIntensity, "@SimCorrectionMode_GlobalIntensity|GlobalIntensity",
				                               SimCorrectionMode.GlobalPhase, "@SimCorrectionMode_GlobalPhase|GlobalPhase",
				                               SimCorrectionMode.GlobalPhaseAndIntensity,"@SimCorrectionMode_GlobalPhaseAndIntensity|GlobalPhaseAndIntensity",
				                               SimCorrectionMode.GlobalPhaseAndLocalIntensity, "@SimCorrectionMode_GlobalPhaseAndLocalIntensity|GlobalPhaseAndLocalIntensity");
			// These three lists are read in parallel by FilterIndex: row i of each describes the
			// same filter. They must keep the same length and order.
			filterIndexItems = DeconvolutionApplication.LoadMetaDataFromStringResource("ApoTomeFilter", "Index", "0");
			filterSizeItems = DeconvolutionApplication.LoadMetaDataFromStringResource("ApoTomeFilter", "FilterSize", "0");
			filterComponentsItems = DeconvolutionApplication.LoadMetaDataFromStringResource("ApoTomeFilter", "FilterComponents", "0");
			infoItems = new MetadataListItemCollection();

			simDisplayFunction  = new SimDisplay();
			boundsCache = new BoundsCache(this);
			// Defaults are written straight to the function, not through the plugin setters, so no
			// notification, cache reset or redraw happens during construction.
			simDisplayFunction.ViewMode = SimViewMode.Sectioned;
			simDisplayFunction.CorrectionMode = SimCorrectionMode.LocalIntensity;

			FilterIndex = 0;
			createImageCommand = new RelayCommand(CreateImageImpl);

			// Goes through EnableCorrection and so through CorrectionMode. This is why it runs
			// last, once the function and the cache exist.
			SIMViewerPlugin_ApoTome();
		}

		/// <summary>
		/// The finalizer detaches the three document handlers from whatever input the function
		/// still holds, so that document stops calling back into this plugin.
		/// </summary>
		~SIMViewerPlugin()
		{
			DocumentBase documentBase = simDisplayFunction.Input as DocumentBase;
			if (documentBase != null)
			{
				documentBase.DataChanged -= DocumentDataChanged;
				documentBase.PropertyChanged -= DocumentPropertyChanged;
				documentBase.Closed -= DocumentClosed;
			}
		}

		#endregion

        #region [Settings]

		// -----------------------------------
		// ViewMode
		// SimCorrectionMode
		// UseGratingFilter
		// FilterSize
		// FilterComponents
		// -----------------------------------

		public MetadataListItemCollection ViewModeListItems
		{
			get { return viewModeListItems; }
		}

		public MetadataListItemCollection CorrectionModeListItems
		{
			get { return correctionModeListItems; }
		}

		public MetadataListItemCollection FilterIndexItems
		{
			get { return filterIndexItems; }
		}

		public MetadataListItemCollection InfoItems
		{
			get { return infoItems; }
		}

		/// <summary>
		/// Shows the grating info panel only when the last cached block produced at least one info
		/// row.
		/// </summary>
		public Visibility InfoItemsVisibility
		{
			get { return infoItems.Count > 0 ? Visibility.Visible : Visibility.Collapsed; }
		}

		/// <summary>
		/// Each settings setter follows the same order. It marks the view invalid, writes to the
		/// function, notifies, sets every cache entry back to NeedsProcessing and asks for a new
		/// bitmap. The redraw that follows then finds no cached block and runs the function again.
		/// </summary>
		public SimViewMode ViewMode
		{
			get { return simDisplayFunction.ViewMode; }
			set
			{
				SimViewMode currentValue = simDisplayFunction.ViewMode;
				if (currentValue != value)
				{
					IsViewValid = false;
					simDisplayFunction.ViewMode = value;
					OnPropertyChanged("ViewMode");
					// CorrectionVisibility depends on the view mode, because correction controls
					// are hidden for raw data.
					OnPropertyChanged("CorrectionVisibility");
					boundsCache.ResetStates();
					RaiseNewBitmapAvailable();
				}
			}
		}

		public SimCorrectionMode CorrectionMode
		{
			get { return simDisplayFunction.CorrectionMode; }
			set
			{
				SimCorrectionMode currentValue = simDisplayFunction.CorrectionMode;
				if (currentValue != value)
				{
					IsViewValid = false;
					simDisplayFunction.CorrectionMode = value;
					OnPropertyChanged("CorrectionMode");
					boundsCache.ResetStates();
					RaiseNewBitmapAvailable();
				}
			}
		}

		/// <summary>
		/// Chooses a grating filter by its index. The index is looked up in filterIndexItems, and
		/// the size and components come from the same row of the two parallel lists. If no row
		/// matches, the previous size and components stay.
		/// </summary>
		public int FilterIndex
		{
			get { return simDisplayFunction.FilterParameters.Index; }
			set
			{
				if (simDisplayFunction.FilterParameters.Index != value)
				{
					IsViewValid = false;
					simDisplayFunction.FilterParameters.Index = value;
					for (int i = 0; i < filterIndexItems.Count; i++)
					{
						int filterIndex = PropertyConverter.GetInt32FromString(filterIndexItems[i].Value.ToString(), 0);
						if (filterIndex == value)
						{
							simDisplayFunction.FilterParameters.FilterSize = PropertyConverter.GetDoubleFromInvariantString(filterSizeItems[i].Value.ToString(), 0d);
							simDisplayFunction.FilterParameters.FilterComponents = PropertyConverter.GetInt32FromString(filterComponentsItems[i].Value.ToString(), 0);
							break;
						}
					}
					// The filter is active only when the chosen row gives a nonzero size or
					// nonzero components. For example, a row with size "0" and components "0"
					// turns filtering off.
					simDisplayFunction.FilterParameters.UseFilter =
						simDisplayFunction.FilterParameters.FilterSize != 0 || simDisplayFunction.FilterParameters.FilterComponents != 0;
					OnPropertyChanged("FilterIndex");
					boundsCache.ResetStates();
					RaiseNewBitmapAvailable();
				}
			}
		}

		public bool Normalization
		{
			get { return simDisplayFunction.UseNormalization; }
			set
			{
				if (simDisplayFunction.UseNormalization != value)
				{
					IsViewValid = false;
					simDisplayFunction.UseNormalization = value;
					OnPropertyChanged("Normalization");
					boundsCache.ResetStates();
					RaiseNewBitmapAvailable();
				}
			}
		}

        #endregion

		#region [IViewerPlugin]

		/// <summary>
		/// Reports the raw flag to the host. IsViewValid also returns false while deconvolution is
		/// running.
		/// </summary>
		public override bool IsRenderedViewValid
		{
			get { return isViewValid; }
		}

		/// <summary>
		/// Reads false while deconvolution runs, so the UI treats the view as stale during that
		/// time.
		/// </summary>
		public bool IsViewValid
		{
            get { return isViewValid && !dcvRunning; }
			set
			{
				if (isViewValid != value)
				{
					// Any invalidation drops the deconvolved image from view, so the next render
					// goes back through SIM processing.
					if (!value)
					{
						DcvImageInView = false;
					}
					isViewValid = value;
					OnPropertyChanged("IsViewValid");
					// EnableNonDcvRelatedControls is derived from the same flag, so bindings must
					// reread it.
					OnPropertyChanged("EnableNonDcvRelatedControls");
				}
			}
		}

        public bool IsSIMBlock
        {
            get { return isSIMBlock; }
            set
            {
                if (isSIMBlock != value)
                {
                    isSIMBlock = value;
                    OnPropertyChanged("IsSIMBlock");
                }
            }
        }

		public ICommand CreateImageCommand
		{
			get { return createImageCommand; }
		}

		/// <summary>
		/// The plugin never changes the image size; the processed view keeps the original extent.
		/// </summary>
		public override Size ChangeExtent(Size originalSize)
		{
			return originalSize;
		}

		/// <summary>
		/// Host-facing overload without an input accessor. For a single-scene view image the
		/// requested X/Y sizes are replaced by the view image's own sizes, while the start
		/// positions and other dimensions stay as requested. Multi-scene images take the bounds
		/// unchanged.
		/// </summary>
		public override ImageAccessor GetRenderImageAccessor(SubsetBounds bounds)
		{
			if (viewImage != null)
			{
				if (!viewImage.Bounds.IsMultiScene)
				{
					SubsetBounds newBounds = bounds.Clone();
					newBounds.SizeX = viewImage.Bounds.SizeX;
					newBounds.SizeY = viewImage.Bounds.SizeY;
					return viewImage.CreateAccessor(newBounds);
				}
				else
				{
					return viewImage.CreateAccessor(bounds);
				}
			}
			return null;
		}

		/// <summary>
		/// Thumbnails always show the default processing. When the user's settings differ from the
		/// defaults, a separate default-configured plugin renders the thumbnail, so the main view's
		/// cache and output are left alone.
		/// </summary>
		public override BitmapSource GetThumbnail(ImageAccessor imageAccessor, int size, DisplaySetting displaySetting)
		{
			ImageDocument viewDocument = null;
			if (!IsDefaultParameters())
			{
				thumbnailPlugin.GetRenderImageAccessor(imageAccessor, imageAccessor.Bounds, false);
				viewDocument = thumbnailPlugin.viewImage;
			}
			else
			{
				GetRenderImageAccessor(imageAccessor, imageAccessor.Bounds, false);
				viewDocument = viewImage;
			}
			
			if (viewDocument != null && (viewDocument == viewImage ? this.isViewValid : thumbnailPlugin.isViewValid))
			{
				SubsetBounds viewBounds = viewDocument.Bounds.Clone();
				// Each side is limited to 10000 pixels before scaling.
				viewBounds.SizeX = Math.Min(10000, viewBounds.SizeX);
				viewBounds.SizeY = Math.Min(10000, viewBounds.SizeY);
				// The scale maps the longer side onto the requested thumbnail size. For example,
				// size 256 on a 2048 x 1024 view gives 256 / 2048 = 0.125.
				return viewDocument.CreateAccessor().GetBitmapSource(viewBounds, displaySetting, (double)size / Math.Max(viewBounds.SizeX, viewBounds.SizeY));
			}
			return null;
		}

		/// <summary>
		/// Decides from the new view model's type name whether processing must cover the whole Z
		/// stack or only the visible plane. Type names not listed leave fullStack as it is.
		/// </summary>
		public override void OnChangeViewModel(object viewModel)
		{
			base.OnChangeViewModel(viewModel);

			Type type = viewModel.GetType();
            // The old value is kept so the cache is only reset on an actual switch between stack
            // and plane views.
            bool changed = fullStack;
			switch (type.Name)
			{
				case "ImagePhysiologyViewModel":
                case "ImageColocalizationViewModel":
                case "Image3dViewModel":
                case "ImageCutViewModel":
                case "ImageGalleryViewModel":
                case "ImageOrthoViewModel":
                case "ImageOverlayView":
                    fullStack = true;
					break;
				case "Image2dViewModel":
				case "Image2_5dViewModel":
				case "ImageHistogramViewModel":
				case "Image2DProfileViewModel":
				case "Image2dMeasureViewModel":
				case "ImageInfoViewModel":
				case "ImageSplitViewModel":
					fullStack = false;
					break;
			}
            if (changed != fullStack)
            {
                // When moving to a plane view (fullStack false), reuseCachedItems is true. The
                // largest fully cached block, such as a whole Z stack, then stays cached and its
                // single Z and T slices are registered as cached too, so no reprocessing is
                // needed.
                boundsCache.ResetStates(!fullStack);
                // A displayed deconvolution result is kept; only the SIM view is invalidated and
                // redrawn.
                if (!dcvImageInView)
                {
                    IsViewValid = false;
                    RaiseNewBitmapAvailable();
                }
            }
		}

		/// <summary>
		/// Raw data shows every H position of the reference image. The processed modes request only
		/// the H index 0.
		/// </summary>
		public override SubsetBounds GetRenderBounds(CyriTix.ImageDocument referenceImageDocument)
		{
			if (referenceImageDocument != null
				&& simDisplayFunction != null)
			{
				if (simDisplayFunction.ProcessingMode == ApoTomeProcessingMode.RawData)
				{
					return referenceImageDocument.Bounds;
				}
				else
				{
					SubsetBounds boundsH = referenceImageDocument.Bounds.Clone();
					boundsH.StartH = 0;
					boundsH.SizeH = 1;
					return boundsH;
				}
			}
			return base.GetRenderBounds(referenceImageDocument);
		}

		/// <summary>
		/// Main render path. It turns the requested region into a block, checks the block's cache
		/// state, starts the SIM function for uncached blocks, and returns the view image once it
		/// is valid. While work is pending it returns null, and the completion handler triggers a
		/// new redraw.
		/// </summary>
		public override ImageAccessor GetRenderImageAccessor(ImageAccessor imageAccessor, SubsetBounds bounds, bool asynchronous)
		{
			// if there is a dcv image that was automatically created, make this one the render image
			if (dcvImageInView)
			{
				// The deconvolution output was given viewImage as its target in EnableDcv, so the
				// same document is shown.
				return viewImage.CreateAccessor().CreateAccessor(bounds);
			}

			// stateBounds is the set of subblocks touching the visible region, widened as
			// GetStateBounds decides. A null result means no subblocks, or an acquisition whose H
			// positions are still incomplete.
			SubsetBounds stateBounds = GetStateBounds(imageAccessor, bounds);
			if (stateBounds == null || stateBounds.SizeX < 5 || stateBounds.SizeY < 5)
			{
				// Regions under 5 pixels on a side are not processed. The plain input is shown
				// only when no subblocks exist at all; otherwise nothing is returned.
				return noSubblocks ? imageAccessor.CreateAccessor(bounds) : null;
			}

			// GetState may also copy the block's saved grating info into InfoItems as a side
			// effect. Any block not yet cached is marked InProgress and forces a run below.
			if (boundsCache.GetState(stateBounds) != BoundsCache.CacheState.Cached)
			{
				isViewValid = false;
                boundsCache.SetState(stateBounds, BoundsCache.CacheState.InProgress);
			}

            IsSIMBlock = GetIsSIMBlock(imageAccessor);

			if (!isViewValid)
			{
				// Only one SIM run at a time; later requests return null until
				// OnSIMDisplayCompleted clears isRunning and redraws.
				if (isRunning)
				{
					return null;
				}

				simDisplayFunction.RoiBounds = stateBounds;

				// remove the events when ImageDocument changes
				DocumentBase documentBase = simDisplayFunction.Input as DocumentBase;
				if (documentBase != null)
				{
					documentBase.DataChanged -= DocumentDataChanged;
					documentBase.PropertyChanged -= DocumentPropertyChanged;
					documentBase.Closed -= DocumentClosed;
				}
				// Handlers are moved from the previous input document to the new one, so data and
				// property changes are only heard from the document being processed.
				simDisplayFunction.Input = imageAccessor.Container;
				// After the first run the function writes into the existing view image instead of
				// creating a new document each time.
				if (viewImage != null)
				{
					simDisplayFunction.Output = viewImage;
				}

				// Re-add the events when ImageDocument changes is finished
				simDisplayFunction.Completed -= OnSIMDisplayCompleted;
				simDisplayFunction.Completed += OnSIMDisplayCompleted;
				documentBase = simDisplayFunction.Input as DocumentBase;
				if (documentBase != null)
				{
					documentBase.DataChanged += DocumentDataChanged;
					documentBase.PropertyChanged += DocumentPropertyChanged;
					documentBase.Closed += DocumentClosed;
				}

				functionWatcher.BeginWatch(simDisplayFunction);
				if (!isRunning)
				{
					isRunning = true;
					// In the asynchronous case the method returns null below, because isViewValid
					// stays false until completion.
					if (asynchronous)
					{
						simDisplayFunction.ExecuteAsync(true);
					}
					else
					{
						simDisplayFunction.Execute();
					}
				}
			}

			// Only a finished, valid result is handed out, as an accessor limited to the requested
			// bounds.
			if (viewImage != null
				&& isViewValid)
			{
				return viewImage.CreateAccessor().CreateAccessor(bounds);
			}

			return null;
		}

		/// <summary>
		/// Pixel readout from the processed view. Coordinates outside the view image, or the
		/// absence of a view image, give the text "-".
		/// </summary>
		public override object ReadPixel(ImageAccessor imageAccessor, int positionX, int positionY)
		{
			if (viewImage == null
				|| positionX >= viewImage.Bounds.SizeX
				|| positionY >= viewImage.Bounds.SizeY
				|| positionX < 0
				|| positionY < 0)
			{
				return "-";
			}

			// Cloning the accessor's bounds keeps its channel, Z, T and other positions, and
			// narrows only X and Y to the single pixel.
			SubsetBounds positionBounds = imageAccessor.Bounds.Clone();
			positionBounds.StartX = positionX;
			positionBounds.SizeX = 1;
			positionBounds.StartY = positionY;
			positionBounds.SizeY = 1;

			return viewImage.CreateAccessor(positionBounds).ReadPixel(positionBounds);
		}

		#endregion

		// important members
		private readonly FunctionWatcher functionWatcher = new FunctionWatcher();
		/// <summary>
		/// The processing function shared by rendering, image creation and the deconvolution input;
		/// it lives as long as the plugin.
		/// </summary>
		private readonly SimDisplay simDisplayFunction;
		/// <summary>
		/// Cleared whenever settings change or a block is not cached, and set again by the SIM or
		/// deconvolution completion handler.
		/// </summary>
		private bool isViewValid;
		/// <summary>
		/// Set while the plugin itself raises a redraw, so DocumentDataChanged ignores the
		/// data-change events that redraw causes.
		/// </summary>
		private bool lockDocumentChanged;
		/// <summary>
		/// Guards against starting a second SIM run before the first one completes.
		/// </summary>
		private bool isRunning;
		/// <summary>
		/// True for views that need the whole Z range processed at once, such as 3D or gallery
		/// views; false for plane views.
		/// </summary>
		private bool fullStack;
		/// <summary>
		/// Set by GetStateBounds when the visible region holds no subblocks. Small regions then
		/// fall back to the raw input.
		/// </summary>
		private bool noSubblocks;
		/// <summary>
		/// True while an acquisition seems to be running: H positions are still incomplete, or the
		/// acquisition property-change sequence was seen. Phase/intensity correction is switched
		/// off during that time.
		/// </summary>
		private bool isInAcquisition;
		/// <summary>
		/// Shared output document. It is created by the first SIM run and reused by later runs and
		/// by deconvolution.
		/// </summary>
		private ImageDocument viewImage;
		private BoundsCache boundsCache;
		/// <summary>
		/// Created lazily by IsDefaultParameters with constructor defaults only; it is used to
		/// render thumbnails with default processing.
		/// </summary>
		private SIMViewerPlugin thumbnailPlugin;

		#region [Main function] 

		// main function
		[ImageProcessing(AffectedImageParts.Pixels | AffectedImageParts.ImageMetadata, CanProcessMultiBlockImages = true)]
		internal class SimDisplay : ApoTomeProcessing, IJobControl
		{
			/// <summary>
			/// Holds the UI filter choice. It is copied into the base class's grating filter
			/// properties only at the start of each run.
			/// </summary>
			private FilterParameter filterParameter;

			public SimDisplay()
			{
				filterParameter = new FilterParameter();

				// Registers the properties that take part in parameter handling of the function,
				// for example cloning in CreateSimDisplayImage and persistence.
				Metadata.Add(new FunctionPropertyMetadata("UseNormalization"));
				Metadata.Add(new FunctionPropertyMetadata("ViewMode"));
                Metadata.Add(new FunctionPropertyMetadata("FilterParameters"));
                Metadata.Add(new FunctionPropertyMetadata("CloneDisplaySettings"));
				Name = Localizer.Instance.GetString("ViewOptions_ApoTomeViewer", "ApoTome Display");
			}

			[FunctionProperty]
			public bool UseNormalization
			{
				// Normalization is either Auto (scaled to the range of the whole image) or none; any
				// other base normalization mode reads as false.
				get { return Normalization == NormalizeMode.Auto; }
				set { Normalization = value ? NormalizeMode.Auto : NormalizeMode.None; }
			}

			[FunctionProperty]
			public SimViewMode ViewMode
			{
				// Casts between SimViewMode and the base processing mode, so the two enums must
				// keep matching numeric values.
				get { return (SimViewMode)ProcessingMode; }
				set { ProcessingMode = (ApoTomeProcessingMode)value; }
			}

            [FunctionProperty]
			public FilterParameter FilterParameters
			{
				get { return filterParameter; }
				set { filterParameter = value; }
			}

            [FunctionProperty]
            public bool CloneDisplaySettings { get; set; }

			public GratingInfo Info
			{
				get { return GratingInfo; }
			}

			#region [ProcessingsPrimitives] 

			/// <summary>
			/// Creates an output document when none was given, for example for a standalone
			/// create-image run. The filter choice is then applied after the base preparation, so
			/// changes to FilterParameters only take effect on the next run.
			/// </summary>
			protected override void PreExecuteOverride()
			{
				if (Output == null)
				{
					Output = new ImageDocument();
				}

				base.PreExecuteOverride();

				UseGratingFilter = filterParameter.UseFilter;
				FilterSize = filterParameter.FilterSize;
				FilterComponents = (FourierFilterComponents)filterParameter.FilterComponents;
			}

            /// <summary>
            /// Exceptions from processing a single plane are caught and discarded, so they never
            /// leave this method.
            /// </summary>
            protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
            {
                try
                {
                    base.ExecuteImageAccessor2d(inputImageAccessor, outputImageAccessor);
                }
                catch
                {
                }
            }

            private bool ContainsNonSIMChannels(ImageDocument image)
            {
                DimensionChannelMetadataCollection channels = image.Metadata.Information.Image.Dimensions.Channels;
                foreach (ChannelSetting setting in image.Metadata.DisplaySetting.Channels)
                {
                    DimensionChannelMetadata channel = channels.Find(setting.Id);
                    if (channel != null
                        && channel.AcquisitionMode != AquisitionModeLiteral)
                    {
                        return true;
                    }
                }

                return false;
            }

			#endregion

			#region Filter Parameter

			/// <summary>
			/// Persistable filter choice: the list index plus the size and components derived from
			/// it, and whether filtering is on.
			/// </summary>
			public class FilterParameter : IXPersistable
			{
				#region Construction

				public FilterParameter()
				{
				}

				#endregion Construction

				#region Public Properties

				public bool UseFilter { get; set; }

				public double FilterSize { get; set; }

                public int FilterComponents { get; set; }

                public int Index { get; set; }

				#endregion Public Properties

				#region Overrides of Object

				/// <summary>
				/// Produces text such as "Filter 2: Size 1.5, Components …", with the components
				/// shown by their FourierFilterComponents name.
				/// </summary>
				public override string ToString()
				{
					return string.Format("Filter {0}: Size {1}, Components {2}", Index, FilterSize, (FourierFilterComponents)FilterComponents);
				}

				#endregion Overrides of Object

				#region Implementation of IXPersistable

				/// <summary>
				/// The current values are passed as defaults, so missing XML elements keep what the
				/// object already holds.
				/// </summary>
				void IXPersistable.LoadFromXml(IXStorage st)
				{
                    UseFilter = st.GetElementValue("UseFilter", UseFilter);
					FilterSize = st.GetElementValue("FilterSize", FilterSize);
					FilterComponents = st.GetElementValue("FilterComponents", FilterComponents);
                    Index = st.GetElementValue("Index", Index);
				}

				void IXPersistable.SaveToXml(IXStorage st)
				{
					st.AddElementValue("UseFilter", UseFilter);
					st.AddElementValue("FilterSize", FilterSize);
					st.AddElementValue("FilterComponents", FilterComponents);
                    st.AddElementValue("Index", Index);
				}

				#endregion Implementation of IXPersistable
			}

			#endregion
		}

		#endregion

		/// <summary>
		/// Tells whether the viewed block has a selected channel acquired with structured
		/// illumination. Returns false during acquisition, and before any grating info exists.
		/// </summary>
		private bool GetIsSIMBlock(ImageAccessor viewAccessor)
		{
			if (isInAcquisition || infoItems.Count == 0)
			{
				return false;
			}

			// The wrapper keeps only subblocks whose B start equals the viewed one, so its C range
			// describes the channels of that block.
			ImageDocumentWrapper blockDocument = new ImageDocumentWrapper((ImageDocument)viewAccessor.Container,
			                                                              subBlock => subBlock.Bounds.StartB == viewAccessor.Bounds.StartB);
			if (viewAccessor == null || blockDocument == null)
			{
				return false;
			}

			// Channel settings are numbered upward from the view's first channel. A setting counts
			// only when its number falls inside the block's C range; for example, StartC 0 with
			// block C range 0..1 checks the first two settings.
			int channelIndex = viewAccessor.Bounds.StartC;
			foreach (ChannelSetting setting in blockDocument.Metadata.DisplaySetting.Channels)
			{
				int index = channelIndex++;
				if (index >= blockDocument.Bounds.StartC && index < blockDocument.Bounds.StartC + blockDocument.Bounds.SizeC)
				{
					DimensionChannelMetadata channel = viewAccessor.Metadata.Information.Image.Dimensions.Channels.Find(setting.Id);
					ChannelSetting channelSetting = blockDocument.Metadata.DisplaySetting.Channels.FindById(setting.Id);
					if (channelSetting.IsSelected && channel.AcquisitionMode == AquisitionModeLiteral)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Turns the visible region into the block that is processed and cached, and updates
		/// noSubblocks and isInAcquisition on the way. A null result means there is nothing to
		/// process yet.
		/// </summary>
		private SubsetBounds GetStateBounds(ImageAccessor imageAccessor, SubsetBounds selectionBounds)
		{
			// get current view block
			ImageDocument imageDocument = imageAccessor.ContainerDocument;
			SubsetBounds docBounds = imageDocument.Bounds;

			// restrict to the portion of the image that is visible
			SubsetBounds blockBounds = selectionBounds.Clone();

			// Stack views need every Z plane, so the Z range is widened to the whole document.
			if (fullStack)
			{
				blockBounds.StartZ = docBounds.StartZ;
				blockBounds.SizeZ = docBounds.SizeZ;
			}

			// The expected H count comes from the metadata position list when it has one, because
			// during acquisition the document may still hold fewer H planes. Otherwise the
			// document's own SizeH is used.
			int orignalSizeH = docBounds.SizeH;
			DimensionsMetadata dimensions = imageDocument.Metadata.Information.Image.Dimensions;
			if (dimensions.HasH
				&& dimensions.H.HasValidData
				&& dimensions.H.Positions.HasList)
			{
				orignalSizeH = dimensions.H.Positions.List.NumberOfValues;
			}
			blockBounds.StartH = 0;
			blockBounds.SizeH = orignalSizeH;

			bool containsNonPartialRawBlocks = false;

			// The request always covers H from 0 to the expected count, so blocks with missing H
			// planes can be detected below.
			ImageSubBlockCollection viewBlocks = imageDocument.SubBlocks.GetSubset(blockBounds, 1d, 0.001);
			if (viewBlocks.Count == 0)
			{
				noSubblocks = true;
				return null;
			}
			else
			{
				noSubblocks = false;
			}

			SubsetBounds stateBounds = viewBlocks.Bounds.Clone();
			// Without valid H there can be no partial H acquisition, so acquisition handling is
			// turned off.
			if (!stateBounds.ValidH)
			{
				isInAcquisition = false;
			}
			// During a multi-tile acquisition, each M index is tried in turn. The first tile not
			// yet in the cache becomes the block; if all are cached, the last non-empty tile is
			// used.
			if (isInAcquisition
				&& blockBounds.SizeM > 1)
			{
				for (int i = 0; i < blockBounds.SizeM; i++)
				{
					ImageSubBlockCollection blocks = viewBlocks.GetSubset(new SubsetBounds { StartM = i });
					if (blocks.Count != 0)
					{
						stateBounds = blocks.Bounds.Clone();
						foreach (ImageDimension dim in stateBounds.GetContainedDimensions(false))
						{
							stateBounds.SetValid(dim, docBounds.GetSize(dim) > 1);
						}
						if (!boundsCache.Contains(stateBounds, true))
						{
							break;
						}
					}
				}
			}
			else
			{
				// Only dimensions the document really spans (size above 1) stay valid, so equal
				// blocks from different requests produce the same cache key.
				foreach (ImageDimension dim in stateBounds.GetContainedDimensions(false))
				{
					int size = docBounds.GetSize(dim);
					// A dimension outside X, Y and H with more than one entry shows that the image
					// is more than a single raw block. This stops the partial-H check below from
					// treating it as an acquisition.
					if (!isInAcquisition
						&& dim != ImageDimension.H
						&& dim != ImageDimension.X
						&& dim != ImageDimension.Y
						&& size > 1)
					{
						containsNonPartialRawBlocks = true;
					}
					stateBounds.SetValid(dim, size > 1);
				}
			}

			// Fewer H planes than expected means the acquisition is still writing them. For
			// example, 3 of 5 positions present gives SizeH 3 < 5, so processing waits and
			// acquisition handling is switched on.
			if (stateBounds.ValidH
				&& stateBounds.SizeH < orignalSizeH
				&& !containsNonPartialRawBlocks)
			{
				isInAcquisition = true;
				return null;
			}

			return stateBounds;
		}

		/// <summary>
		/// Compares the current settings with a plugin built only with constructor defaults. During
		/// acquisition, correction is left out of the comparison, because acquisition forces it to
		/// None.
		/// </summary>
		private bool IsDefaultParameters()
		{
			if (thumbnailPlugin == null)
			{
				thumbnailPlugin = new SIMViewerPlugin();
			}

			if (ViewMode != thumbnailPlugin.ViewMode
				|| FilterIndex != thumbnailPlugin.FilterIndex
				|| (!isInAcquisition && CorrectionMode != thumbnailPlugin.CorrectionMode)
				|| Normalization != thumbnailPlugin.Normalization)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Builds the grating info rows for the last processed input. Phases and the acquired
		/// grating period come from the acquisition metadata. Rotation, period and lines per mm
		/// come from the function's measured GratingInfo, only when there are more than two H
		/// planes, and NaN values are skipped.
		/// </summary>
		private static MetadataListItemCollection GatherInfoItemValues(SimDisplay displayFunction)
		{
			MetadataListItemCollection items = new MetadataListItemCollection();
			ImageDocument inputDocument = displayFunction.Input as ImageDocument;
			if (inputDocument != null)
			{
				SIMAcquisitionMetadataAccessor acquisitionAccessor = new SIMAcquisitionMetadataAccessor(inputDocument.Metadata);
				if (acquisitionAccessor.HasSIMData)
				{
					items.Add(new MetadataListItem(acquisitionAccessor.PhaseAnglesString, Localizer.Instance.GetString("SIMDisplayOptionsControl_ModulationPhases", "ModulationPhases")));
					if (acquisitionAccessor.HasGratingPeriod)
					{
						// "g5" keeps five significant digits, so 12.3456789 is shown as "12.346"
						// in the current UI culture.
						string gratingPeriodImage = string.Format(CultureInfo.CurrentUICulture, "{0:g5}", acquisitionAccessor.GratingPeriod);
						items.Add(new MetadataListItem(gratingPeriodImage + " Pixels/Period", Localizer.Instance.GetString("SIMDisplayOptionsControl_GratingPeriodImage", "GratingPeriodImage")));
					}
				}

				GratingInfo gratingInfo = displayFunction.Info;
				if (inputDocument.Bounds.SizeH > 2 && gratingInfo != null)
				{
					if (!double.IsNaN(gratingInfo.GratingRotation))
					{
						// "g3" keeps three significant digits, so a rotation of 45.678 is shown as
						// "45.7°".
						string rotation = string.Format(CultureInfo.CurrentUICulture, "{0:g3}", gratingInfo.GratingRotation);
						items.Add(new MetadataListItem(rotation + "°", Localizer.Instance.GetString("SIMDisplayOptionsControl_GratingRotation", "GratingRotation")));
					}
					if (!double.IsNaN(gratingInfo.GratingPeriod))
					{
						string period = string.Format(CultureInfo.CurrentUICulture, "{0:g5}", gratingInfo.GratingPeriod);
						items.Add(new MetadataListItem(period + " Pixels/Period", Localizer.Instance.GetString("SIMDisplayOptionsControl_GratingPeriod", "GratingPeriod")));
					}
					if (!double.IsNaN(gratingInfo.GratingLinesPerMillimeter))
					{
						string frequency = string.Format(CultureInfo.CurrentUICulture, "{0:g5}", gratingInfo.GratingLinesPerMillimeter);
						items.Add(new MetadataListItem(frequency + " Lines/mm", Localizer.Instance.GetString("SIMDisplayOptionsControl_GratingFrequency", "GratingFrequency")));
					}
				}
			}
			return items;
		}

		/// <summary>
		/// Refills the existing collection that InfoItems returns instead of replacing it, so bound
		/// views see the change. Visibility and the grating frequency text are then re-announced.
		/// </summary>
		private void CopyInfoItems(MetadataListItemCollection source)
		{
			infoItems.Clear();
			foreach (MetadataListItem item in source)
			{
				infoItems.Add(item);
			}
			OnPropertyChanged("InfoItemsVisibility");
			OnPropertyChanged("GratingFrequency");
		}

		/// <summary>
		/// Creates a new document from the current settings. Nothing happens when there is no image
		/// input or the input is locked.
		/// </summary>
		private void CreateSimDisplayImage()
		{
			ImageDocument inputDocument = simDisplayFunction.Input as ImageDocument;
			if (inputDocument == null || inputDocument.IsLocked)
			{
				return;
			}

			// With deconvolution enabled and ready, deconvolution runs first, and
			// Function_Completed creates the image because createImageViaDcv is set.
			if (EnableDcv && EnableDcvApplyButton)
			{
				createImageViaDcv = true;
				ApplyDcv = true;
				return;
			}

			// The function view model is created by assembly and type name and used late-bound
			// through dynamic, so its Function property and ExecuteFunction method are only
			// resolved at run time.
			dynamic function = Activator.CreateInstance("Zenlelio.Micro.Processing.GUI", "Zenlelio.Micro.Processing.ViewModels.FunctionViewModel").Unwrap();
			if (function != null)
			{
				// A parameter copy is used so the viewer's own function, with its ROI and output,
				// stays untouched. A null RoiBounds processes the whole image, and display
				// settings are copied to the result.
				SimDisplay createImageFunction = (SimDisplay)simDisplayFunction.CloneParameters(true, false);
				createImageFunction.CloneDisplaySettings = true;
				createImageFunction.RoiBounds = null;
				function.Function = createImageFunction;
				function.ExecuteFunction();
			}
		}

		#region Implementation of ICreateImage 

		/// <summary>
		/// Bound command handler: when a deconvolved image is on screen it is saved; otherwise a
		/// SIM result image is created.
		/// </summary>
		private void CreateImageImpl(object parameter)
		{
			if (dcvImageInView)
			{
				dcvViewModel.CreateImage();
			}
			else
			{
				CreateSimDisplayImage();
			}
		}

		#endregion 

		#region [Event Handler] 

		/// <summary>
		/// Finishes a SIM run. It takes the output as the view image, records the block's cache
		/// state and triggers a redraw that GetRenderImageAccessor now answers from the cache.
		/// </summary>
		protected void OnSIMDisplayCompleted(object sender, FunctionCompletedEventArgs e)
		{
            // Detached here and attached again before every run, so each run completes exactly
            // once for this plugin.
            simDisplayFunction.Completed -= OnSIMDisplayCompleted;
			isRunning = false;

			// Only the first output becomes viewImage. Later runs are given viewImage as their
			// output, and clearing Output keeps the function from holding on to the document.
			if (simDisplayFunction.Output != null
				&& viewImage == null)
			{
				viewImage = (ImageDocument)simDisplayFunction.Output;
			}
			simDisplayFunction.Output = null;

			// Error sets the block back to NeedsProcessing so the next redraw tries again.
			// Finished marks it Cached, which also stores its grating info. Other statuses apart
			// from Aborted leave the cache entry as it is.
			switch (simDisplayFunction.CompletionStatus)
			{
				case CompletionStatus.ErrorOccurred:
					boundsCache.SetState(simDisplayFunction.RoiBounds, BoundsCache.CacheState.NeedsProcessing);
					break;
				case CompletionStatus.Normal:
					boundsCache.SetState(simDisplayFunction.RoiBounds, BoundsCache.CacheState.Cached);
					break;
				// An aborted run leaves the view invalid and triggers no redraw; isRunning is
				// already cleared, so the next request can start a new run.
				case CompletionStatus.Cancelled:
					return;
			}

			IsViewValid = true;
			// Redraws may change the document. The flag keeps DocumentDataChanged from
			// invalidating the view again in response.
			lockDocumentChanged = true;
			RaiseNewBitmapAvailable();
			lockDocumentChanged = false;
		}

		/// <summary>
		/// Invalidates the view when data changes in a region the cache holds no cached block for.
		/// Changes overlapping cached blocks keep the current result.
		/// </summary>
		protected void DocumentDataChanged(object sender, EventArgs args)
		{
			// Documents raise DataChanged with plain EventArgs; a change that names no hints counts as a change of all.
			var e = args as DataChangedEventArgs ?? new DataChangedEventArgs(DataChangeHints.All);
			if (!lockDocumentChanged && (e.Hints & (DataChangeHints.Bounds | DataChangeHints.Pixels)) != 0)
			{
				if (sender is CyriTix.ImageDocument)
				{
					CyriTix.ImageDocument imageDocument = ((CyriTix.ImageDocument)sender);

					SubsetBounds bounds = imageDocument.Bounds;
					if (bounds != null
						&& !boundsCache.IntersectsWith(bounds))
					{
						// Only the field is set, with no notification. The next render request
						// then sees the view as stale.
						isViewValid = false;
					}
				}
			}
		}

		/// <summary>
		/// Collects the order of Thumbnail and ImageSubsetDefinitions notifications to recognise an
		/// acquisition starting.
		/// </summary>
		private string eventDetectionSequence = String.Empty;
		protected void DocumentPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// thumbnail is calculated before all properties are set correctly, so the acquisition mode in channel collection fails with exception.
			if (e.PropertyName == "Thumbnail" || e.PropertyName == "ImageSubsetDefinitions")
			{
				// A Thumbnail notification always starts a new sequence.
				if (e.PropertyName == "Thumbnail")
				{
					eventDetectionSequence = String.Empty;
				}
				// The string grows only up to the 31 characters of the target sequence, so it
				// cannot grow without bound.
				if (eventDetectionSequence.Length < "ThumbnailImageSubsetDefinitions".Length)
				{
					eventDetectionSequence += e.PropertyName;
				}
				// Thumbnail followed by ImageSubsetDefinitions marks an acquisition. Correction is
				// turned off for as long as it lasts.
				if (eventDetectionSequence == "ThumbnailImageSubsetDefinitions")
				{
					isInAcquisition = true;
					CorrectionMode = SimCorrectionMode.None;
					eventDetectionSequence = String.Empty;
					return;
				}
			}
			else if (e.PropertyName == "IsSaving")
			{
				// Saving ends the acquisition. The sequence is cleared and correction goes back to
				// the default LocalIntensity.
				isInAcquisition = false;
				eventDetectionSequence = String.Empty;
				CorrectionMode = SimCorrectionMode.LocalIntensity;
			}
		}

		/// <summary>
		/// Detaches the data-change and close handlers from a closed document.
		/// </summary>
		protected void DocumentClosed(object sender, DocumentCloseEventArgs e)
		{
			DocumentBase documentBase = sender as DocumentBase;
			if (documentBase != null)
			{
				documentBase.DataChanged -= DocumentDataChanged;
				documentBase.Closed -= DocumentClosed;
			}
		}

		#endregion

		#region BoundsCache
		/// <summary>
		/// Tracks processing state per image block, keyed by the text form of the clipped bounds,
		/// and keeps each cached block's grating info so it can be shown again without
		/// reprocessing.
		/// </summary>
		internal class BoundsCache
		{
			/// <summary>
			/// A block moves from NeedsProcessing to InProgress when a run starts. It ends as
			/// Cached, or goes back to NeedsProcessing on error or when settings change.
			/// </summary>
			internal enum CacheState
			{
				NeedsProcessing,
				InProgress,
				Cached
			};

			/// <summary>
			/// Held weakly, so the cache does not keep the plugin alive; callbacks to the plugin
			/// are skipped once it has been collected.
			/// </summary>
			private WeakReference container;
			private CacheItems items;
			private SubsetBounds coverBounds;

			#region Construction
			public BoundsCache(SIMViewerPlugin container)
			{
				items = new CacheItems();
				this.container = new WeakReference(container);
			}
			#endregion

			/// <summary>
			/// Clipped bounds of the last SetState call. They are used to detect a change of block
			/// or scene, and as the reference for dimensionality updates.
			/// </summary>
			public SubsetBounds CurrentBounds
			{
				get;
				private set;
			}

			/// <summary>
			/// Returns the union of all cached bounds, starting from an empty bounds object.
			/// </summary>
			public SubsetBounds GetUnionBounds()
			{
				SubsetBounds bounds = new SubsetBounds();
				foreach (CacheItem item in items)
				{
					bounds.Union(item.Bounds);
				}
				return bounds;
			}

			/// <summary>
			/// Stores a copy of the covering bounds unless it matches the one held. ClipBounds
			/// keeps only the dimensions this cover spans.
			/// </summary>
			public void SetCoveringBounds(SubsetBounds coverBounds)
			{
				if (this.coverBounds != null
					&& this.coverBounds.Matches(coverBounds))
				{
					return;
				}
				this.coverBounds = coverBounds.Clone();
			}

			/// <summary>
			/// Keys are built from the clipped bounds, so adding the same block twice keeps the
			/// first entry.
			/// </summary>
			public void AddItem(SubsetBounds bounds)
			{
				SubsetBounds clipBounds = ClipBounds(bounds);
				if (!items.Contains(clipBounds.ToString()))
				{
					items.Add(new CacheItem(clipBounds));
				}
			}

			/// <summary>
			/// With updateDimensionalities set, existing keys may first be widened to the
			/// dimensions of the given bounds, so the lookup compares like with like.
			/// </summary>
			public bool Contains(SubsetBounds bounds, bool updateDimensionalities = false)
			{
				if (updateDimensionalities)
				{
					CheckUpdateDimensionality(bounds);
				}
				string key = ClipBounds(bounds).ToString();
				if (items.Contains(key))
				{
					return true;
				}
				return false;
			}

			/// <summary>
			/// Checks for any entry in the given state, Cached by default, that overlaps the
			/// clipped bounds.
			/// </summary>
			public bool IntersectsWith(SubsetBounds bounds, CacheState status = CacheState.Cached)
			{
				SubsetBounds clipBounds = ClipBounds(bounds);
				foreach (CacheItem item in items)
				{
					if (item.Bounds.IntersectsWith(clipBounds) && item.State == status)
					{
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Creates the entry if needed, then sets its state. A change of block (B) or scene (S)
			/// range compared with the last call resets the function's per-Z/T state.
			/// </summary>
			public void SetState(SubsetBounds bounds, CacheState state)
			{
				if (!Contains(bounds))
				{
					AddItem(bounds);
				}
				CacheItem item = GetCacheItem(bounds);
				item.State = state;
				SIMViewerPlugin plugin = container.Target as SIMViewerPlugin;
				if (plugin != null)
				{
					if (CurrentBounds != null)
					{
						if (CurrentBounds.StartB != bounds.StartB
							|| CurrentBounds.SizeB != bounds.SizeB
							|| CurrentBounds.StartS != bounds.StartS
							|| CurrentBounds.SizeS != bounds.SizeS)
						{
						    plugin.simDisplayFunction.ResetAllZT();
						}
					}
					CurrentBounds = ClipBounds(bounds);

					// The grating info is captured at the time the block becomes cached, from the
					// function's latest result.
					if (state == CacheState.Cached)
					{
						item.InfoItems = GatherInfoItemValues(plugin.simDisplayFunction);
					}
				}
			}

			/// <summary>
			/// Exact key first. When there is no exact match, a cached entry that fully covers the
			/// bounds is accepted, and failing that any covering entry. Only when nothing covers it
			/// is a new NeedsProcessing entry added. A cached answer with saved info also copies
			/// that info to the plugin.
			/// </summary>
			public CacheState GetState(SubsetBounds bounds)
			{
				CacheItem item = GetCacheItem(bounds);
				if (item == null)
				{
					// Keys may use fewer dimensions than these bounds, so they are widened before
					// the covering search.
					CheckUpdateDimensionality(bounds);
					item = GetFirstMatchingItem(bounds);
					if (item == null)
					{
						AddItem(bounds);
						return CacheState.NeedsProcessing;
					}
				}
				else
				{
					// An exact entry that is not cached can still be served by a larger covering
					// entry that is cached. For example, one Z plane inside a cached full stack.
					if (item.State != CacheState.Cached)
					{
						CacheItem result = GetFirstMatchingItem(item.Bounds, false);
						if (result != null)
						{
							item = result;
						}
					}
				}

				if (item.State == CacheState.Cached
					&& item.InfoItems != null)
				{
					SIMViewerPlugin plugin = container.Target as SIMViewerPlugin;
					if (plugin != null)
					{
						plugin.CopyInfoItems(item.InfoItems);
					}
				}
				
				return item.State;
			}

			/// <summary>
			/// Sets every entry back to NeedsProcessing. With reuseCachedItems, the largest entry
			/// keeps its Cached state when it was cached, and its single Z and T slices are
			/// registered as cached too. The function's per-Z/T state is always reset.
			/// </summary>
			public void ResetStates(bool reuseCachedItems = false)
			{
				long greatestSize = 0;
				long smallestSize = long.MaxValue;
				CacheItem largestItem = null;
				foreach (CacheItem item in items)
				{
					long size = item.Bounds.GetTotalSize();
					if (size > greatestSize)
					{
						greatestSize = size;
						largestItem = item;
					}
					if (size < smallestSize)
					{
						smallestSize = size;
					}
				}

				// Reuse needs entries of different sizes. With one entry, or entries of equal
				// size, largest equals smallest and nothing is reused; an empty cache gives 0
				// against long.MaxValue, which is also no reuse.
				bool setCachedLargest = greatestSize <= smallestSize
					                        ? false
					                        : reuseCachedItems && largestItem != null && largestItem.State == CacheState.Cached;

				foreach (CacheItem item in items)
				{
					item.State = CacheState.NeedsProcessing;
				}

				// For example, a cached block with Z 0..9 keeps its state and adds ten
				// single-plane entries for Z = 0 to 9, all Cached, so a plane view finds them
				// directly.
				if (setCachedLargest)
				{
					largestItem.State = CacheState.Cached;
					foreach (ImageDimension dim in largestItem.Bounds.GetContainedDimensions(false))
					{
						if (dim == ImageDimension.Z || dim == ImageDimension.T)
						{
							SubsetBounds bounds = largestItem.Bounds.Clone();
							int startD = bounds.GetStart(dim);
							int sizeD = bounds.GetSize(dim);
							for (int d = startD; d < startD + sizeD; d++)
							{
								bounds.SetStart(dim, d);
								bounds.SetSize(dim, 1);
								SetState(bounds, CacheState.Cached);
							}
						}
					}
				}

				SIMViewerPlugin plugin = container.Target as SIMViewerPlugin;
				if (plugin != null)
				{
					plugin.simDisplayFunction.ResetAllZT();
				}
			}

			/// <summary>
			/// When new bounds have more valid dimensions than CurrentBounds, those dimensions are
			/// made valid on every entry. The keys are rebuilt so later lookups use the wider key.
			/// </summary>
			private void CheckUpdateDimensionality(SubsetBounds bounds)
			{
				if (this.CurrentBounds != null)
				{
					bounds = ClipBounds(bounds);
					ImageDimension[] keys = bounds.GetContainedDimensions(true);
					ImageDimension[] cacheList = CurrentBounds.GetContainedDimensions(true);
					if (cacheList.Length < keys.Length)
					{
						// Bounds text changes after SetValid, but a KeyedCollection keeps the key
						// it computed on insertion. RefreshItemKeys re-inserts the entries to pick
						// up the new keys.
						for (int i = 0; i < keys.Length; i++)
						{
							foreach (CacheItem item in items)
							{
								item.Bounds.SetValid(keys[i], true);
							}
						}
						
						// call this to refresh item keys
						items.RefreshItemKeys();

						CurrentBounds = bounds;
					}
				}
			}

			/// <summary>
			/// Looks for entries whose bounds fully cover the clipped bounds, that is, whose
			/// intersection with them equals them. The first covering entry in the wanted state is
			/// returned. Otherwise the result is the first covering entry when
			/// alternateFirstBoundsItem is true, or null when it is false.
			/// </summary>
			private CacheItem GetFirstMatchingItem(SubsetBounds bounds, bool alternateFirstBoundsItem = true, CacheState state = CacheState.Cached)
			{
				// look for an item which at least has an intersection that matches bounds
				// which also contains subbounds that have been processed already

				CacheItem firstMatchingItem = null;
				SubsetBounds clipBounds = ClipBounds(bounds);
				foreach (CacheItem cacheItem in items)
				{
					if (cacheItem.Bounds.IntersectsWith(clipBounds))
					{
						SubsetBounds intersectionBounds = clipBounds.Clone();
						intersectionBounds.Intersect(cacheItem.Bounds, false);
						if (clipBounds.Matches(intersectionBounds))
						{
							// With alternateFirstBoundsItem false this stays null, so only an
							// entry in the wanted state can be returned.
							firstMatchingItem = alternateFirstBoundsItem ? firstMatchingItem ?? cacheItem : null;
							if (cacheItem.State == state)
							{
								return cacheItem;
							}
						}
					}
				}
				return firstMatchingItem;
			}

			/// <summary>
			/// Exact lookup by the clipped bounds key; returns null when there is no such entry.
			/// </summary>
			private CacheItem GetCacheItem(SubsetBounds bounds)
			{
				string boundsString = ClipBounds(bounds).ToString();
				if (items.Contains(boundsString))
				{
					return items[boundsString];
				}
				return null;
			}

			/// <summary>
			/// Works on a copy with H made invalid, so blocks with different H ranges share one
			/// key. Under a covering bounds, only the dimensions it spans with more than one entry
			/// stay valid.
			/// </summary>
			private SubsetBounds ClipBounds(SubsetBounds bounds)
			{
				SubsetBounds clipBounds = bounds.Clone();
				clipBounds.SetValid(ImageDimension.H, false);
				if (coverBounds != null)
				{
					foreach (ImageDimension dim in clipBounds.GetContainedDimensions(false))
					{
						clipBounds.SetValid(dim, coverBounds.GetSize(dim) > 1);
					}
				}
				return clipBounds;
			}

			#region CacheItems
			private class CacheItems : KeyedCollection<string, CacheItem>
			{
				/// <summary>
				/// Rebuilds the key index by re-adding every entry, after the entries' bounds were
				/// changed in place.
				/// </summary>
				public void RefreshItemKeys()
				{
					CacheItems replacer = new CacheItems();
					foreach (CacheItem item in this)
					{
						replacer.Add(item);
					}
					this.Clear();
					foreach (CacheItem item in replacer)
					{
						this.Add(item);
					}
				}

				/// <summary>
				/// The key is the bounds text, so it depends on which dimensions are valid.
				/// </summary>
				protected override string GetKeyForItem(CacheItem item)
				{
					return item.Bounds.ToString();
				}
			}
			#endregion

			private class CacheItem
			{
				#region [Construction] 

				/// <summary>
				/// Copies the bounds and drops H, just as ClipBounds does, so the entry's own key
				/// matches later lookups. Every new entry starts as NeedsProcessing.
				/// </summary>
				public CacheItem(SubsetBounds bounds)
				{
					Bounds = bounds.Clone();
					State = CacheState.NeedsProcessing;
					Bounds.SetValid(ImageDimension.H, false);
				}
					
				#endregion

				#region [Properties] 

				public CacheState State { get; set; }

				public SubsetBounds Bounds { get; set; }
				
				public MetadataListItemCollection InfoItems { get; set; }

				#endregion

				#region Overrides of Object

				public override string ToString()
				{
					return string.Format("{0}->{1}", Bounds, State);
				}

				#endregion Overrides of Object
			}
		}
		#endregion BoundsCache

		#region Metadata

		private MetadataListItemCollection viewModeListItems;
		private MetadataListItemCollection correctionModeListItems;
		
        private MetadataListItemCollection infoItems;
		private MetadataListItemCollection filterIndexItems;
		private MetadataListItemCollection filterSizeItems;
		private MetadataListItemCollection filterComponentsItems;

		// _ApoTome
        private const string AquisitionModeLiteral = "StructuredIllumination";

		/// <summary>
		/// Builds the shorter correction list, whose phase part is chosen by a separate toggle, and
		/// turns correction on with LocalIntensity.
		/// </summary>
		private void SIMViewerPlugin_ApoTome()
		{
			apotomeCorrectionModeListItems = new MetadataListItemCollection(SimCorrectionMode.GlobalPhase, "@SimCorrectionMode_GlobalPhase|GlobalPhase",
			                                                                SimCorrectionMode.LocalIntensity, "@SimCorrectionMode_LocalIntensity|LocalIntensity",
			                                                                SimCorrectionMode.GlobalIntensity, "@SimCorrectionMode_GlobalIntensity|GlobalIntensity");
			EnableCorrection = true;
		}

		#region [Properties] 

		public MetadataListItemCollection ApotomeCorrectionModeListItems
		{
			get { return apotomeCorrectionModeListItems; }
		}

		/// <summary>
		/// The combo box value without the phase part: the combined modes show as their intensity
		/// mode. The setter adds the phase part back from EnablePhaseCorrection; for example,
		/// GlobalIntensity with phase on becomes GlobalPhaseAndIntensity.
		/// </summary>
		public SimCorrectionMode ApotomeCorrectionMode
		{
			get
			{
				return GetApotomeCorrectionMode();
			}
			set
			{
				SimCorrectionMode currentValue = this.CorrectionMode;
				if (currentValue != value)
				{
					this.CorrectionMode = GetSimCorrectionMode(value, EnablePhaseCorrection);
					OnPropertyChanged("ApotomeCorrectionMode");
					OnPropertyChanged("PhaseCorrectionVisibility");
				}
			}
		}

		/// <summary>
		/// Switching on always starts at LocalIntensity and switching off means None, so any phase
		/// or global choice is dropped.
		/// </summary>
		public bool EnableCorrection
		{
            get { return CorrectionMode != SimCorrectionMode.None; }
			set
			{
                CorrectionMode = value ? SimCorrectionMode.LocalIntensity : SimCorrectionMode.None;
				OnPropertyChanged("EnableCorrection");
				OnPropertyChanged("EnablePhaseCorrection");
				OnPropertyChanged("ApotomeCorrectionMode");
                OnPropertyChanged("CorrectionVisibility");
			}
		}

		/// <summary>
		/// Phase correction is never reported for raw data, even when the mode includes a phase
		/// part.
		/// </summary>
		public bool EnablePhaseCorrection
		{
			get
			{
				return ViewMode != SimViewMode.RawData
					&& (CorrectionMode == SimCorrectionMode.GlobalPhase
					|| CorrectionMode == SimCorrectionMode.GlobalPhaseAndIntensity
					|| CorrectionMode == SimCorrectionMode.GlobalPhaseAndLocalIntensity);
			}
			// Adds or removes the phase part of the current mode. For example, LocalIntensity with
			// true gives GlobalPhaseAndLocalIntensity, and GlobalPhase with false gives None.
			set
			{
				SimCorrectionMode newValue = GetSimCorrectionMode(CorrectionMode, value);
				if (newValue != CorrectionMode)
				{
					CorrectionMode = newValue;
					OnPropertyChanged("EnablePhaseCorrection");
					OnPropertyChanged("PhaseCorrectionVisibility");
				}
			}
		}

		/// <summary>
		/// The phase-related controls are hidden for raw data, and also for None or phase-only
		/// correction.
		/// </summary>
		public Visibility PhaseCorrectionVisibility
		{
			get
			{
				return ViewMode == SimViewMode.RawData
					|| CorrectionMode == SimCorrectionMode.GlobalPhase
					|| CorrectionMode == SimCorrectionMode.None
                        ? Visibility.Collapsed
                        : Visibility.Visible;
			}
		}

		/// <summary>
		/// Reading this also announces the deconvolution-related properties, so their bindings are
		/// read again together with this one.
		/// </summary>
		public bool EnableNonDcvRelatedControls
		{
			get
			{
				OnPropertyChanged("EnableDcvApplyButton");
				OnPropertyChanged("EnableDcvCheckbox");
				OnPropertyChanged("EnableSaCorrection");
				return isViewValid && !enableDcv;
			}
		}

		/// <summary>
		/// Uses Hidden instead of Collapsed, so WPF keeps the controls' layout space while they are
		/// not shown.
		/// </summary>
		public Visibility CorrectionVisibility
		{
			get
			{
                OnPropertyChanged("PhaseCorrectionVisibility");
				return EnableCorrection && ViewMode != SimViewMode.RawData
                    ? Visibility.Visible
				    : Visibility.Hidden;
			}
		}

		/// <summary>
		/// Gives text such as "Grating 1234.6 L/mm" from 1234.5678 lines per millimetre, or an
		/// empty string when no measured value exists.
		/// </summary>
		public string GratingFrequency
		{
			get
			{
				if (simDisplayFunction != null
					&& simDisplayFunction.Info != null
					&& !double.IsNaN(simDisplayFunction.Info.GratingLinesPerMillimeter))
				{
					string frequency = string.Format(CultureInfo.CurrentUICulture, "{0:g5}", simDisplayFunction.Info.GratingLinesPerMillimeter);
					string label = Localizer.Instance.GetString("ApoTomeDisplayOptionsControl_GratingFrequency", "Grating");
					return label + " " + frequency + " L/mm";
				}
				return string.Empty;
			}
		}

        #endregion

        #region [Private methods]

		/// <summary>
		/// Removes the phase part from combined modes; all other modes are returned unchanged.
		/// </summary>
		private SimCorrectionMode GetApotomeCorrectionMode()
		{
			switch(CorrectionMode)
			{
				case SimCorrectionMode.GlobalPhaseAndIntensity:
					return SimCorrectionMode.GlobalIntensity;
				case SimCorrectionMode.GlobalPhaseAndLocalIntensity:
					return SimCorrectionMode.LocalIntensity;
				default:
					return CorrectionMode;
			}
		}

		/// <summary>
		/// Adds the phase part when usePhase is true and removes it when false. None and
		/// GlobalPhase are each other's phase variant, as are LocalIntensity with
		/// GlobalPhaseAndLocalIntensity and GlobalIntensity with GlobalPhaseAndIntensity.
		/// </summary>
		private SimCorrectionMode GetSimCorrectionMode(SimCorrectionMode value, bool usePhase)
		{
			SimCorrectionMode result = value;

			switch(value)
			{
				case SimCorrectionMode.GlobalIntensity:
					if (usePhase)
					{
						result = SimCorrectionMode.GlobalPhaseAndIntensity;
					}
					break;
				case SimCorrectionMode.GlobalPhase:
					if (!usePhase)
					{
						result = SimCorrectionMode.None;
					}
					break;
				case SimCorrectionMode.GlobalPhaseAndIntensity:
					if (!usePhase)
					{
						result = SimCorrectionMode.GlobalIntensity;
					}
					break;
				case SimCorrectionMode.LocalIntensity:
					if (usePhase)
					{
						result = SimCorrectionMode.GlobalPhaseAndLocalIntensity;
					}
					break;
				case SimCorrectionMode.GlobalPhaseAndLocalIntensity:
					if (!usePhase)
					{
						result = SimCorrectionMode.LocalIntensity;
					}
					break;
				case SimCorrectionMode.None:
					if (usePhase)
					{
						result = SimCorrectionMode.GlobalPhase;
					}
					break;
			}
			return result;
		}

		#endregion

		#endregion

		#region [DeconvolutionViewModel] 

		/// <summary>
		/// Wraps a deconvolution view model that is created from an assembly and type name and
		/// reached only by reflection. It exposes its function and a few context settings to the
		/// plugin.
		/// </summary>
		internal class DeconvolutionViewModel
		{
			/// <summary>
			/// Assembly name and type name, separated by a semicolon, passed to
			/// Helpers.ObjectFromSource.
			/// </summary>
			private const string DeconvolutionViewModelSource = "Zenlelio.Micro.Processing.GUI;Zenlelio.Micro.Processing.ViewModels.DeconvolutionViewModel";

			private readonly object deconvolutionViewModel = null;
			private readonly DeconvolutionApplication function;

			/// <summary>
			/// Throws ArgumentException when the view model cannot be created or has no Function.
			/// EnableDcv therefore fails when the processing assembly is not available.
			/// </summary>
			public DeconvolutionViewModel()
			{
				deconvolutionViewModel = Helpers.ObjectFromSource(DeconvolutionViewModelSource);
				if (deconvolutionViewModel == null)
				{
					throw new ArgumentException("Could not load processing assembly!");
				}
				function = (DeconvolutionApplication)deconvolutionViewModel.GetType().GetProperty("Function").GetValue(deconvolutionViewModel, null);
				if (function == null)
				{
					throw new ArgumentException("Could not load function!");
				}

                DcvApplication.AvoidLocalEventLog = true;
			}

			public DeconvolutionApplication DcvApplication
			{
				get { return function; }
			}

			/// <summary>
			/// Asks the deconvolution function whether its current setup is consistent; EnableDcv
			/// caches the answer.
			/// </summary>
			public bool IsConsistent
			{
				get { return DcvApplication.CheckConsistency().IsConsistent; }
			}

			// FUNCTION
			public CyriTix.IImage Input
			{
				get { return function.Input; }
				set { function.Input = value; }
			}
			public CyriTix.IImage Output
			{
				get { return function.Output; }
				set { function.Output = value; }
			}

			public SubsetBounds RoiBounds
			{
				get { return function.RoiBounds; }
				set { function.RoiBounds = value; }
			}

			/// <summary>
			/// Read and written through the reflected "DcvContext" object; NormalizeMode.Image is
			/// returned when there is no context.
			/// </summary>
			public NormalizeMode Normalization
			{
				get
				{
					// INSTRUMENTATION DECONVOLUTION MODEL
					object instrumentationDeconvolutionModel = deconvolutionViewModel.GetType().GetProperty("DcvContext").GetValue(deconvolutionViewModel, null);
					if (instrumentationDeconvolutionModel != null)
					{
						return (NormalizeMode)instrumentationDeconvolutionModel.GetType().GetProperty("Normalization").GetValue(instrumentationDeconvolutionModel, null);
					}
					return NormalizeMode.Image;
				}
				set
				{
					// INSTRUMENTATION DECONVOLUTION MODEL
					object instrumentationDeconvolutionModel = deconvolutionViewModel.GetType().GetProperty("DcvContext").GetValue(deconvolutionViewModel, null);
					if (instrumentationDeconvolutionModel != null)
					{
						instrumentationDeconvolutionModel.GetType().GetProperty("Normalization").SetValue(instrumentationDeconvolutionModel, value, null);
					}
				}
			}

			/// <summary>
			/// Also goes through "DcvContext"; -1 is returned when there is no context.
			/// </summary>
			public double Strength
			{
				get
				{
					object instrumentationDeconvolutionModel = deconvolutionViewModel.GetType().GetProperty("DcvContext").GetValue(deconvolutionViewModel, null);
					if (instrumentationDeconvolutionModel != null)
					{
						return (double)instrumentationDeconvolutionModel.GetType().GetProperty("Strength").GetValue(instrumentationDeconvolutionModel, null);
					}
					return -1d;
				}
				set
				{
					object instrumentationDeconvolutionModel = deconvolutionViewModel.GetType().GetProperty("DcvContext").GetValue(deconvolutionViewModel, null);
					if (instrumentationDeconvolutionModel != null)
					{
						instrumentationDeconvolutionModel.GetType().GetProperty("Strength").SetValue(instrumentationDeconvolutionModel, value, null);
					}
				}
			}

			public bool? UseManualStrength
			{
				get
				{
					object instrumentationDeconvolutionModel = deconvolutionViewModel.GetType().GetProperty("DcvContext").GetValue(deconvolutionViewModel, null);
					if (instrumentationDeconvolutionModel != null)
					{
						return (bool?)instrumentationDeconvolutionModel.GetType().GetProperty("UseManualStrength").GetValue(instrumentationDeconvolutionModel, null);
					}
					return null;
				}
				set
				{
					object instrumentationDeconvolutionModel = deconvolutionViewModel.GetType().GetProperty("DcvContext").GetValue(deconvolutionViewModel, null);
					if (instrumentationDeconvolutionModel != null)
					{
						instrumentationDeconvolutionModel.GetType().GetProperty("UseManualStrength").SetValue(instrumentationDeconvolutionModel, value, null);
					}
				}
			}

			/// <summary>
			/// Goes through the reflected "PsfContext" object and reads false when there is none.
			/// </summary>
			public bool IsCorrectionEnabled
			{
				get
				{
					object psfModel = deconvolutionViewModel.GetType().GetProperty("PsfContext").GetValue(deconvolutionViewModel, null);
					return psfModel != null && (bool)psfModel.GetType().GetProperty("IsCorrectionEnabled").GetValue(psfModel, null);
				}

				set
				{
					object psfModel = deconvolutionViewModel.GetType().GetProperty("PsfContext").GetValue(deconvolutionViewModel, null);
					if (psfModel != null)
					{
						psfModel.GetType().GetProperty("IsCorrectionEnabled").SetValue(psfModel, value, null);
					}
				}
			}
			public double EmbeddingRefractiveIndex
			{
				get { return DcvApplication.PsfProvider.PsfParameter.EmbeddingRefractiveIndex; }
				set { DcvApplication.PsfProvider.PsfParameter.EmbeddingRefractiveIndex = value; }
			}
			public double EmbeddingThickness
			{
				get { return DcvApplication.PsfProvider.PsfParameter.EmbeddingThickness; }
				set { DcvApplication.PsfProvider.PsfParameter.EmbeddingThickness = value; }
			}
			
			/// <summary>
			/// The one-argument form runs asynchronously without asynchronous pre-execution.
			/// </summary>
			public void Execute(bool asych)
			{
				Execute(asych, false);
			}
			public void Execute(bool asych, bool asyncPreExecute)
			{
				if (asych)
				{
					function.ExecuteAsync(asyncPreExecute);
				}
				else
				{
					function.Execute();
				}
			}

            /// <summary>
            /// Wraps the deconvolution result in a function run with audit trail, document locking
            /// and pyramid creation. On completion without error the new document is added to the
            /// open documents.
            /// </summary>
            internal void CreateImage()
            {
                ApoTomeDcvDisplay createImageFunction = new ApoTomeDcvDisplay(DcvApplication, this);
                Zenlelio.Micro.Processing.Reflection.GeneralizedFunctionBuilder builder = new Zenlelio.Micro.Processing.Reflection.GeneralizedFunctionBuilder(createImageFunction)
                    .WithAuditTrail()
                    .WithLockedDocuments()
                    .WithPyramid()
                    .WithOnCompleted(e =>
                        {
                            ImageDocument output = createImageFunction.Output;
                            if (e.Error == null && output != null)
                            {
                                OpenDocumentsManager.Instance.AddDocument(output);
                            }
                        });
                builder.GetFunction().ExecuteAsync();
            }

            /// <summary>
            /// Function that turns the deconvolution output into a new standalone document. It
            /// records the deconvolution settings as its parameters.
            /// </summary>
            private sealed class ApoTomeDcvDisplay : FunctionBase, IXPersistable
            {
                private readonly DeconvolutionApplication deconv;
                private readonly DeconvolutionViewModel viewModel;

                #region [Construction] 

                public ApoTomeDcvDisplay(DeconvolutionApplication deconv, DeconvolutionViewModel viewModel)
                {
                    this.deconv = deconv;
                    this.viewModel = viewModel;
                }

                #endregion

                [PublicAPI, FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
                public ImageDocument Output { get; private set; }

                /// <summary>
                /// Loading is not supported: any attempt to restore this function from stored
                /// settings throws.
                /// </summary>
                void IXPersistable.LoadFromXml(IXStorage st)
                {
                    throw new NotSupportedException();
                }

                /// <summary>
                /// Embedding refractive index and thickness are only written when the correction
                /// that uses them is enabled.
                /// </summary>
                void IXPersistable.SaveToXml(IXStorage st)
                {
                    st.AddElementValue("Normalization", viewModel.Normalization);
                    st.AddElementValue("Strength", viewModel.Strength);
                    st.AddElementValue("UseManualStrength", viewModel.UseManualStrength);
                    st.AddElementValue("SimCorrectionMode", viewModel.DcvApplication.SimCorrectionMode);
                    st.AddElementValue("IsCorrectionEnabled", viewModel.IsCorrectionEnabled);

                    if (viewModel.IsCorrectionEnabled)
                    {
                        st.AddElementValue("EmbeddingRefractiveIndex", viewModel.EmbeddingRefractiveIndex);
                        st.AddElementValue("EmbeddingThickness", viewModel.EmbeddingThickness);
                    }
                }

                /// <summary>
                /// Output stays null when the deconvolution output is not an ImageDocument;
                /// CreateImage then adds nothing.
                /// </summary>
                protected override void ExecuteCore()
                {
                    Output = null;
                    ImageDocument input = deconv.Output as ImageDocument;
                    if (input != null)
                    {
                        ImageDocument output = new ImageDocument();
                        string defaultName = Localizer.Instance.GetString("ViewOptions_ApoTomeDcvViewer", "ApoTome deconvolved");
                        output.SetDefaultNameForCategory("Function", defaultName, string.Empty);
                        // The new document takes display, channel, processing channel map,
                        // physical positions and additional data from the deconvolved image. It is
                        // marked modified so it counts as unsaved.
                        output.InitializeFrom(input, ImageInitializeModes.Displaysettings | ImageInitializeModes.ChannelSettings | ImageInitializeModes.ProcessingChannelMap | ImageInitializeModes.PhysicalPositions | ImageInitializeModes.AdditionalData);
                        output.SetModified();
                        Output = output;
                    }
                }
            }
		}
		#endregion 

		#region [DeconvolutionViewExtension] 
        
		private MetadataListItemCollection apotomeCorrectionModeListItems;
        private DeconvolutionViewModel dcvViewModel;

		/// <summary>
		/// Switching on creates a new deconvolution view model. Its input is the SIM input and its
		/// output is the shared view image, and its normalization starts at None. Switching off
		/// detaches it and sends the view back through SIM processing with a reset cache. In both
		/// cases any deconvolved image leaves the view.
		/// </summary>
		public bool EnableDcv
		{
			get { return enableDcv; }
			set
			{
				enableDcv = value;
                DcvImageInView = false;
                if (value)
                {
                    dcvViewModel = new DeconvolutionViewModel();
                    dcvViewModel.DcvApplication.Completed += Function_Completed;
                    dcvViewModel.Input = simDisplayFunction.Input;
                    dcvViewModel.Output = viewImage;
                    dcvViewModel.Normalization = NormalizeMode.None;
                    // Consistency is checked only here, so EnableDcvApplyButton uses this saved
                    // answer until deconvolution is switched on again.
                    isConsistent = dcvViewModel.IsConsistent;

                    dcvFunctionWatcher.BeginWatch(dcvViewModel.DcvApplication);

                    OnPropertyChanged("Strength");
                    OnPropertyChanged("UseManualStrength");
                    OnPropertyChanged("EnableDcvApplyButton");
                }
                else
                {
                    dcvViewModel.Input = null;
                    dcvViewModel.Output = null;
                    dcvViewModel.DcvApplication.Completed -= Function_Completed;
                    dcvViewModel = null;
                    IsViewValid = false;
                    boundsCache.ResetStates();
                    RaiseNewBitmapAvailable();
                }
                OnPropertyChanged("EnableDcv");
				OnPropertyChanged("EnableNonDcvRelatedControls");
			}
		}
        
		/// <summary>
		/// Starts deconvolution unless it is already running. The current SIM correction mode and
		/// the function's normalization are copied first, so deconvolution matches the SIM settings
		/// shown.
		/// </summary>
		public bool ApplyDcv
		{
			get { return dcvRunning; }
			set
			{
				if (!dcvRunning)
				{
                    IsViewValid = false;
					dcvRunning = value;
					dcvViewModel.DcvApplication.SimCorrectionMode = CorrectionMode;
                    dcvViewModel.Normalization = this.simDisplayFunction.Normalization;
					dcvViewModel.Execute(true, true);
                    OnPropertyChanged("ApplyDcv");
				}
			}
		}

		/// <summary>
		/// Reads -1 when deconvolution is off; the setter uses the deconvolution view model
		/// directly.
		/// </summary>
		public double Strength
		{
			get { return dcvViewModel == null ? -1d : dcvViewModel.Strength; }
			set
			{
				if (dcvViewModel.Strength != value)
				{
					dcvViewModel.Strength = value;
					OnPropertyChanged("Strength");
				}
			}
		}

		/// <summary>
		/// Reads null when deconvolution is off. A change also announces Strength so its binding is
		/// read again.
		/// </summary>
		public bool? UseManualStrength
		{
			get { return dcvViewModel == null ? null : dcvViewModel.UseManualStrength; }
			set
			{
				if (dcvViewModel.UseManualStrength != value)
				{
					dcvViewModel.UseManualStrength = value;
					OnPropertyChanged("UseManualStrength");
					OnPropertyChanged("Strength");
				}
			}
		}

		/// <summary>
		/// True after a finished deconvolution. While it is true, GetRenderImageAccessor returns
		/// the view image directly, and it is cleared by any view invalidation.
		/// </summary>
		public bool DcvImageInView
		{
			get { return dcvImageInView; }
			private set
			{
				if (dcvImageInView != value)
				{
					dcvImageInView = value;
					OnPropertyChanged("DcvImageInView");
				}
			}
		}

		/// <summary>
		/// Enabling or disabling this correction also announces the embedding values, which are
		/// only saved when it is on.
		/// </summary>
		public bool EnableSaCorrection
		{
			get { return dcvViewModel != null && dcvViewModel.IsCorrectionEnabled; }
			set
			{
				if (dcvViewModel.IsCorrectionEnabled != value)
				{
					dcvViewModel.IsCorrectionEnabled = value;
					OnPropertyChanged("EnableSaCorrection");
					OnPropertyChanged("EmbeddingRefractiveIndex");
					OnPropertyChanged("EmbeddingThickness");
				}
			}
		}

		/// <summary>
		/// Reads 1 when deconvolution is off; EmbeddingThickness likewise reads 0.
		/// </summary>
		public double EmbeddingRefractiveIndex
		{
			get { return dcvViewModel == null ? 1 : dcvViewModel.EmbeddingRefractiveIndex; }
			set
			{
				if (dcvViewModel.EmbeddingRefractiveIndex != value)
				{
					dcvViewModel.EmbeddingRefractiveIndex = value;
					OnPropertyChanged("EmbeddingRefractiveIndex");
				}
			}
		}
        
		public double EmbeddingThickness
		{
			get { return dcvViewModel == null ? 0 : dcvViewModel.EmbeddingThickness; }
			set
			{
				if (dcvViewModel.EmbeddingThickness != value)
				{
					dcvViewModel.EmbeddingThickness = value;
					OnPropertyChanged("EmbeddingThickness");
				}
			}
		}

		/// <summary>
		/// Applying needs a valid view and a consistent deconvolution setup.
		/// </summary>
		public bool EnableDcvApplyButton
		{
			get { return this.isViewValid && isConsistent; }
		}


		#region [Event handler] 

        /// <summary>
        /// Runs when deconvolution completes. A finished run puts the deconvolved image on screen,
        /// with lockDocumentChanged guarding the redraw. Every status clears the running flag and
        /// marks the view valid again.
        /// </summary>
        private void Function_Completed(object sender, FunctionCompletedEventArgs e)
        {
            if (e.Function.CompletionStatus == CompletionStatus.Normal)
            {
                DcvImageInView = true;
				lockDocumentChanged = true;
				RaiseNewBitmapAvailable();
				lockDocumentChanged = false;
            }
            dcvRunning = false;

            IsViewValid = true;
			OnPropertyChanged("IsViewValid");
			OnPropertyChanged("ApplyDcv");
			OnPropertyChanged("Strength");

			// A pending create-image request is handled here whatever the completion status.
			if (createImageViaDcv)
			{
				createImageViaDcv = false;
				dcvViewModel.CreateImage();
			}
        }

		#endregion 

		// important members
		private bool enableDcv;
		/// <summary>
		/// True from ApplyDcv until Function_Completed; while set, IsViewValid reads false.
		/// </summary>
		private bool dcvRunning;
		/// <summary>
		/// Backing field of DcvImageInView.
		/// </summary>
		private bool dcvImageInView;
		/// <summary>
		/// Saved result of the consistency check made in EnableDcv.
		/// </summary>
		private bool isConsistent;
		/// <summary>
		/// Set by CreateSimDisplayImage when image creation must wait for deconvolution to finish.
		/// </summary>
		private bool createImageViaDcv;
		/// <summary>
		/// Watches the deconvolution function from the moment deconvolution is enabled.
		/// </summary>
		private readonly FunctionWatcher dcvFunctionWatcher = new FunctionWatcher();

		#endregion
    }

    #endregion
}
