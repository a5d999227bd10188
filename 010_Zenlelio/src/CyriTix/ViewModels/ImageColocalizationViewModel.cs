/*
 * Drives a three-pane colocalization view over a multichannel, single-scene, non-colour image. The
 * panes are an image pane with a blended colour mask, a scatter-plot pane with two threshold lines
 * and four region labels, and a coefficient table. Four reflection wrappers around processing
 * functions (scatter plot, region extract, table, auto threshold) get the same input document,
 * channel indices and ROI bounds, and re-run when channels, scales, thresholds, region shapes or
 * the rendered view change. Completed events feed results back: the scatter plot redraws lines and
 * clamps thresholds, the auto threshold sets both thresholds, and the extract repaints the image
 * pane, which blends the mask pixel by pixel. Lock flags stop the property and overlay handlers
 * from re-entering each other while several values change together.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using System.Threading;
using System.Windows.Ink;
using System.Windows.Input;
using System.Xml.Linq;
using System.Windows.Controls;
using System.ComponentModel;
using System.Reflection;
using Zenlelio.Micro.Processing;
using CyriTix.View;
using CyriTix.Primitives;
using Zenlelio.Micro.ViewModels;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Document;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro;

namespace CyriTix.ViewModels
{
	/// <summary>
	/// A view model which shows to use to channels as scatter plot.
	/// </summary>
	[DataContextEntry("ImageColocalizationViewModel")]
	public class ImageColocalizationViewModel : ImageViewModel
	{
		#region Member Variables

		/// <summary>
		/// Selected scale entries for the two axes, -1 at start. While either is negative and more
		/// than one auto-scaling mode exists, AutoScalingDimensionVisibility shows the auto-scaling
		/// choice.
		/// </summary>
		private int scaleHorizontalItem = -1;
		private int scaleVerticalItem = -1;

		/// <summary>
		/// Wrappers around the four processing functions. All four get Input, RoiBounds and channel
		/// indices from this class. Only the table function keeps the thresholds that the Threshold
		/// properties read back.
		/// </summary>
		private ScatterPlotFunction scatterPlotFunction;
		private ColocExtractFunction colocExtractFunction;
		private ColocalizationTableFunction colocTableFunction;
		private ColocalizationThresholdFunction colocThresholdFunction;
		/// <summary>
		/// scatterPlotViewer shows scatterPlotFunction.Output, imageViewer shows the document with
		/// the extract output blended over it, and colocTableViewer shows the table function's
		/// Output.
		/// </summary>
		private Image2dViewModel scatterPlotViewer;
		private ImageOverlayView imageViewer;
		private DataView colocTableViewer;
		/// <summary>
		/// Channel names of the current document, numbered from 0 in display-setting order and
		/// rebuilt in OnDataChanged.
		/// </summary>
		private MetadataListItemCollection channelItemCollection;

		/// <summary>
		/// One single-channel display setting per quadrant (1 horizontal, 2 vertical, 3
		/// colocalization, 4 background). Each channel's IsSelected picks that quadrant for the
		/// mask and the cut, and its Color becomes that quadrant's overlay colour.
		/// </summary>
		private DisplaySetting ds1;
		private DisplaySetting ds2;
		private DisplaySetting ds3;
		private DisplaySetting ds4;

		/// <summary>
		/// Pane opacities: the focused pane is drawn at 1.0 and the other at 0.85, and
		/// FocusOnImagePane switches them.
		/// </summary>
		private double scatterPlotOpacity;
		private double imageOpacity;
		private bool focusOnImagePane;
		/// <summary>
		/// True between a mouse-down and a mouse-up in the scatter pane. While it is set, mouse
		/// moves drag the thresholds.
		/// </summary>
		private bool isMouseDown;
		private bool showTable;

		/// <summary>
		/// Set while OnPropertyChanged forwards a property to the focused pane, so the pane's echo
		/// is not forwarded back. It also guards the OperationMode correction in
		/// ScatterPlotViewer_PropertyChanged.
		/// </summary>
		private bool lockProperties;
		/// <summary>
		/// Set while both thresholds are assigned one after the other. UpdateRegionsMask then skips
		/// the extract and table runs, and one UpdateRegionsMask call follows once both values are
		/// in place.
		/// </summary>
		private bool lockUpdateRegions;
		/// <summary>
		/// When true, the scatter pane takes this view's OperationMode so shapes can be drawn
		/// there. When false it stays in Normal mode, where mouse drags move the thresholds.
		/// </summary>
		private bool regionSelect;
		/// <summary>
		/// Whether the scatter output has unprotected user shapes, refreshed from
		/// HasUserDrawnSPElements.
		/// </summary>
		private bool hasSPGraphicElements;
		/// <summary>
		/// True only while ExtractScatterPlot runs the scatter function. Line and label drawing
		/// then goes into the output document's first layer instead of the scatter pane's regions
		/// layer.
		/// </summary>
		private bool drawInDocument;
		/// <summary>
		/// Set for the whole of OnDataChanged, so ImageViewerOverlay_PropertyChanged ignores the
		/// layer clear and add made while a new document is attached.
		/// </summary>
		private bool bsLock = false;
		#endregion

		#region Class Constructor

		/// <summary>
		/// Initializes a new instance of the ImageColocalizationViewModel class.
		/// </summary>
		public ImageColocalizationViewModel()
			: base(false)
		{
			// Filled in OnDataChanged; empty until a document is set.
			this.channelItemCollection = new MetadataListItemCollection();

			// Capabilities of the outer view. Zoom, interpolation and navigator settings set on it
			// are forwarded to the focused pane in OnPropertyChanged.
			this.SetCapabilities(ViewCapabilities.ZoomRectangle |
				ViewCapabilities.Pan |
				ViewCapabilities.ChangeInterpolation |
				ViewCapabilities.PickPixelValues |
				ViewCapabilities.RangeIndicator |
				ViewCapabilities.Navigator);

			this.OptionsVisibilities.RegisterDataContext("Graphics", Visibility.Collapsed);

			// initializing processing functions
			this.scatterPlotFunction = new ScatterPlotFunction();
			this.colocTableFunction = new ColocalizationTableFunction();
			this.colocExtractFunction = new ColocExtractFunction();
			this.colocThresholdFunction = new ColocalizationThresholdFunction();

			// share the region
			this.colocExtractFunction.ScatterRegion = this.scatterPlotFunction.ScatterRegion;
			// After these assignments the extract, table and threshold functions hold the region
			// object taken from the scatter plot function, which later gets the scatter pane's
			// overlay.
			this.colocTableFunction.ScatterRegion = this.scatterPlotFunction.ScatterRegion;
			this.colocThresholdFunction.ScatterRegion = this.scatterPlotFunction.ScatterRegion;

			// Only three functions report back to this class. The extract function's completion is
			// handled by ImageOverlayView, which repaints the mask.
			this.scatterPlotFunction.Function.Completed += this.ScatterPlotFunction_Completed;
			this.colocTableFunction.Function.Completed += this.ColocTableFunction_Completed;
			this.colocThresholdFunction.Function.Completed += this.ColocThresholdFunction_Completed;

			this.colocTableViewer = new DataView();

			this.focusOnImagePane = true;

			// Must run before the panes are created, because both panes copy EnabledTools right
			// after construction.
			this.SetEnabledGraphicTools();

			// initializing view models
			this.imageViewer = new ImageOverlayView(this);
			this.imageViewer.EnabledTools = EnabledTools;
			this.imageViewer.Overlay.IsMeasureEnabled = false;

			// A mouse-down in either pane moves the focus there; see FocusOnImagePane.
			this.imageViewer.MouseDown += this.ImageViewer_MouseDown;
			this.imageViewer.PropertyChanged += this.ImageViewer_PropertyChanged;
			this.imageViewer.Overlay.PropertyChanged += this.ImageViewerOverlay_PropertyChanged;

			this.scatterPlotViewer = new Image2dViewModel();
			this.scatterPlotViewer.EnabledTools = EnabledTools;
			this.scatterPlotViewer.Overlay.IsMeasureEnabled = false;
			this.scatterPlotViewer.IsFocused = false;
			this.scatterPlotViewer.PropertyChanged += this.ScatterPlotViewer_PropertyChanged;
			this.scatterPlotViewer.Overlay.PropertyChanged += this.ScatterPlotViewerOverlay_PropertyChanged;
			this.scatterPlotViewer.MouseDown += this.ScatterPlotViewer_MouseDown;
			this.scatterPlotViewer.MouseUp += this.ScatterPlotViewer_MouseUp;
			this.scatterPlotViewer.MouseMove += this.ScatterPlotViewer_MouseMove;

			// Connects the scatter pane's layers to the scatter region object through its Overlay
			// property.
			this.scatterPlotFunction.Overlay = this.scatterPlotViewer.Overlay;

			// Quadrant colours are yellow for horizontal-only, cyan for vertical-only, magenta for
			// colocalized and white for background, with localized names. They are created after
			// the functions because the channel hook can call UpdateRegionsMask.
			this.ds1 = this.CreateDisplaySetting(Color.FromRgb(255, 255, 0), Localizer.Instance.GetString("ImageColocalizationToolsOptionsControl_1Hor", "1Hor"));
			this.ds2 = this.CreateDisplaySetting(Color.FromRgb(0, 255, 255), Localizer.Instance.GetString("ImageColocalizationToolsOptionsControl_2Ver", "2Ver"));
			this.ds3 = this.CreateDisplaySetting(Color.FromRgb(255, 0, 255), Localizer.Instance.GetString("ImageColocalizationToolsOptionsControl_3Col", "3Col"));
			this.ds4 = this.CreateDisplaySetting(Color.FromRgb(255, 255, 255), Localizer.Instance.GetString("ImageColocalizationToolsOptionsControl_4BG", "4BG"));
			this.Overlay = this.imageViewer.Overlay;

			this.scatterPlotOpacity = 0.85;
			this.imageOpacity = 1.0;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the opacity of the image overlay image.
		/// </summary>
		public double ImageOpacity
		{
			get
			{
				return this.imageOpacity;
			}

			set
			{
				if (this.imageOpacity != value)
				{
					this.imageOpacity = value;
					this.OnPropertyChanged("ImageOpacity");
				}
			}
		}

		/// <summary>
		/// Gets or sets the opacity of the scatter plot image.
		/// </summary>
		public double ScatterPlotOpacity
		{
			get
			{
				return this.scatterPlotOpacity;
			}

			set
			{
				if (this.scatterPlotOpacity != value)
				{
					this.scatterPlotOpacity = value;
					this.OnPropertyChanged("ScatterPlotOpacity");
				}
			}
		}

		/// <summary>Gets or sets a value indicating whether the image pane has focus.</summary>
		public bool FocusOnImagePane
		{
			get
			{
				return this.focusOnImagePane;
			}

			set
			{
				if (this.focusOnImagePane != value)
				{
					this.focusOnImagePane = value;

					if (value)
					{
						// The view's Overlay follows the focused pane, so tools act on that pane's
						// layers. When the image pane regains focus, ResetLayers is called on the
						// scatter pane's overlay with its current accessor.
						this.Overlay = this.imageViewer.Overlay;
						this.scatterPlotViewer.Overlay.ResetLayers(this.scatterPlotViewer.CurrentImageAccessor);
						this.ScatterPlotOpacity = 0.85;
						this.ImageOpacity = 1.0;
					}
					else
					{
						this.Overlay = this.scatterPlotViewer.Overlay;
						this.ScatterPlotOpacity = 1.0;
						this.ImageOpacity = 0.85;
					}

					this.OnPropertyChanged("FocusOnImagePane");
				}

				// Runs even when the value did not change, so the panes' IsFocused flags are
				// reapplied on every assignment.
				this.imageViewer.IsFocused = this.focusOnImagePane;
				this.scatterPlotViewer.IsFocused = !this.focusOnImagePane;
			}
		}

		/// <summary>Gets a value indicating whether to enable the cut mask button.</summary>
		public bool EnableCutMaskButton
		{
			get
			{
				// True when at least one quadrant is ticked. ColocRegionSelection_PropertyChanged
				// raises this property's change whenever a quadrant channel property changes.
				return this.ds1.Channels[0].IsSelected ||
					this.ds2.Channels[0].IsSelected ||
					this.ds3.Channels[0].IsSelected ||
					this.ds4.Channels[0].IsSelected;
			}
		}

		/// <summary>Gets the display setting of the horizontal channel quadrant.</summary>
		public DisplaySetting DisplaySetting1
		{
			get
			{
				return this.ds1;
			}
		}

		/// <summary>Gets the display setting of the vertical channel quadrant.</summary>
		public DisplaySetting DisplaySetting2
		{
			get
			{
				return this.ds2;
			}
		}

		/// <summary>Gets the display setting of the colocalization quadrant.</summary>
		public DisplaySetting DisplaySetting3
		{
			get
			{
				return this.ds3;
			}
		}

		/// <summary>Gets the display setting of the background quadrant.</summary>
		public DisplaySetting DisplaySetting4
		{
			get
			{
				return this.ds4;
			}
		}

		/// <summary>Gets the ImageView view model of the image pane.</summary>
		public Image2dViewModel ImagePaneView
		{
			get
			{
				return this.imageViewer;
			}
		}

		/// <summary>Gets the ImageView view model of the scatter plot pane.</summary>
		public Image2dViewModel ScatterPlotView
		{
			get
			{
				return this.scatterPlotViewer;
			}
		}

		/// <summary>Gets the DataDisplayViewModel of the colocalization table pane.</summary>
		public object ColocTableView
		{
			get
			{
				return this.colocTableViewer.DataViewObject;
			}
		}

		/// <summary>Gets or sets the horizontal component [0; ScaleHorizontal-1] of the threshold.</summary>
		public int ThresholdHorizontal
		{
			get
			{
				// The table function holds the current thresholds. The extract function receives
				// copies just before it runs.
				return this.colocTableFunction.ThresholdHorizontal;
			}

			set
			{
				if (this.colocTableFunction.ThresholdHorizontal != value)
				{
					// The horizontal threshold is an x position, so it moves the vertical line.
					// UpdateVerticalLine also redraws the labels and refreshes the mask and table.
					this.colocTableFunction.ThresholdHorizontal = value;
					this.UpdateVerticalLine();
					this.OnPropertyChanged("ThresholdHorizontal");
				}
			}
		}

		/// <summary>Gets or sets the vertical component [0; ScaleVertical-1] of the threshold.</summary>
		public int ThresholdVertical
		{
			get
			{
				return this.colocTableFunction.ThresholdVertical;
			}

			set
			{
				if (this.colocTableFunction.ThresholdVertical != value)
				{
					// The vertical threshold is a y position, so it moves the horizontal line
					// along with the labels, mask and table.
					this.colocTableFunction.ThresholdVertical = value;
					this.UpdateHorizontalLine();
					this.OnPropertyChanged("ThresholdVertical");
				}
			}
		}

		/// <summary>Gets or sets the scale of the horizontal axis.</summary>
		public int ScaleHorizontalItem
		{
			get
			{
				return this.scaleHorizontalItem;
			}

			set
			{
				if (this.scaleHorizontalItem != value)
				{
					// ScaleHorizontal is applied before the field is stored, so listeners of
					// ScaleHorizontalItem see the new scale already in effect.
					this.ScaleHorizontal = value;
					this.scaleHorizontalItem = value;

					this.OnPropertyChanged("ScaleHorizontalItem");
					// Raised because the visibility depends on whether both items are
					// non-negative.
					this.OnPropertyChanged("AutoScalingDimensionVisibility");
				}
			}
		}

		/// <summary>Gets or sets the scale of the vertical axis.</summary>
		public int ScaleVerticalItem
		{
			get
			{
				return this.scaleVerticalItem;
			}

			set
			{
				if (this.scaleVerticalItem != value)
				{
					this.ScaleVertical = value;
					this.scaleVerticalItem = value;

					this.OnPropertyChanged("ScaleVerticalItem");
					this.OnPropertyChanged("AutoScalingDimensionVisibility");
				}
			}
		}

		/// <summary>Gets or sets the scale of the horizontal axis.</summary>
		public int ScaleHorizontal
		{
			get
			{
				// Reads through the wrapper, which falls back to the automatic scale when the
				// stored value is negative.
				return this.scatterPlotFunction.ScaleHorizontal;
			}

			set
			{
				if (this.scatterPlotFunction.ScaleHorizontal != value)
				{
					this.scatterPlotFunction.ScaleHorizontal = value;
					// Re-runs the scatter plot synchronously with the new scale, then clamps the
					// threshold. Example: the scale drops from 256 to 128 with threshold 200;
					// since 200 > 128, the threshold becomes 127. ScatterPlotFunction_Completed
					// also clamps to scale - 1 when it runs.
					this.scatterPlotFunction.Execute(false);

					if (ThresholdHorizontal > ScaleHorizontal)
					{
						ThresholdHorizontal = ScaleHorizontal - 1;
					}

					this.UpdateVerticalLine();
					this.OnPropertyChanged("ScaleHorizontal");
				}
			}
		}

		/// <summary>Gets or sets the scale of the vertical axis.</summary>
		public int ScaleVertical
		{
			get
			{
				return this.scatterPlotFunction.ScaleVertical;
			}

			set
			{
				if (this.scatterPlotFunction.ScaleVertical != value)
				{
					this.scatterPlotFunction.ScaleVertical = value;
					// Same sequence as ScaleHorizontal, applied to the vertical axis and the
					// horizontal line.
					this.scatterPlotFunction.Execute(false);

					if (ThresholdVertical > ScaleVertical)
					{
						ThresholdVertical = ScaleVertical - 1;
					}

					this.UpdateHorizontalLine();
					this.OnPropertyChanged("ScaleVertical");
				}
			}
		}

		/// <summary>Gets or sets the channel for the vertical axis.</summary>
		public int VerticalChannel
		{
			get
			{
				return this.scatterPlotFunction.IndexVertical;
			}

			set
			{
				if (this.scatterPlotFunction.IndexVertical != value)
				{
					// The index goes to the scatter, table and threshold functions now. The
					// extract function reads it from scatterPlotFunction each time a mask is made.
					// The notification at the end recalculates the table and reselects the
					// channels in the image pane.
					this.scatterPlotFunction.IndexVertical = value;
					this.colocTableFunction.IndexVertical = value;
					this.colocThresholdFunction.IndexVertical = value;

					this.scatterPlotFunction.Execute(false);
					this.UpdateRegionsMask();
					this.OnPropertyChanged("VerticalChannel");
				}
			}
		}

		/// <summary>Gets or sets the channel for the horizontal axis.</summary>
		public int HorizontalChannel
		{
			get
			{
				return this.scatterPlotFunction.IndexHorizontal;
			}

			set
			{
				if (this.scatterPlotFunction.IndexHorizontal != value)
				{
					// Same distribution as VerticalChannel, for the horizontal axis.
					this.scatterPlotFunction.IndexHorizontal = value;
					this.colocTableFunction.IndexHorizontal = value;
					this.colocThresholdFunction.IndexHorizontal = value;

					this.scatterPlotFunction.Execute(false);
					this.UpdateRegionsMask();
					this.OnPropertyChanged("HorizontalChannel");
				}
			}
		}

		/// <summary>Gets or sets a value for the auto scaling dimension.</summary>
		public ScatterPlotAutoScalingMode AutoScalingDimension
		{
			get
			{
				return this.scatterPlotFunction.AutoScalingDimension;
			}

			set
			{
				if (this.scatterPlotFunction.AutoScalingDimension != value)
				{
					this.scatterPlotFunction.AutoScalingDimension = value;
					this.OnPropertyChanged("AutoScalingDimension");
					// Runs asynchronously and passes true as the pre-execute flag.
					this.scatterPlotFunction.Execute(true, true);
				}
			}
		}


		public Visibility AutoScalingDimensionVisibility
		{
			get
			{
				// Collapsed when there is at most one auto-scaling mode or when both axis items
				// are non-negative. Example: items -1 and 256 with three modes give Visible, while
				// items 128 and 256 give Collapsed.
				if (this.AutoScalingDimensionCollection.Count < 2 || (this.ScaleHorizontalItem >= 0 && this.ScaleVerticalItem >= 0))
				{
					return Visibility.Collapsed;
				}
				else
				{
					return Visibility.Visible;
				}
			}
		}


		public MetadataListItemCollection AutoScalingDimensionCollection
		{
			get
			{
				// Options come from the scatter function's AutoScalingDimension metadata. The
				// as-cast yields null if that metadata is not a MetadataListItemCollection.
				return (this.scatterPlotFunction.Function.Metadata["AutoScalingDimension"].ValueMetadata as MetadataListItemCollection);
			}
		}

		/// <summary>Gets the range items to choose from.</summary>
		public MetadataListItemCollection RangeItemCollection
		{
			get
			{
				// Both axes offer the list from the ScaleHorizontal metadata.
				return (this.scatterPlotFunction.Function.Metadata["ScaleHorizontal"].ValueMetadata as MetadataListItemCollection);
			}
		}

		/// <summary>Gets the channel items to choose from.</summary>
		public MetadataListItemCollection ChannelItemCollection
		{
			get
			{
				return this.channelItemCollection;
			}
		}

		/// <summary>Gets or sets the transparency for the color mask.</summary>
		public double OverlayTransparency
		{
			get { return this.imageViewer.OverlayTransparency; }
			set
			{
				// Stored on the image pane, where it is the weight of the mask colour in the
				// blend; changing it repaints that pane.
				if (this.imageViewer.OverlayTransparency != value)
				{
					this.imageViewer.OverlayTransparency = value;
					this.OnPropertyChanged("OverlayTransparency");
				}
			}
		}

		/// <summary>Gets the available channel color modes.</summary>
		public ChannelColorModes ChannelColorModes
		{
			get
			{
				return ChannelColorModes.OwnColor | ChannelColorModes.RangeIndicator;
			}
		}

		/// <summary>Gets or sets a value indicating whether to show the overlap image or the colocalization table.</summary>
		public bool? ShowTable
		{
			get { return this.showTable; }
			set
			{
				// A new value starts a table calculation through OnPropertyChanged. CalculateTable
				// does nothing while the value is false.
				if (this.showTable != value)
				{
					this.showTable = value.Value;
					this.OnPropertyChanged("ShowTable");
				}
			}
		}

		/// <summary>Gets a value indicating whether the scatter plot has some graphic elements.</summary>
		public bool HasSPGraphicElements
		{
			get
			{
				return this.hasSPGraphicElements;
			}

			private set
			{
				if (this.hasSPGraphicElements != value)
				{
					this.hasSPGraphicElements = value;
					this.OnPropertyChanged("HasSPGraphicElements");
				}
			}
		}

		/// <summary>Gets or sets a value indicating whether one can select regions in scatter plot.</summary>
		public bool RegionSelect
		{
			get
			{
				return this.regionSelect;
			}

			set
			{
				if (this.regionSelect != value)
				{
					// The scatter pane's operation mode changes at once: it takes the view's
					// current mode when enabled and Normal otherwise.
					this.regionSelect = value;
					this.scatterPlotViewer.OperationMode = (this.regionSelect ? this.OperationMode : ViewOperationModes.Normal);
					this.OnPropertyChanged("RegionSelect");
				}
			}
		}

		#endregion
		#region Public Methods


		/// <summary>Determines whether the specified document is supported.</summary>
		/// <param name="document">Document to check.</param>
		/// <returns>True if document is supported.</returns>
		public static bool SupportsDocument(DocumentBase document)
		{
			// Accepts only image documents that have at least one sub-block, are not suppressing
			// tile updates, have one scene and several channels, and use a non-colour pixel type.
			// Colocalization must also be licensed and enabled. Example: a two-channel grayscale
			// single-scene image passes, while an RGB or multi-scene image is refused.
			ImageDocument image = document as ImageDocument;

			if (image == null)
            {
                return false;
            }   
			
			if (image.SubBlocks.Count < 1 || image.SuppressUpdateForTiles)
            {
                return false;
            }   

			return !image.Bounds.IsMultiScene && image.Bounds.IsMultiChannel && !PixelHelper.GetIsColor(image.PixelType) && ZENLicensor.IsLicensed(ZENLicenseID.Colocalization) && ZENLicensor.Instance.IsEnabledColocalization;
		}

		/// <summary>Segments the interesting regions and places them in a separated image.</summary>
		public void CreateCutMask()
		{
			// Copies the current thresholds, channels and ticked quadrants into the extract
			// function before the cut.
			this.colocExtractFunction.ThresholdHorizontal = this.ThresholdHorizontal;
			this.colocExtractFunction.ThresholdVertical = this.ThresholdVertical;
			this.colocExtractFunction.IndexHorizontal = this.scatterPlotFunction.IndexHorizontal;
			this.colocExtractFunction.IndexVertical = this.scatterPlotFunction.IndexVertical;
			this.colocExtractFunction.Quadrant = this.GetQuadrants();

			ImageDocument image = new ImageDocument();

			// The new document is added to the document area on the UI thread, synchronously at
			// Send priority, before the function writes into it.
			System.Windows.Application.Current.Dispatcher.Invoke(
				System.Windows.Threading.DispatcherPriority.Send,
				new ThreadStart(
					delegate
					{
						DocumentContainerArea.Instance.Add(image);
					}));

			this.colocExtractFunction.Output = image;

			// The result is written into the new document with CreateOverlay off and no ROI
			// bounds. Both settings are restored after the run for the next UpdateRegionsMask.
			bool oldCreateOverlay = this.colocExtractFunction.CreateOverlay;
			this.colocExtractFunction.CreateOverlay = false;

			SubsetBounds oldRoiBounds = this.colocExtractFunction.RoiBounds;
			this.colocExtractFunction.RoiBounds = null;

			this.colocExtractFunction.Execute(false);

			this.colocExtractFunction.RoiBounds = oldRoiBounds;
			// Resets the started handle after the synchronous run, because UpdateRegionsMask skips
			// extraction while that handle is signalled.
			((Zenlelio.Micro.IGetJobHandles)this.colocExtractFunction.Function).GetIsStartedHandle().Reset();

			this.colocExtractFunction.CreateOverlay = oldCreateOverlay;
			// Output is cleared, so UpdateRegionsMask creates a fresh ImageDocument for the mask
			// the next time it runs.
			this.colocExtractFunction.Output = null;

			image.SetModified();
		}
        public void ExtractScatterPlot()
		{
			// Runs the scatter function once into a new document, with auto scaling forced to
			// Minimum, no ROI bounds and drawInDocument set. Output, bounds and mode are then
			// restored so the scatter pane keeps its own plot.
			object oldOutput = this.scatterPlotFunction.Output;
			ImageDocument image = new ImageDocument();

			System.Windows.Application.Current.Dispatcher.Invoke(
				System.Windows.Threading.DispatcherPriority.Send,
				new ThreadStart(
					delegate
					{
						DocumentContainerArea.Instance.Add(image);
					}));

			this.scatterPlotFunction.Output = image;

			ScatterPlotAutoScalingMode oldScalingMode = this.scatterPlotFunction.AutoScalingDimension;
			SubsetBounds oldRoiBounds = this.scatterPlotFunction.RoiBounds;

			this.scatterPlotFunction.AutoScalingDimension = ScatterPlotAutoScalingMode.Minimum;
			this.scatterPlotFunction.RoiBounds = null;

			// While set, any UpdateHorizontalLine or UpdateVerticalLine reached during Execute
			// draws the threshold lines and labels into the new document's first layer.
			this.drawInDocument = true;

			this.scatterPlotFunction.Execute(false);

			this.drawInDocument = false;
			this.scatterPlotFunction.RoiBounds = oldRoiBounds;
			this.scatterPlotFunction.AutoScalingDimension = oldScalingMode;

			this.scatterPlotFunction.Output = oldOutput;

			image.SetModified();
		}
        public void ExtractTable()
		{
			// Runs the table function synchronously into a new table document, with
			// CreateTableView on and no ROI bounds. The old output is restored afterwards so the
			// table pane keeps showing its own data.
			object oldOutput = this.colocTableFunction.Output;
			this.colocTableFunction.Output = new Zenlelio.Micro.Data.TableDocument();
			this.colocTableFunction.CreateTableView = true;

			SubsetBounds oldRoiBounds = this.colocTableFunction.RoiBounds;
			this.colocTableFunction.RoiBounds = null;

			this.colocTableFunction.Execute(false);

			this.colocTableFunction.RoiBounds = oldRoiBounds;
			this.colocTableFunction.CreateTableView = false;

			this.colocTableFunction.Output = oldOutput;
		}

		/// <summary>Computes the optimal threshold of the scatter plot.</summary>
		public void UpdateAutoThreshold()
		{
            this.colocThresholdFunction.Execute(true);
			// ThresholdHorizontal, ThresholdVertical are updated on Function.Completed
		}

		/// <summary>Gets the overlay of the selected pane.</summary>
		/// <param name="fromImagePane">Value indicating whether to return the overlay from the image pane.</param>
		/// <returns>The LayoutViewModel.s of the selected pane.</returns>
		public LayersViewModel GetOverlay(bool fromImagePane)
		{
			if (fromImagePane)
			{
				return this.imageViewer.Overlay;
			}
			else
			{
				return this.scatterPlotViewer.Overlay;
			}
		}

		#endregion

		#region Protected Methods


		protected override void OnActivated()
		{
			// Activates both panes, redraws the threshold lines and reselects the image pane
			// channels. It then raises the channel and scale properties so bound controls read the
			// current values.
			base.OnActivated();
			this.imageViewer.Activate();
			this.scatterPlotViewer.Activate();

			this.UpdateHorizontalLine();
			this.UpdateVerticalLine();
			this.UpdataeChannelSelectorControl();

			this.OnPropertyChanged("VerticalChannel");
			this.OnPropertyChanged("HorizontalChannel");
			this.OnPropertyChanged("ScaleHorizontalItem");
			this.OnPropertyChanged("ScaleVerticalItem");
			this.OnPropertyChanged("AutoScalingDimension");
		}


		protected override void OnDeactivated()
		{
			base.OnDeactivated();
			this.imageViewer.Deactivate();
			this.scatterPlotViewer.Deactivate();
		}



		/// <summary>
		/// Overrides the base recalculation with no work.
		/// </summary>
		protected override void RecalcVisualCore()
		{
		}


		protected override void SetCurrentImageAccessorCore(ImageAccessor oldImageAccessor, ImageAccessor newImageAccessor)
		{
			// For images with more than three dimensions, the image pane gets the new accessor
			// directly and the base handling runs only while the image pane has focus. Otherwise
			// only the base handling runs.
			if (this.ImageDocumentBounds.Dimensionality > 3)
			{
				if (this.focusOnImagePane)
				{
					base.SetCurrentImageAccessorCore(oldImageAccessor, newImageAccessor);
				}

				this.imageViewer.SetImageAccessor(newImageAccessor);
			}
			else
			{
				base.SetCurrentImageAccessorCore(oldImageAccessor, newImageAccessor);
			}
		}


		protected override void OnImageAccessorBoundsChanged()
		{
			// For images with more than three dimensions, the shown bounds become the ROI bounds
			// of all four functions, and the plot, table and mask are recomputed asynchronously.
			if (this.ImageDocumentBounds.Dimensionality > 3)
			{
				bool canRender = true;
				SubsetBounds imageAccessorBounds = this.ImageAccessorBounds;

				// With a plugin, its render accessor's bounds replace the view's bounds. If it
				// returns null, the bounds are still stored but nothing is recomputed.
				if (this.Plugin != null)
				{
					ImageAccessor renderImageAccessor = this.Plugin.GetRenderImageAccessor(imageAccessorBounds);
					if (renderImageAccessor != null)
					{
						imageAccessorBounds = renderImageAccessor.Bounds;
					}
					else
					{
						canRender = false;
					}
				}

				this.scatterPlotFunction.RoiBounds = imageAccessorBounds;
				this.colocExtractFunction.RoiBounds = imageAccessorBounds;
				this.colocTableFunction.RoiBounds = imageAccessorBounds;
				this.colocThresholdFunction.RoiBounds = imageAccessorBounds;

				if (this.scatterPlotFunction.Input != null && canRender)
				{
					this.scatterPlotFunction.Execute(true);
					this.CalculateTable(true);
					this.UpdateRegionsMask();
				}
			}
			else
			{
				base.OnImageAccessorBoundsChanged();
			}
		}


		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			// The base notification always goes out first. The forwarding below runs only when no
			// forwarding is already in progress.
			base.OnPropertyChanged(e);

			if (this.lockProperties)
			{
				return;
			}

			this.lockProperties = true;

			// The target pane is chosen after any focus change has been applied, so the
			// FocusOnImagePane case addresses the newly focused pane.
			ImageViewModel activeViewer = this.focusOnImagePane ? (ImageViewModel)this.imageViewer : this.scatterPlotViewer;

			switch (e.PropertyName)
			{
				case "IsInterpolationEnabled":
				case "IsAutoZoom":
				case "Zoom":
				case "ZoomRelative":
				case "IsNavigatorVisible":
					// Copies the value from this view to the focused pane by reflection. The
					// pane's echo arrives while lockProperties is set and is not forwarded again.
					CopyProperty(this, activeViewer, e.PropertyName);
					break;
				case "FocusOnImagePane":
					// The pane re-announces its settings with a trailing asterisk. The pane
					// handlers catch those names, strip the asterisk and copy the pane's values
					// into this view, so the view shows the newly focused pane's zoom.
					activeViewer.RaisePropertyChanged("IsInterpolationEnabled*");
					activeViewer.RaisePropertyChanged("IsAutoZoom*");
					activeViewer.RaisePropertyChanged("Zoom*");
					activeViewer.RaisePropertyChanged("ZoomRelative*");
					activeViewer.RaisePropertyChanged("IsNavigatorVisible*");
					break;
				// A channel change recomputes the table and marks the two chosen channels in the
				// image pane's display setting.
				case "HorizontalChannel":
					this.CalculateTable(true);
					this.UpdataeChannelSelectorControl();
					break;
				case "VerticalChannel":
					this.CalculateTable(true);
					this.UpdataeChannelSelectorControl();
					break;
				case "ShowTable":
					this.CalculateTable(true);
					break;
				default:
					break;
			}

			this.lockProperties = false;
		}


		protected override void OnZoomChanged(double oldZoom)
		{
			// Zoom goes only to the focused pane; the other pane keeps its own zoom.
			if (this.focusOnImagePane)
			{
				this.imageViewer.Zoom = this.Zoom;
			}
			else
			{
				this.scatterPlotViewer.Zoom = this.Zoom;
			}

			this.InvalidateVisual();
		}


		protected override void OnOperationModeChanged(ViewOperationModes oldValue, ViewOperationModes newValue)
		{
			base.OnOperationModeChanged(oldValue, newValue);
			// The image pane always follows the view's mode. The scatter pane turns Pan into
			// Normal unless region selection is on, so dragging there moves the thresholds instead
			// of panning.
			this.imageViewer.OperationMode = newValue;
			this.scatterPlotViewer.OperationMode = (newValue == ViewOperationModes.Pan && !this.regionSelect) ? ViewOperationModes.Normal : newValue;
		}

		protected override void OnDocDataChanged()
		{
			ImageDocument doc = this.Data as ImageDocument;

			if (doc == null)
			{
				return;
			}

			// Opens Z-stacks at the middle plane. Example: StartZ 0 and SizeZ 11 give 0 + 11 / 2 =
			// 5, and SizeZ 10 also gives 5 through integer division.
			if (doc.Bounds.IsZStack)
			{
				int middleZ = doc.Bounds.StartZ + doc.Bounds.SizeZ / 2;
				this.ViewAspect.SetCurrentIndex(ImageDimension.Z, middleZ);
			}
		}


		protected override void OnDataChanged(object oldData, object newData)
		{
			bsLock = true;
			base.OnDataChanged(oldData, newData);

			if (newData != null)
			{
				this.imageViewer.Data = newData;
				// The image pane shows only the first graphics layer of the new document.
				this.imageViewer.Overlay.Layers.Clear();
				this.imageViewer.Overlay.Layers.Add(((ImageDocument)newData).Metadata.Layers[0]);
				this.Plugin = this.imageViewer.ViewerPlugin as ViewerPlugin;
				this.OnPropertyChanged("ImagePaneView");

				// Each list entry carries the channel's position as its value, so
				// HorizontalChannel and VerticalChannel are positions in the display setting.
				this.channelItemCollection.Clear();
				int k = 0;
				foreach (ChannelSetting ch in ((ImageDocument)newData).Metadata.DisplaySetting.Channels)
				{
					MetadataListItem item = new MetadataListItem(k++, ch.Name);

					this.channelItemCollection.Add(item);
				}

				this.OnPropertyChanged("ChannelItemCollection");

				// All four functions read the new document. The scatter function gets a fresh
				// output document, which the scatter pane then displays.
				this.scatterPlotFunction.Input = newData;
				this.colocTableFunction.Input = newData;
				this.colocExtractFunction.Input = newData;
				this.colocThresholdFunction.Input = newData;
				this.scatterPlotFunction.Output = new ImageDocument();

				// Without a viewer plugin, everything is computed here: the auto threshold
				// asynchronously, the plot synchronously so it is filled before the pane is bound,
				// and the table synchronously when shown. With a plugin, these runs happen in
				// ImageOverlayView.OnPluginNewBitmapAvailable.
				if (this.ViewerPlugin == null)
				{
					this.UpdateAutoThreshold();
					this.scatterPlotFunction.Execute(false);
					this.CalculateTable(false);
				}

				ImageDocument image = (ImageDocument)this.scatterPlotFunction.Output;

				this.scatterPlotViewer.Data = image;
				this.scatterPlotViewer.Overlay.Layers.Clear();
				// The scatter pane shows only the output's first graphics layer, without a ruler
				// and in Normal mode, so drags set the thresholds.
				this.scatterPlotViewer.Overlay.Layers.Add(image.Metadata.Layers[0]);
				this.scatterPlotViewer.IsRulerVisible = false;
				this.scatterPlotViewer.OperationMode = ViewOperationModes.Normal;
				this.OnPropertyChanged("ScatterPlotView");

				this.colocTableViewer.Data = this.colocTableFunction.Output;
				this.OnPropertyChanged("ColocTableView");

				if (this.ViewerPlugin == null)
				{
					this.UpdateHorizontalLine();
					this.UpdateVerticalLine();
				}
			}
			else
			{
				// Without data every pane and function is detached. The threshold wrapper has no
				// Output to clear.
				this.imageViewer.Data = null;
				this.scatterPlotViewer.Data = null;
				this.scatterPlotFunction.Input = null;
				this.scatterPlotFunction.Output = null;
				this.colocTableFunction.Input = null;
				this.colocTableViewer.Data = null;
				this.colocExtractFunction.Input = null;
				this.colocExtractFunction.Output = null;
				this.colocThresholdFunction.Input = null;
			}

			bsLock = false;
		}
		#endregion

		#region Protected Methods



		#endregion


		protected override double GetAutoZoomFactor()
		{
			// Auto-zoom uses the focused pane's factor.
			if (this.focusOnImagePane)
			{
				return this.imageViewer.AutoZoomFactor;
			}
			else
			{
				return this.scatterPlotViewer.AutoZoomFactor;
			}
		}



		#region Private Methods

		/// <summary>Copies specified property from src to dst.</summary>
		/// <param name="src">Source data context.</param>
		/// <param name="dst">Destination data context.</param>
		/// <param name="propertyName">Property name for copying.</param>
		private static void CopyProperty(ImageViewModel src, ImageViewModel dst, string propertyName)
		{
			// Looks up the property by name on each runtime type. Both objects need a public
			// readable and writable property of that name; otherwise GetProperty returns null and
			// the call throws.
			object value = src.GetType().GetProperty(propertyName).GetValue(src, null);
			dst.GetType().GetProperty(propertyName).SetValue(dst, value, null);
		}

		/// <summary>Creates a DisplaySetting</summary>
		/// <param name="color">The color of the display setting.</param>
		/// <param name="name">The name of the display setting.</param>
		/// <returns>The created display setting object.</returns>
		private DisplaySetting CreateDisplaySetting(Color color, string name)
		{
			// Builds a one-channel setting with its own colour, initially unticked. The channel's
			// PropertyChanged hook sends every change through
			// ColocRegionSelection_PropertyChanged.
			DisplaySetting result = new DisplaySetting();

			result.IsSingleChannelSelectable = true;
			result.Channels.Add(new ChannelSetting());
			result.Channels[0].Name = name;
			result.Channels[0].ColorMode = ChannelColorModes.OwnColor;
			result.Channels[0].Color = color;
			result.Channels[0].IsSelected = false;
			result.Channels[0].PropertyChanged += this.ColocRegionSelection_PropertyChanged;

			return result;
		}

		/// <summary>Draws the region labels in the scatter plot.</summary>
		/// <param name="thresholdLineIntersection">The scatter plot point of the two threshold lines.</param>
		/// <param name="drawInDocument">Value indicating whether to draw in the document or in the scatter plot view.</param>
		private void DrawScatterPlotRegionsLabel(Point thresholdLineIntersection, bool drawInDocument)
		{
			// Each of the four labels is placed midway between the clamped line intersection and
			// the frame edges, one per quadrant.
			Int32Rect frame = this.scatterPlotFunction.Frame;

			int left = frame.X;
			int top = frame.Y;
			int right = left + frame.Width;
			int bottom = top + frame.Height;

			// Clamps the intersection into the frame. Example: frame X 10, width 200 and an
			// intersection at x 250 give posx 210.
			double posx = Math.Min(Math.Max(thresholdLineIntersection.X, left), left + frame.Width);
			double posy = Math.Min(Math.Max(thresholdLineIntersection.Y, top), top + frame.Height);

			TextBoxGraphics[] g = new TextBoxGraphics[4];

			int i;

			for (i = 0; i < 4; i++)
			{
				string name = "spRegions" + (i + 1);
				// Labels are found by name (spRegions1 to spRegions4) in the target layer and
				// created only when missing, so repeated calls move the same four elements.
				TextBoxGraphics tb = (drawInDocument ? ((ImageDocument)this.scatterPlotFunction.Output).Metadata.Layers[0].Elements.FindName(name) : this.scatterPlotViewer.RegionsLayer.Elements.FindName(name)) as TextBoxGraphics;

				if (tb == null)
				{
					tb = new TextBoxGraphics();
					tb.SetRectangle(0, 0, 25, 25);
					// This starting centre is overwritten by the moves below.
					tb.MoveElementToNewCenter((posx + right) / 2, (posy + top) / 2);
					tb.LineDrawStyle = LineDrawStyle.Solid;
					tb.Text = (i + 1).ToString();
					tb.FontSize = 16;
					tb.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
					tb.IsProtected = true;
					tb.HorizontalAlignment = HorizontalAlignment.Center;
					tb.Name = name;

					if (drawInDocument)
					{
						((ImageDocument)this.scatterPlotFunction.Output).Metadata.Layers[0].Elements.Add(tb);
					}
					else
					{
						this.scatterPlotViewer.RegionsLayer.Elements.Add(tb);
					}
				}

				g[i] = tb;
			}

			// Protection is lifted only for the moves and restored right after them.
			for (i = 0; i < 4; i++)
			{
				g[i].IsProtected = false;
			}

			// Screen y grows downwards while vertical values grow upwards, so label 1 sits
			// right-bottom, 2 left-top, 3 right-top and 4 left-bottom, matching the quadrant
			// settings. Example: with frame 10,10,200,200 and the intersection at 110,110, label 1
			// goes to 160,160 and label 2 to 60,60.
			g[0].MoveElementToNewCenter((posx + right) / 2, (posy + bottom) / 2);
			g[1].MoveElementToNewCenter((posx + left) / 2, (posy + top) / 2);
			g[2].MoveElementToNewCenter((posx + right) / 2, (posy + top) / 2);
			g[3].MoveElementToNewCenter((posx + left) / 2, (posy + bottom) / 2);

			for (i = 0; i < 4; i++)
			{
				g[i].IsProtected = true;
			}
		}

		/// <summary>Draws the vertical line for threshold display.</summary>
		/// <param name="screenCoordinateX">The screem coordinate of the vertical line.</param>
		/// <param name="drawInDocument">Value indicating whether to draw in the document or in the scatter plot view.</param>
		private void DrawVerticalLine(double screenCoordinateX, bool drawInDocument)
		{
			Int32Rect frame = this.scatterPlotFunction.Frame;

			// Clamps x into the frame, then finds or creates the line named verticalThresholdLine
			// and spans it from the frame's top to its bottom.
			screenCoordinateX = Math.Min(Math.Max(screenCoordinateX, frame.X), frame.X + frame.Width);

			LineGraphics l = (drawInDocument ? ((ImageDocument)this.scatterPlotFunction.Output).Metadata.Layers[0].Elements.FindName("verticalThresholdLine") : this.scatterPlotViewer.RegionsLayer.Elements.FindName("verticalThresholdLine")) as LineGraphics;

			if (l == null)
			{
				l = new LineGraphics();
				l.Name = "verticalThresholdLine";
				l.Stroke = new SolidColorBrush(Color.FromRgb(255, 255, 255));
				l.StrokeThickness = 1;

				if (drawInDocument)
				{
					((ImageDocument)this.scatterPlotFunction.Output).Metadata.Layers[0].Elements.Add(l);
				}
				else
				{
					this.scatterPlotViewer.RegionsLayer.Elements.Add(l);
				}
			}

			// The line is unprotected just for the coordinate update and protected again
			// afterwards.
			l.IsProtected = false;
			l.X1 = screenCoordinateX;
			l.Y1 = frame.Y;
			l.X2 = screenCoordinateX;
			l.Y2 = frame.Y + frame.Height;
			l.IsProtected = true;
		}

		/// <summary>Draws the vertical line for threshold.</summary>
		private void UpdateVerticalLine()
		{
			// Returns early while either scale is 0, which also avoids dividing by it below.
			if (this.ScaleHorizontal == 0 || this.ScaleVertical == 0)
			{
				return;
			}

			Int32Rect frame = this.scatterPlotFunction.Frame;
			// Uses integer arithmetic: threshold times frame width is divided by the scale before
			// conversion to double. Example: threshold 100, frame X 10, width 200, scale 256 give
			// 20000 / 256 = 78, so x = 88. The y value is measured up from the frame bottom:
			// threshold 64, Y 10, height 200, scale 256 give 10 + 200 - 50 = 160.
			double screenCoordinateX = this.ThresholdHorizontal * frame.Width / this.ScaleHorizontal + frame.X;
			double screenCoordinateY = frame.Y + frame.Height - this.ThresholdVertical * frame.Height / this.ScaleVertical;

			this.DrawVerticalLine(screenCoordinateX, this.drawInDocument);
			this.DrawScatterPlotRegionsLabel(new Point(screenCoordinateX, screenCoordinateY), this.drawInDocument);
			// Every line move ends with a mask and table refresh, which lockUpdateRegions can
			// suppress.
			this.UpdateRegionsMask();
		}

		/// <summary>Draws the horizontal line for threshold.</summary>
		/// <param name="screenCoordinateY">The screem coordinate of the horizontal line.</param>
		/// <param name="drawInDocument">Value indicating whether to draw in the document or in the scatter plot view.</param>
		private void DrawHorizontalLine(double screenCoordinateY, bool drawInDocument)
		{
			Int32Rect frame = this.scatterPlotFunction.Frame;

			// Clamps y into the frame, then spans the line named horizontalThresholdLine across
			// the frame's full width.
			screenCoordinateY = Math.Min(Math.Max(screenCoordinateY, frame.Y), frame.Y + frame.Height);

			LineGraphics l = (drawInDocument ? ((ImageDocument)this.scatterPlotFunction.Output).Metadata.Layers[0].Elements.FindName("horizontalThresholdLine") : this.scatterPlotViewer.RegionsLayer.Elements.FindName("horizontalThresholdLine")) as LineGraphics;

			if (l == null)
			{
				l = new LineGraphics();
				l.Name = "horizontalThresholdLine";
				l.Stroke = new SolidColorBrush(Color.FromRgb(255, 255, 255));
				l.StrokeThickness = 1;

				if (drawInDocument)
				{
					((ImageDocument)this.scatterPlotFunction.Output).Metadata.Layers[0].Elements.Add(l);
				}
				else
				{
					this.scatterPlotViewer.RegionsLayer.Elements.Add(l);
				}
			}

			l.IsProtected = false;
			l.X1 = frame.X;
			l.Y1 = screenCoordinateY;
			l.X2 = frame.X + frame.Width;
			l.Y2 = screenCoordinateY;
			l.IsProtected = true;
		}

		/// <summary>Draws the horizontal line for threshold.</summary>
		private void UpdateHorizontalLine()
		{
			if (this.ScaleHorizontal == 0 || this.ScaleVertical == 0)
			{
				return;
			}

			Int32Rect frame = this.scatterPlotFunction.Frame;
			// Uses the same mapping as UpdateVerticalLine. Both coordinates are needed because the
			// labels sit around the intersection.
			double screenCoordinateX = this.ThresholdHorizontal * frame.Width / this.ScaleHorizontal + frame.X;
			double screenCoordinateY = frame.Y + frame.Height - this.ThresholdVertical * frame.Height / this.ScaleVertical;

			this.DrawHorizontalLine(screenCoordinateY, this.drawInDocument);
			this.DrawScatterPlotRegionsLabel(new Point(screenCoordinateX, screenCoordinateY), this.drawInDocument);
			this.UpdateRegionsMask();
		}

		/// <summary>Computes actual quadrants.</summary>
		/// <returns>Quadrants to show.</returns>
		private ColocExtractFunction.Quadrants GetQuadrants()
		{
			// Combines the ticked quadrants into flags. Example: quadrants 1 and 3 ticked give
			// HorizontalChannel | Colocalization = 5, and none ticked gives None.
			ColocExtractFunction.Quadrants quad = ColocExtractFunction.Quadrants.None;

			if (this.ds1.Channels[0].IsSelected)
			{
				quad |= ColocExtractFunction.Quadrants.HorizontalChannel;
			}

			if (this.ds2.Channels[0].IsSelected)
			{
				quad |= ColocExtractFunction.Quadrants.VerticalChannel;
			}

			if (this.ds3.Channels[0].IsSelected)
			{
				quad |= ColocExtractFunction.Quadrants.Colocalization;
			}

			if (this.ds4.Channels[0].IsSelected)
			{
				quad |= ColocExtractFunction.Quadrants.BackGround;
			}

			return quad;
		}

		/// <summary>Updates the colocalization extract function and recalculates the overlay if nessecary.</summary>
		private void UpdateRegionsMask()
		{
			ColocExtractFunction.Quadrants regionSelection = this.GetQuadrants();

			// Extraction is skipped while regions are locked, while an extract run's started
			// handle is still signalled, or when no quadrant is ticked. The table is still
			// recomputed unless regions are locked.
			if (!this.lockUpdateRegions && !((Zenlelio.Micro.IGetJobHandles)this.colocExtractFunction.Function).GetIsStartedHandle().WaitOne(0) && regionSelection != ColocExtractFunction.Quadrants.None)
			{
				// Colours are passed in quadrant order 1 to 4, matching the flag order of
				// Quadrants.
				Color[] colors = new[] { this.ds1.Channels[0].Color, this.ds2.Channels[0].Color, this.ds3.Channels[0].Color, this.ds4.Channels[0].Color };

				this.colocExtractFunction.ThresholdHorizontal = this.ThresholdHorizontal;
				this.colocExtractFunction.ThresholdVertical = this.ThresholdVertical;
				this.colocExtractFunction.IndexHorizontal = this.scatterPlotFunction.IndexHorizontal;
				this.colocExtractFunction.IndexVertical = this.scatterPlotFunction.IndexVertical;
				this.colocExtractFunction.Quadrant = regionSelection;
				this.colocExtractFunction.OverlayColour = colors;

				// Creates the mask document lazily; after CreateCutMask clears Output, the next
				// mask gets a new document.
				if (this.colocExtractFunction.Output == null)
				{
					this.colocExtractFunction.Output = new ImageDocument();
				}

				// The mask is built with CreateOverlay on, unlike the cut, and ImageOverlayView
				// repaints when the run completes.
				this.colocExtractFunction.CreateOverlay = true;
				this.colocExtractFunction.Execute(true);
			}

			if (!this.lockUpdateRegions)
			{
				this.CalculateTable(true);
			}
		}

		/// <summary>Updates the channel selector control.</summary>
		private void UpdataeChannelSelectorControl()
		{
			DisplaySetting ds = this.imageViewer.DisplaySetting;

			ChannelSettingCollection channels = ds.Channels;

			// Ticks exactly the two analysed channels in the image pane. Example: with four
			// channels, HorizontalChannel 0 and VerticalChannel 2, channels 0 and 2 are selected
			// and 1 and 3 cleared. If both indices are equal, only that channel is ticked.
			for (int i = 0; i < channels.Count; i++)
			{
				if (i != this.VerticalChannel && i != this.HorizontalChannel)
				{
					channels[i].IsSelected = false;
				}
				else
				{
					channels[i].IsSelected = true;
				}
			}
		}

		private bool HasUserDrawnSPElements()
		{
			// Counts user shapes in the scatter output's Annotation layer, meaning unprotected
			// elements other than scale bars and frequent annotations. Returns false when there is
			// no output document or no such layer.
			ImageDocument imageDoc = this.scatterPlotFunction.Output as ImageDocument;
			if (imageDoc == null)
			{
				return false;
			}

			GraphicLayer layer = imageDoc.Metadata.Layers.FindName("Annotation");
			if (layer == null)
			{
				return false;
			}

			int count = 0;
			foreach (GraphicElement g in layer.Elements)
			{
				if (!g.IsProtected && g.Category != "ScaleBarGraphics" && g.Category != "FrequentAnnotationsGraphics")
				{
					count++;
				}
			}

			return (count > 0);
		}

		#endregion


		private void CalculateTable(bool async)
		{
			// The table runs only while it is shown; switching ShowTable on starts the catch-up
			// run.
			if (this.showTable)
			{
				this.colocTableFunction.Execute(async);
			}
		}

		private void SetEnabledGraphicTools()
		{
			// Only rectangle, Bezier, circle and polygon tools are offered, as a pipe-separated
			// list with leading and trailing separators.
			System.Text.StringBuilder enabledTools = new System.Text.StringBuilder();

			enabledTools.Append("|RectangleGraphics");
			enabledTools.Append("|BezierGraphics");
			enabledTools.Append("|CircleGraphics");
			enabledTools.Append("|PolygonGraphics");
			enabledTools.Append("|");

			this.EnabledTools = enabledTools.ToString();
		}

		private void ScatterPlotFunction_Completed(object sender, FunctionCompletedEventArgs e)
		{
			// Both lines and labels are redrawn from the new frame before the thresholds are
			// clamped to the new scale.
			this.UpdateHorizontalLine();
			this.UpdateVerticalLine();

			// Example: scale 128 and threshold 200 give 127, while a threshold already below scale
			// - 1 is kept. The setters redraw only if a value changed.
			this.ThresholdHorizontal = Math.Min(this.ThresholdHorizontal, this.ScaleHorizontal - 1);
			this.ThresholdVertical = Math.Min(this.ThresholdVertical, this.ScaleVertical - 1);

			// The scales are announced after the clamp so bound controls read the new range.
			this.OnPropertyChanged("ScaleVertical");
			this.OnPropertyChanged("ScaleHorizontal");
		}

		private void ColocTableFunction_Completed(object sender, FunctionCompletedEventArgs e)
		{
			// Rebinds the table pane to the function's output after each run.
			this.colocTableViewer.Data = this.colocTableFunction.Output;
		}

		private void ColocThresholdFunction_Completed(object sender, FunctionCompletedEventArgs e)
		{
			// Applies both computed thresholds under lockUpdateRegions, so the mask and table run
			// once after both are set instead of after each.
			this.lockUpdateRegions = true;
			this.ThresholdHorizontal = this.colocThresholdFunction.ThresholdHorizontal;
			this.ThresholdVertical = this.colocThresholdFunction.ThresholdVertical;
			this.lockUpdateRegions = false;
			this.UpdateRegionsMask();
		}

        private void ScatterPlotViewer_MouseMove(Point p, MouseEventArgs e)
        {
            // Drags the thresholds only while the button is down and the scatter pane is in Normal
            // mode. Points outside the frame, including its right and bottom edge, are ignored.
            if (this.isMouseDown && this.scatterPlotViewer.OperationMode == ViewOperationModes.Normal)
            {
                Int32Rect frame = this.scatterPlotFunction.Frame;

                if (p.X >= frame.X && p.X < frame.X + frame.Width && p.Y >= frame.Y && p.Y < frame.Y + frame.Height)
                {
                    this.lockUpdateRegions = true;
                    // This is the inverse of the line mapping, rounded to the nearest step.
                    // Example: frame 10,10,200,200, scale 256 and a point at 110,60 give (110 -
                    // 10) * 256 / 200 = 128 horizontally and (200 - 50) * 256 / 200 = 192
                    // vertically.
                    this.ThresholdHorizontal = (int)(((p.X - frame.X) * this.ScaleHorizontal / frame.Width) + 0.5);
                    this.ThresholdVertical = (int)(((frame.Height - (p.Y - frame.Y)) * this.ScaleVertical / frame.Height) + 0.5);
                    this.lockUpdateRegions = false;
                    this.UpdateRegionsMask();
                }
            }
        }

        private void ScatterPlotViewer_MouseUp(Point p, MouseButtonEventArgs e)
        {
            this.isMouseDown = false;
        }

		private void ScatterPlotViewer_MouseDown(Point p, MouseButtonEventArgs e)
		{
			this.isMouseDown = true;
			// Clicking the scatter pane gives it focus and starts a possible threshold drag.
			this.FocusOnImagePane = false;
		}

		private void ImageViewer_MouseDown(Point p, MouseButtonEventArgs e)
		{
			this.FocusOnImagePane = true;
		}

		private void ColocRegionSelection_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Any change to a quadrant channel refreshes the cut-mask button state.
			this.OnPropertyChanged("EnableCutMaskButton");

			// With ticked quadrants the mask is recomputed. With none, the image pane is only
			// repainted, and ModifyBitmapSource then skips the blend.
			if (this.GetQuadrants() != ColocExtractFunction.Quadrants.None)
			{
				this.UpdateRegionsMask();
			}
			else
			{
				this.imageViewer.Invalidate();
			}
		}

		private void ScatterPlotViewer_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "IsInterpolationEnabled*":
				case "IsAutoZoom*":
				case "Zoom*":
				case "ZoomRelative*":
				case "IsNavigatorVisible*":
				case "IsNavigatorVisible":
					// Starred names come from the focus case in OnPropertyChanged: the asterisk is
					// stripped and the pane's value is copied into this view. IsNavigatorVisible
					// is also copied when it arrives unstarred.
					CopyProperty(this.scatterPlotViewer, this, e.PropertyName.TrimEnd('*'));
					break;
				case "Data":
					// New scatter data can change the scales, so their bindings are refreshed.
					this.OnPropertyChanged("ScaleHorizontal");
					this.OnPropertyChanged("ScaleVertical");
					break;
				case "OperationMode":
					// Moves the scatter pane out of Normal or Pan into the mode RegionSelect
					// dictates. lockProperties stops the reassignment's own OperationMode
					// notification from repeating this.
					if (!this.lockProperties)
					{
						if (this.scatterPlotViewer.OperationMode == ViewOperationModes.Normal ||
							this.scatterPlotViewer.OperationMode == ViewOperationModes.Pan)
						{
							this.lockProperties = true;
							this.scatterPlotViewer.OperationMode = (this.regionSelect ? this.OperationMode : ViewOperationModes.Normal);
							this.lockProperties = false;
						}
					}

					break;
				default:
					break;
			}
		}

		private void ImageViewer_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "IsInterpolationEnabled*":
				case "IsAutoZoom*":
				case "Zoom*":
				case "ZoomRelative*":
				case "IsNavigatorVisible*":
				case "IsNavigatorVisible":
					// Does the same copying as the scatter pane handler, from the image pane into
					// this view.
					CopyProperty(this.imageViewer, this, e.PropertyName.TrimEnd('*'));
					break;
				default:
					break;
			}
		}

		private void ScatterPlotViewerOverlay_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// A moved shape in the scatter pane updates the scatter region through its Update
				// method, then recomputes the mask and table. The plot itself is not re-run.
				case "ActiveCenterX":
				case "ActiveCenterY":
					this.scatterPlotFunction.UpdateScatterRegions();
					this.UpdateRegionsMask();
					break;
				case "ElementsCollectionAdd":
					// Element additions are ignored here.
					return;
				case "NewGraphicElementDrawn":
					LayersViewModel scatterPlotViewerOverlay = sender as LayersViewModel;

					// Newly drawn shapes show no measurement text.
					if (scatterPlotViewerOverlay != null && scatterPlotViewerOverlay.NewGraphicElementDrawn)
					{
						foreach (GraphicElement e1 in scatterPlotViewerOverlay.ChangedElements)
						{
							e1.IsMeasurementVisible = false;
						}
					}

					break;
				case "ActiveElement":
					// Removes event, scale bar and frequent annotation graphics from the first
					// layer, then refreshes HasSPGraphicElements and the RegionSelect binding.
					GraphicElementCollection elements = (sender as LayersViewModel).Layers[0].Elements;

					for (int i = elements.Count - 1; i >= 0; i--)
					{
						if (elements[i].Category == "EventsGraphics" || elements[i].Category == "ScaleBarGraphics" || elements[i].Category == "FrequentAnnotationsGraphics")
						{
							elements.RemoveAt(i);
						}
					}

					this.HasSPGraphicElements = this.HasUserDrawnSPElements();
					this.OnPropertyChanged("RegionSelect");

					// With shape selection kept, the image pane takes the view's operation mode.
					if (this.scatterPlotViewer.Overlay.IsShapeSelectionKept)
					{
						this.imageViewer.OperationMode = this.OperationMode;
					}

					break;
				case "Delete":
					// After a delete, region selection stays on only if user shapes remain.
					this.HasSPGraphicElements = this.HasUserDrawnSPElements();
					this.RegionSelect = this.HasSPGraphicElements && this.regionSelect;
					break;
				case "NextNewShapeCategory":
					string newShape = (sender as LayersViewModel).NextNewShapeCategory;

					// Scale bar and frequent annotation tools are not passed on to the other
					// overlays.
					if (newShape == "FrequentAnnotationsGraphics" || newShape == "ScaleBarGraphics")
					{
						return;
					}

					// The chosen shape tool is applied to the view's overlay and to both pane
					// overlays, so the same tool is active in either pane.
					this.Overlay.NextNewShapeCategory = newShape;
					this.imageViewer.Overlay.NextNewShapeCategory = newShape;
					this.scatterPlotViewer.Overlay.NextNewShapeCategory = newShape;

					switch (newShape)
					{
						case "Select":
						case "Clone":
							break;
						default:
							// Drawing tools other than Select and Clone turn regionSelect on when
							// the scatter output has no user shapes yet. The field is set
							// directly, so no RegionSelect notification or operation mode change
							// follows from this handler.
							this.regionSelect = this.HasUserDrawnSPElements() ? this.regionSelect : true;
							break;
					}

					break;
				default:
					break;
			}
		}

		private void ImageViewerOverlay_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Ignored during OnDataChanged, while the image pane's layers are being replaced.
			if (bsLock)
			{
				return;
			}
			switch (e.PropertyName)
			{
				case "ActiveCenterX":
				case "ActiveCenterY":
					// A moved shape in the image pane updates the scatter region and re-runs the
					// plot asynchronously before the mask and table.
					this.scatterPlotFunction.UpdateScatterRegions();
					this.scatterPlotFunction.Execute(true);
					this.UpdateRegionsMask();
					break;
				case "NewGraphicElementDrawn":
					LayersViewModel imageViewerOverlay = sender as LayersViewModel;

					if (imageViewerOverlay.NewGraphicElementDrawn)
					{
						foreach (GraphicElement g in imageViewerOverlay.ChangedElements)
						{
							g.IsMeasurementVisible = false;
						}
					}

					break;
				case "ActiveElement":
					// A change of active shape in the image pane re-runs the plot and the table.
					// Region selection is turned off when the scatter output has no user shapes,
					// and with shape selection kept the scatter pane's mode is re-applied.
					this.scatterPlotFunction.Execute(true);
					this.CalculateTable(true);

					if (!this.HasUserDrawnSPElements())
					{
						this.RegionSelect = false;
					}

					if (this.imageViewer.Overlay.IsShapeSelectionKept)
					{
						this.scatterPlotViewer.OperationMode = (this.regionSelect ? this.OperationMode : ViewOperationModes.Normal);
					}

					break;
				case "NextNewShapeCategory":
					string newShape = (sender as LayersViewModel).NextNewShapeCategory;

					if (newShape == "FrequentAnnotationsGraphics" || newShape == "ScaleBarGraphics")
					{
						return;
					}

					// As in the scatter pane handler, the tool category is kept the same on all
					// three overlays.
					this.Overlay.NextNewShapeCategory = newShape;
					this.imageViewer.Overlay.NextNewShapeCategory = newShape;
					this.scatterPlotViewer.Overlay.NextNewShapeCategory = newShape;
					break;
				default:
					break;
			}
		}

		private static void HandleFunctionError(object sender, FunctionCompletedEventArgs e)
		{
			// Attached to the scatter, extract and table functions; only runs that report an Error
			// are logged.
			if (e.Error != null)
			{
				LocalEventLog.Instance.Add(LocalEventType.Error, e.Error);
			}
		}

		#region Helper Classes

		/// <summary>
		/// Reflection wrapper around the ScatterPlot processing function. Each property is read or
		/// written by name on the function's runtime type, so a name missing there makes
		/// GetProperty return null and the access throw.
		/// </summary>
		internal class ScatterPlotFunction
		{
			private ImageProcessingFunction scatterPlotFunction;

			public ScatterPlotFunction()
			{
				this.scatterPlotFunction = new ScatterPlot();

				if (this.scatterPlotFunction == null)
				{
					throw new ArgumentException("Could not load processing assembly!");
				}

				// Dirty handling and the job manager display are switched off, as they are for
				// each wrapped processing function.
				this.scatterPlotFunction.UseDirtyHandling = false;
				this.scatterPlotFunction.IsJobmanagerVisible = false;

				this.scatterPlotFunction.Completed += new EventHandler<FunctionCompletedEventArgs>(ImageColocalizationViewModel.HandleFunctionError);

				// Normalization is on for every scatter plot made here.
				this.Normalization = true;
			}

			public object Input
			{
				get
				{
					return this.scatterPlotFunction.GetType().GetProperty("Input").GetValue(this.scatterPlotFunction, null);
				}

				set
				{
					this.scatterPlotFunction.GetType().GetProperty("Input").SetValue(this.scatterPlotFunction, value, null);
				}
			}

			public object Output
			{
				get
				{
					return this.scatterPlotFunction.GetType().GetProperty("Output").GetValue(this.scatterPlotFunction, null);
				}

				set
				{
					this.scatterPlotFunction.GetType().GetProperty("Output").SetValue(this.scatterPlotFunction, value, null);
				}
			}

			public SubsetBounds RoiBounds
			{
				get
				{
					return (SubsetBounds)this.scatterPlotFunction.GetType().GetProperty("RoiBounds").GetValue(this.scatterPlotFunction, null);
				}

				set
				{
					this.scatterPlotFunction.GetType().GetProperty("RoiBounds").SetValue(this.scatterPlotFunction, value, null);
				}
			}

			public int IndexHorizontal
			{
				get
				{
					return (int)this.scatterPlotFunction.GetType().GetProperty("IndexHorizontal").GetValue(this.scatterPlotFunction, null);
				}

				set
				{
					this.scatterPlotFunction.GetType().GetProperty("IndexHorizontal").SetValue(this.scatterPlotFunction, value, null);
				}
			}

			public int IndexVertical
			{
				get
				{
					return (int)this.scatterPlotFunction.GetType().GetProperty("IndexVertical").GetValue(this.scatterPlotFunction, null);
				}

				set
				{
					this.scatterPlotFunction.GetType().GetProperty("IndexVertical").SetValue(this.scatterPlotFunction, value, null);
				}
			}

			public int ScaleHorizontal
			{
				get
				{
					int result = (int)this.scatterPlotFunction.GetType().GetProperty("ScaleHorizontal").GetValue(this.scatterPlotFunction, null);

					// A negative stored scale falls back to AutoScaleHorizontal. Example: a stored
					// -1 returns whatever AutoScaleHorizontal holds, while a stored 256 is
					// returned as is.
					if (result < 0)
					{
						result = (int)this.scatterPlotFunction.GetType().GetProperty("AutoScaleHorizontal").GetValue(this.scatterPlotFunction, null);
					}

					return result;
				}

				set
				{
					this.scatterPlotFunction.GetType().GetProperty("ScaleHorizontal").SetValue(this.scatterPlotFunction, value, null);
				}
			}

			public int ScaleVertical
			{
				get
				{
					int result = (int)this.scatterPlotFunction.GetType().GetProperty("ScaleVertical").GetValue(this.scatterPlotFunction, null);

					// Same fallback as ScaleHorizontal, using AutoScaleVertical.
					if (result < 0)
					{
						result = (int)this.scatterPlotFunction.GetType().GetProperty("AutoScaleVertical").GetValue(this.scatterPlotFunction, null);
					}

					return result;
				}

				set
				{
					this.scatterPlotFunction.GetType().GetProperty("ScaleVertical").SetValue(this.scatterPlotFunction, value, null);
				}
			}

			public PixelType OutputResolution
			{
				get
				{
					return (PixelType)this.scatterPlotFunction.GetType().GetProperty("OutputResolution").GetValue(this.scatterPlotFunction, null);
				}

				set
				{
					this.scatterPlotFunction.GetType().GetProperty("OutputResolution").SetValue(this.scatterPlotFunction, value, null);
				}
			}

			public bool Normalization
			{
				get
				{
					return (bool)this.scatterPlotFunction.GetType().GetProperty("Normalization").GetValue(this.scatterPlotFunction, null);
				}

				set
				{
					this.scatterPlotFunction.GetType().GetProperty("Normalization").SetValue(this.scatterPlotFunction, value, null);
				}
			}

			public System.Windows.Int32Rect Frame
			{
				get
				{
					// Frame gives the plot rectangle that every line, label and mouse mapping in
					// the view model uses.
					return (System.Windows.Int32Rect)this.scatterPlotFunction.GetType().GetProperty("Frame").GetValue(this.scatterPlotFunction, null);
				}

				set
				{
					this.scatterPlotFunction.GetType().GetProperty("Frame").SetValue(this.scatterPlotFunction, value, null);
				}
			}

			public FunctionBase Function
			{
				get
				{
					return this.scatterPlotFunction;
				}
			}

			public object ScatterRegion
			{
				get
				{
					return this.scatterPlotFunction.GetType().GetProperty("ScatterRegion").GetValue(this.scatterPlotFunction, null);
				}

				set
				{
					this.scatterPlotFunction.GetType().GetProperty("ScatterRegion").SetValue(this.scatterPlotFunction, value, null);
				}
			}

			public LayersViewModel Overlay
			{
				get
				{
					// Reads and writes the Overlay property of the ScatterRegion object, not of
					// the function itself.
					return (LayersViewModel)this.ScatterRegion.GetType().GetProperty("Overlay").GetValue(this.ScatterRegion, null);
				}

				set
				{
					this.ScatterRegion.GetType().GetProperty("Overlay").SetValue(this.ScatterRegion, value, null);
				}
			}

			public ScatterPlotAutoScalingMode AutoScalingDimension
			{
				get
				{
					return (ScatterPlotAutoScalingMode)this.scatterPlotFunction.GetType().GetProperty("AutoScalingDimension").GetValue(this.scatterPlotFunction, null);
				}

				set
				{
					this.scatterPlotFunction.GetType().GetProperty("AutoScalingDimension").SetValue(this.scatterPlotFunction, value, null);
				}
			}

			public void Execute(bool asych)
			{
				// The one-argument form passes false as the pre-execute flag; asych selects
				// ExecuteAsync over Execute.
				this.Execute(asych, false);
			}

			public void Execute(bool asych, bool asyncPreExecute)
			{
				if (asych)
				{
					this.scatterPlotFunction.ExecuteAsync(asyncPreExecute);
				}
				else
				{
					this.scatterPlotFunction.Execute();
				}
			}

			public void UpdateScatterRegions()
			{
				// Calls the ScatterRegion's parameterless Update method by reflection.
				this.ScatterRegion.GetType().GetMethod("Update").Invoke(this.ScatterRegion, null);
			}

			public void ResetScaleCache()
			{
				// Calls ResetScaleCache on the function; ImageOverlayView does this before it sets
				// a new rendered input.
				this.scatterPlotFunction.GetType().GetMethod("ResetScaleCache").Invoke(this.scatterPlotFunction, null);
			}
		}

		/// <summary>
		/// Reflection wrapper around the ColocalizationExtract function, with the same by-name
		/// access as ScatterPlotFunction.
		/// </summary>
		internal class ColocExtractFunction
		{
			private ImageProcessingFunction colocExtractFunction;

			public ColocExtractFunction()
			{
				this.colocExtractFunction = new ColocalizationExtract();

				if (this.colocExtractFunction == null)
				{
					throw new ArgumentException("Could not load processing assembly!");
				}

				this.colocExtractFunction.UseDirtyHandling = false;
				this.colocExtractFunction.IsJobmanagerVisible = false;

				this.colocExtractFunction.Completed += new EventHandler<FunctionCompletedEventArgs>(ImageColocalizationViewModel.HandleFunctionError);
			}

			public object Input
			{
				get
				{
					return this.colocExtractFunction.GetType().GetProperty("Input").GetValue(this.colocExtractFunction, null);
				}

				set
				{
					this.colocExtractFunction.GetType().GetProperty("Input").SetValue(this.colocExtractFunction, value, null);
				}
			}

			public object Output
			{
				get
				{
					return this.colocExtractFunction.GetType().GetProperty("Output").GetValue(this.colocExtractFunction, null);
				}

				set
				{
					this.colocExtractFunction.GetType().GetProperty("Output").SetValue(this.colocExtractFunction, value, null);
				}
			}

			public SubsetBounds RoiBounds
			{
				get
				{
					return (SubsetBounds)this.colocExtractFunction.GetType().GetProperty("RoiBounds").GetValue(this.colocExtractFunction, null);
				}

				set
				{
					this.colocExtractFunction.GetType().GetProperty("RoiBounds").SetValue(this.colocExtractFunction, value, null);
				}
			}

			public int IndexHorizontal
			{
				get
				{
					return (int)this.colocExtractFunction.GetType().GetProperty("IndexHorizontal").GetValue(this.colocExtractFunction, null);
				}

				set
				{
					this.colocExtractFunction.GetType().GetProperty("IndexHorizontal").SetValue(this.colocExtractFunction, value, null);
				}
			}

			public int IndexVertical
			{
				get
				{
					return (int)this.colocExtractFunction.GetType().GetProperty("IndexVertical").GetValue(this.colocExtractFunction, null);
				}

				set
				{
					this.colocExtractFunction.GetType().GetProperty("IndexVertical").SetValue(this.colocExtractFunction, value, null);
				}
			}

			public int ThresholdHorizontal
			{
				get
				{
					return (int)this.colocExtractFunction.GetType().GetProperty("ThresholdHorizontal").GetValue(this.colocExtractFunction, null);
				}

				set
				{
					this.colocExtractFunction.GetType().GetProperty("ThresholdHorizontal").SetValue(this.colocExtractFunction, value, null);
				}
			}

			public int ThresholdVertical
			{
				get
				{
					return (int)this.colocExtractFunction.GetType().GetProperty("ThresholdVertical").GetValue(this.colocExtractFunction, null);
				}

				set
				{
					this.colocExtractFunction.GetType().GetProperty("ThresholdVertical").SetValue(this.colocExtractFunction, value, null);
				}
			}

			public bool CreateOverlay
			{
				get
				{
					return (bool)this.colocExtractFunction.GetType().GetProperty("CreateOverlay").GetValue(this.colocExtractFunction, null);
				}

				set
				{
					this.colocExtractFunction.GetType().GetProperty("CreateOverlay").SetValue(this.colocExtractFunction, value, null);
				}
			}

			public Color[] OverlayColour
			{
				get
				{
					// The wrapped property is named OverlayColours.
					return (Color[])this.colocExtractFunction.GetType().GetProperty("OverlayColours").GetValue(this.colocExtractFunction, null);
				}

				set
				{
					this.colocExtractFunction.GetType().GetProperty("OverlayColours").SetValue(this.colocExtractFunction, value, null);
				}
			}

			public Quadrants Quadrant
			{
				get
				{
					return (Quadrants)this.colocExtractFunction.GetType().GetProperty("Quadrant").GetValue(this.colocExtractFunction, null);
				}

				set
				{
					this.colocExtractFunction.GetType().GetProperty("Quadrant").SetValue(this.colocExtractFunction, value, null);
				}
			}

			public FunctionBase Function
			{
				get
				{
					return this.colocExtractFunction;
				}
			}

			public object ScatterRegion
			{
				get
				{
					return this.colocExtractFunction.GetType().GetProperty("ScatterRegion").GetValue(this.colocExtractFunction, null);
				}

				set
				{
					this.colocExtractFunction.GetType().GetProperty("ScatterRegion").SetValue(this.colocExtractFunction, value, null);
				}
			}

			public void Execute(bool asych)
			{
				if (asych)
				{
					this.colocExtractFunction.ExecuteAsync();
				}
				else
				{
					this.colocExtractFunction.Execute();
				}
			}

			/// <summary>
			/// Bit flags with one bit per quadrant, so any combination can be passed; EntireImage
			/// holds all four bits, value 15.
			/// </summary>
			[Flags]
			public enum Quadrants
			{
				None = 0,
				HorizontalChannel = 1,
				VerticalChannel = 2,
				Colocalization = 4,
				BackGround = 8,
				EntireImage = HorizontalChannel | VerticalChannel | Colocalization | BackGround,
			}
		}

		/// <summary>
		/// Reflection wrapper around the ColocalizationTable function. It also holds the current
		/// thresholds that the view reads.
		/// </summary>
		internal class ColocalizationTableFunction
		{
			private ImageProcessingFunction colocalizationTableFunction;

			public ColocalizationTableFunction()
			{
				this.colocalizationTableFunction = new ColocalizationTable();

				if (this.colocalizationTableFunction == null)
				{
					throw new ArgumentException("Could not load processing assembly!");
				}

				this.colocalizationTableFunction.UseDirtyHandling = false;
				this.colocalizationTableFunction.IsJobmanagerVisible = false;

				this.colocalizationTableFunction.Completed += new EventHandler<FunctionCompletedEventArgs>(ImageColocalizationViewModel.HandleFunctionError);

				// Table view creation stays off except during ExtractTable.
				this.CreateTableView = false;
			}

			public object Input
			{
				get
				{
					return this.colocalizationTableFunction.GetType().GetProperty("Input").GetValue(this.colocalizationTableFunction, null);
				}

				set
				{
					this.colocalizationTableFunction.GetType().GetProperty("Input").SetValue(this.colocalizationTableFunction, value, null);
				}
			}

			public object Output
			{
				get
				{
					return this.colocalizationTableFunction.GetType().GetProperty("Output").GetValue(this.colocalizationTableFunction, null);
				}

				set
				{
					this.colocalizationTableFunction.GetType().GetProperty("Output").SetValue(this.colocalizationTableFunction, value, null);
				}
			}

			public SubsetBounds RoiBounds
			{
				get
				{
					return (SubsetBounds)this.colocalizationTableFunction.GetType().GetProperty("RoiBounds").GetValue(this.colocalizationTableFunction, null);
				}

				set
				{
					this.colocalizationTableFunction.GetType().GetProperty("RoiBounds").SetValue(this.colocalizationTableFunction, value, null);
				}
			}

			public int IndexHorizontal
			{
				get
				{
					return (int)this.colocalizationTableFunction.GetType().GetProperty("IndexHorizontal").GetValue(this.colocalizationTableFunction, null);
				}

				set
				{
					this.colocalizationTableFunction.GetType().GetProperty("IndexHorizontal").SetValue(this.colocalizationTableFunction, value, null);
				}
			}

			public int IndexVertical
			{
				get
				{
					return (int)this.colocalizationTableFunction.GetType().GetProperty("IndexVertical").GetValue(this.colocalizationTableFunction, null);
				}

				set
				{
					this.colocalizationTableFunction.GetType().GetProperty("IndexVertical").SetValue(this.colocalizationTableFunction, value, null);
				}
			}

			public int ThresholdHorizontal
			{
				get
				{
					return (int)this.colocalizationTableFunction.GetType().GetProperty("ThresholdHorizontal").GetValue(this.colocalizationTableFunction, null);
				}

				set
				{
					this.colocalizationTableFunction.GetType().GetProperty("ThresholdHorizontal").SetValue(this.colocalizationTableFunction, value, null);
				}
			}

			public int ThresholdVertical
			{
				get
				{
					return (int)this.colocalizationTableFunction.GetType().GetProperty("ThresholdVertical").GetValue(this.colocalizationTableFunction, null);
				}

				set
				{
					this.colocalizationTableFunction.GetType().GetProperty("ThresholdVertical").SetValue(this.colocalizationTableFunction, value, null);
				}
			}

			public bool CreateTableView
			{
				get
				{
					return (bool)this.colocalizationTableFunction.GetType().GetProperty("CreateTableView").GetValue(this.colocalizationTableFunction, null);
				}

				set
				{
					this.colocalizationTableFunction.GetType().GetProperty("CreateTableView").SetValue(this.colocalizationTableFunction, value, null);
				}
			}

			public FunctionBase Function
			{
				get
				{
					return this.colocalizationTableFunction;
				}
			}

			public object ScatterRegion
			{
				get
				{
					return this.colocalizationTableFunction.GetType().GetProperty("ScatterRegion").GetValue(this.colocalizationTableFunction, null);
				}

				set
				{
					this.colocalizationTableFunction.GetType().GetProperty("ScatterRegion").SetValue(this.colocalizationTableFunction, value, null);
				}
			}

			public void Execute(bool asych)
			{
				if (asych)
				{
					this.colocalizationTableFunction.ExecuteAsync();
				}
				else
				{
					this.colocalizationTableFunction.Execute();
				}
			}
		}

		/// <summary>
		/// Reflection wrapper around the ColocalizationThreshold function. Thresholds are only
		/// readable here and are picked up in ColocThresholdFunction_Completed.
		/// </summary>
		internal class ColocalizationThresholdFunction
		{
			private ImageProcessingFunction colocalizationThresholdFunction;

			public ColocalizationThresholdFunction()
			{
				this.colocalizationThresholdFunction = new ColocalizationThreshold();

				if (this.colocalizationThresholdFunction == null)
				{
					throw new ArgumentException("Could not load processing assembly!");
				}

				this.colocalizationThresholdFunction.UseDirtyHandling = false;
				this.colocalizationThresholdFunction.IsJobmanagerVisible = false;
			}

			public object Input
			{
				get
				{
					return this.colocalizationThresholdFunction.GetType().GetProperty("Input").GetValue(this.colocalizationThresholdFunction, null);
				}

				set
				{
					this.colocalizationThresholdFunction.GetType().GetProperty("Input").SetValue(this.colocalizationThresholdFunction, value, null);
				}
			}

			public int IndexHorizontal
			{
				get
				{
					return (int)this.colocalizationThresholdFunction.GetType().GetProperty("IndexHorizontal").GetValue(this.colocalizationThresholdFunction, null);
				}

				set
				{
					this.colocalizationThresholdFunction.GetType().GetProperty("IndexHorizontal").SetValue(this.colocalizationThresholdFunction, value, null);
				}
			}

			public int IndexVertical
			{
				get
				{
					return (int)this.colocalizationThresholdFunction.GetType().GetProperty("IndexVertical").GetValue(this.colocalizationThresholdFunction, null);
				}

				set
				{
					this.colocalizationThresholdFunction.GetType().GetProperty("IndexVertical").SetValue(this.colocalizationThresholdFunction, value, null);
				}
			}

			public int ThresholdHorizontal
			{
				get
				{
					return (int)this.colocalizationThresholdFunction.GetType().GetProperty("ThresholdHorizontal").GetValue(this.colocalizationThresholdFunction, null);
				}
			}

			public int ThresholdVertical
			{
				get
				{
					return (int)this.colocalizationThresholdFunction.GetType().GetProperty("ThresholdVertical").GetValue(this.colocalizationThresholdFunction, null);
				}
			}

			public object ScatterRegion
			{
				get
				{
					return this.colocalizationThresholdFunction.GetType().GetProperty("ScatterRegion").GetValue(this.colocalizationThresholdFunction, null);
				}

				set
				{
					this.colocalizationThresholdFunction.GetType().GetProperty("ScatterRegion").SetValue(this.colocalizationThresholdFunction, value, null);
				}
			}

			public SubsetBounds RoiBounds
			{
				get
				{
					return (SubsetBounds)this.colocalizationThresholdFunction.GetType().GetProperty("RoiBounds").GetValue(this.colocalizationThresholdFunction, null);
				}

				set
				{
					this.colocalizationThresholdFunction.GetType().GetProperty("RoiBounds").SetValue(this.colocalizationThresholdFunction, value, null);
				}
			}

			public FunctionBase Function
			{
				get
				{
					return this.colocalizationThresholdFunction;
				}
			}

			public void Execute(bool asych)
			{
				if (asych)
				{
					this.colocalizationThresholdFunction.ExecuteAsync();
				}
				else
				{
					this.colocalizationThresholdFunction.Execute();
				}
			}
		}

		/// <summary>
		/// Wraps a DataDisplayViewModel: DataViewObject is bound as the table pane, and Data is set
		/// by reflection.
		/// </summary>
		internal class DataView
		{
			private ViewerBase dataView;

			public DataView()
			{
				this.dataView = new DataDisplayViewModel();

				if (this.dataView == null)
				{
					throw new ArgumentException("Could not load processing assembly!");
				}
			}

			public object DataViewObject
			{
				get { return this.dataView; }
			}

			public object Data
			{
				get
				{
					return this.dataView.GetType().GetProperty("Data").GetValue(this.dataView, null);
				}

				set
				{
					this.dataView.GetType().GetProperty("Data").SetValue(this.dataView, value, null);
				}
			}
		}

		/// <summary>
		/// Image pane that blends the extract output over each rendered bitmap. When a rendered
		/// view arrives, it points all functions at that view. It holds the parent through a
		/// WeakReference, so this pane alone does not keep the parent reachable.
		/// </summary>
		internal class ImageOverlayView : Image2dViewModel
		{
			private WeakReference colocViewer;

			private double overlayTransparency;

			/// <summary>
			/// Last blended bitmap, reused while the extract function's last run did not succeed
			/// and cleared when the plugin delivers a new bitmap.
			/// </summary>
			private BitmapSource lastSuccessfulBitmapSource;

			public ImageOverlayView(ImageColocalizationViewModel colocViewer)
			{
				if (colocViewer == null)
				{
					throw new ArgumentException("ColocViewer is required!");
				}

				this.SetCapabilities(ViewCapabilities.ZoomRectangle |
					ViewCapabilities.Pan |
					ViewCapabilities.ChangeInterpolation |
					ViewCapabilities.PickPixelValues |
					ViewCapabilities.RangeIndicator |
					ViewCapabilities.Navigator);

				this.colocViewer = new WeakReference(colocViewer);
				// Every extract completion repaints this pane while quadrants are ticked.
				this.ColocViewer.colocExtractFunction.Function.Completed += this.ColocExtractFunction_Completed;

				// The default mask weight of 0.5 makes mask and image contribute equally.
				this.overlayTransparency = 0.5;
			}

			public double OverlayTransparency
			{
				get
				{
					return this.overlayTransparency;
				}

				set
				{
					if (this.overlayTransparency != value)
					{
						this.overlayTransparency = value;
						this.InvalidateVisual();
					}
				}
			}

			private ImageColocalizationViewModel ColocViewer
			{
				get { return this.colocViewer.Target as ImageColocalizationViewModel; }
			}

			public void Invalidate()
			{
				this.InvalidateVisual();
			}

			public void SetImageAccessor(ImageAccessor imageAccessor)
			{
				// With a plugin, the pane's bounds are first set from its render accessor when it
				// returns one. Then the accessor is set and the pane repainted.
				if (this.Plugin != null)
				{
					ImageAccessor renderImageAccessor = this.Plugin.GetRenderImageAccessor(imageAccessor.Bounds);

					if (renderImageAccessor != null)
					{
						this.SetImageAccessorBounds(renderImageAccessor.Bounds);
					}
				}

				this.SetCurrentImageAccessor(imageAccessor);
				this.InvalidateVisual();
			}

			protected override BitmapSource ModifyBitmapSource(BitmapSource bitmapSource, SubsetBounds renderBounds, double scale)
			{
				// Blends only while at least one quadrant is ticked; otherwise the base rendering
				// is used unchanged.
				if (this.ColocViewer.GetQuadrants() != ColocExtractFunction.Quadrants.None)
				{
					return this.CreateOverlay(bitmapSource, this.overlayTransparency, renderBounds, scale);
				}

				return base.ModifyBitmapSource(bitmapSource, renderBounds, scale);
			}

			protected override bool OnPluginNewBitmapAvailable()
			{
				this.lastSuccessfulBitmapSource = null;
				// Removing before adding keeps one subscription. The handler unsubscribes itself
				// after the next scatter completion, which makes it a one-shot refresh of the
				// scale controls.
				this.ColocViewer.scatterPlotFunction.Function.Completed -= this.ScatterPlotFunction_Completed;
				this.ColocViewer.scatterPlotFunction.Function.Completed += this.ScatterPlotFunction_Completed;

				ImageAccessor imageAccessor = this.GetRenderImageAccessor();

				// Set name of destination an source documents equal
				ImageDocument imageDocumentSource = this.CurrentImageAccessor.Container as ImageDocument;
				// The rendered document takes the source document's name.
				ImageDocument imageDocumentDestination = imageAccessor.Container as ImageDocument;

				if (imageDocumentDestination != null && imageDocumentSource != null)
				{
					imageDocumentDestination.Name = imageDocumentSource.Name;
				}

				// Only a valid rendered view becomes the new input. The scale cache is reset, all
				// four functions read the rendered container, and plot, table, auto threshold and
				// mask run asynchronously.
				if (this.Plugin.IsRenderedViewValid)
				{
					this.ColocViewer.scatterPlotFunction.ResetScaleCache();
					this.ColocViewer.scatterPlotFunction.Input = imageAccessor.Container;
					this.ColocViewer.colocExtractFunction.Input = imageAccessor.Container;
					this.ColocViewer.colocTableFunction.Input = imageAccessor.Container;
					this.ColocViewer.colocThresholdFunction.Input = imageAccessor.Container;

					this.ColocViewer.scatterPlotFunction.Execute(true);
					this.ColocViewer.colocTableFunction.Execute(true);
					this.ColocViewer.colocThresholdFunction.Execute(true);
					this.ColocViewer.UpdateRegionsMask();
				}

				bool result = base.OnPluginNewBitmapAvailable();
				// After the base handling, the parent view is notified as well.
				this.ColocViewer.OnPluginNewBitmapAvailable();

				return result;
			}

			private unsafe BitmapSource CreateOverlay(BitmapSource originalBitmapSource, double weight, SubsetBounds bounds, double scale)
			{
				// If the last extract run did not succeed, the previous blend is reused, or the
				// plain bitmap when no blend exists yet.
				if (this.ColocViewer.colocExtractFunction.Function.CompletionStatus != CompletionStatus.Success)
				{
					if (this.lastSuccessfulBitmapSource == null)
					{
						return originalBitmapSource;
					}
					else
					{
						return this.lastSuccessfulBitmapSource;
					}
				}

				ImageDocument documentExtracted = this.ColocViewer.colocExtractFunction.Output as ImageDocument;

				if (documentExtracted != null)
				{
					// Renders the mask's first channel over the same bounds and scale as the image
					// bitmap.
					SubsetBounds innerBounds = bounds.Clone();
					innerBounds.SizeC = 1;
					innerBounds.StartC = 0;

					BitmapSource overlay = documentExtracted.CreateAccessor().GetBitmapSource(innerBounds, documentExtracted.Metadata.DisplaySetting, scale);

					using (Image2d over = new Image2d(overlay.PixelWidth, overlay.PixelHeight, PixelType.Bgr24))
					{
						// Images narrower or shorter than 2 pixels are returned unblended.
						if (over.Width < 2 || over.Height < 2)
						{
							return originalBitmapSource;
						}

						using (ImageDataLock lockOver = new ImageDataLock(over))
						{
							overlay.CopyPixels(new Int32Rect(0, 0, over.Width, over.Height), over.GetDataBuffer(), over.BufferSize, over.Stride);

							using (Image2d bmp = new Image2d(originalBitmapSource.PixelWidth, originalBitmapSource.PixelHeight, PixelType.Bgr24))
							{
								using (ImageDataLock lockBmp = new ImageDataLock(bmp))
								{
									originalBitmapSource.CopyPixels(new Int32Rect(0, 0, bmp.Width, bmp.Height), bmp.GetDataBuffer(), bmp.BufferSize, bmp.Stride);

									// Both buffers must have the same size for index-by-index
									// blending; otherwise the plain bitmap is returned.
									if (bmp.BufferSize != over.BufferSize)
									{
										return originalBitmapSource;
									}

									// Overall number of pixels.
									int nTotalPixels = bmp.BufferSize / bmp.Data.GetBytesPerPixel();

									// The overlay weight multiplies the mask, and its complement
									// multiplies the image.
									float overlayWeight = (float)weight;
									float origWeight = 1 - overlayWeight;

									Bgr24Pixel* pOver = (Bgr24Pixel*)over.GetDataBuffer().ToPointer();
									Bgr24Pixel* pOrig = (Bgr24Pixel*)bmp.GetDataBuffer().ToPointer();

									for (int n = 0; n < nTotalPixels; n++)
									{
										float overBlue = pOver[n].Blue * overlayWeight;
										float overGreen = pOver[n].Green * overlayWeight;
										float overRed = pOver[n].Red * overlayWeight;

										// Black mask pixels leave the image pixel unchanged, and
										// with weight 0 every product is 0, so nothing changes.
										// Example with weight 0.5: image 200 and mask 255 give 100
										// + 127.5 + 0.5 = 228 after truncation to byte.
										if (overBlue > 0 || overGreen > 0 || overRed > 0)
										{
											// only modify the pixel if necessary
											float origBlue = pOrig[n].Blue * origWeight;
											float origGreen = pOrig[n].Green * origWeight;
											float origRed = pOrig[n].Red * origWeight;

											pOrig[n].Blue = (byte)(origBlue + overBlue + 0.5f);
											pOrig[n].Green = (byte)(origGreen + overGreen + 0.5f);
											pOrig[n].Red = (byte)(origRed + overRed + 0.5f);
										}
									}
								}

								// The blend is cached for later runs that do not succeed.
								this.lastSuccessfulBitmapSource = bmp.GetBitmapSource();
								return this.lastSuccessfulBitmapSource;
							}
						}
					}
				}

				return originalBitmapSource;
			}

			private void ColocExtractFunction_Completed(object sender, FunctionCompletedEventArgs e)
			{
				// Repaints only while quadrants are ticked; with none, ModifyBitmapSource draws no
				// mask anyway.
				if (this.ColocViewer.GetQuadrants() != ColocExtractFunction.Quadrants.None)
				{
					this.InvalidateVisual();
				}
			}

			private void ScatterPlotFunction_Completed(object sender, FunctionCompletedEventArgs e)
			{
				// Refreshes the scale and auto-scaling bindings after the first plot on new
				// rendered input, then unsubscribes.
				this.ColocViewer.OnPropertyChanged("ScaleHorizontalItem");
				this.ColocViewer.OnPropertyChanged("ScaleVerticalItem");
				this.ColocViewer.OnPropertyChanged("AutoScalingDimension");
				this.ColocViewer.OnPropertyChanged("AutoScalingDimensionVisibility");

				this.ColocViewer.scatterPlotFunction.Function.Completed -= this.ScatterPlotFunction_Completed;
			}
		}

		#endregion
	}
}
