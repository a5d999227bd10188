/*
 * Builds a WPF picture of a sample-holder template and maps pointer positions back onto it, so
 * that containers and support points can be selected and edited. Render works out the font size,
 * label offsets and pens from the template geometry. It subtracts shapesBoundingOffsetX/Y from
 * every coordinate and stores renderSize. CreateVisual wraps one Render pass in a canvas, and the
 * Visual property caches that canvas until InvalidateVisual clears it. The hit-test, select,
 * update and position methods add or subtract the same offsets and the template rotation, so they
 * only match the picture after a Render has run. Template, support point and theme changes all
 * lead to InvalidateVisual, and isVisualInvalidationEnabled lets bulk edits rebuild only once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.ViewModels;

using Res = Zenlelio.Micro.Localizer;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
	/// <summary>
	/// Represents the view model for the <see cref="SampleHolderTemplate"/> object for tiles. 
	/// It implements the <see cref="IVisualizeGraphicElement"/> interface to visualize the template.
	/// </summary>
	public class TilesSampleHolderTemplateViewModel : SampleHolderTemplateViewModel, IVisualizeGraphicElement
	{
		#region Fields

		/// <summary>
		/// Variable with the <see cref="MetadataListItemCollection"/> instance for the categories.
		/// </summary>
		private static readonly MetadataListItemCollection CategoryList = MetadataListItemCollection.ForEnum(typeof(SampleHolderTemplateCategory));

		/// <summary>
		/// Variable with the <see cref="MetadataListItemCollection"/> instance for the reference point location modes.
		/// </summary>
		private static readonly MetadataListItemCollection ReferencePointLocationModeList = MetadataListItemCollection.ForEnum(typeof(ReferencePointLocationMode));

		/// <summary>
		/// Variable with the drawing color constant for the 'tile region filled' brush instance.
		/// </summary>
		private static readonly Color TileRegionFilledColorValue = Color.FromArgb(0xBE, 0xFF, 0xFF, 0x78);

		/// <summary>
		/// Variable with the drawing color constant for the 'single tile region filled' brush instance.
		/// </summary>
		private static readonly Color SingleTileRegionFilledColorValue = Color.FromArgb(0xBE, 0xFF, 0x99, 0x00);

		/// <summary>
		/// Variable with the <see cref="Brush"/> instance for the bounds.
		/// </summary>
		private static readonly Brush BoundsFillValue = new SolidColorBrush(Color.FromArgb(0x7D, 0x38, 0x40, 0x55)).GetAsFrozen() as Brush;

		/// <summary>
		/// Variable with the <see cref="Brush"/> instance for the shape stroke.
		/// </summary>
		private static readonly Brush ShapeStrokeValue = new SolidColorBrush(Color.FromArgb(0x7D, 0xC9, 0xCC, 0xD4)).GetAsFrozen() as Brush;

		/// <summary>
		/// Variable with the <see cref="Brush"/> instance for the shape fill.
		/// </summary>
		private static readonly Brush ShapeFillValue = new LinearGradientBrush(Color.FromArgb(0x7D, 0x0B, 0x0D, 0x12), Color.FromArgb(0x7D, 0x51, 0x59, 0x6E), new Point(0, 0), new Point(1, 0.5)).GetAsFrozen() as Brush;

		/// <summary>
		/// Variable with the <see cref="Brush"/> instance for the reference point stroke.
		/// </summary>
		private static readonly Brush ReferencePointStroke = Brushes.Yellow;

		/// <summary>
		/// Variable with the <see cref="Brush"/> instance for the support point stroke.
		/// </summary>
		private static readonly Brush SupportPointStrokeValue = Brushes.White;

		/// <summary>
		/// Variable with the <see cref="Brush"/> instance for the 'tile region filled' brush.
		/// </summary>
		private static readonly Brush TileRegionFilledBrushValue = new SolidColorBrush(TileRegionFilledColorValue).GetAsFrozen() as Brush;

		/// <summary>
		/// Variable with the <see cref="Brush"/> instance for the 'single tile region filled' brush.
		/// </summary>
		private static readonly Brush SingleTileRegionFilledBrushValue = new SolidColorBrush(SingleTileRegionFilledColorValue).GetAsFrozen() as Brush;

		/// <summary>
		/// Variable with the <see cref="Brush"/> instance for the 'both filled' brush.
		/// </summary>
		private static readonly Brush BothFilledBrushValue = GetBothFilledBrush();

		/// <summary>
		/// Variable with the <see cref="Brush"/> instance for the handle.
		/// </summary>
		private static readonly Brush HandleBrushValue = new RadialGradientBrush(Colors.White, Colors.LightGray).GetAsFrozen() as Brush;

		/// <summary>
		/// Variable with the <see cref="Typeface"/> instance.
		/// </summary>
		private static readonly Typeface TypefaceValue = new Typeface(new FontFamily("Calibri"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

		/// <summary>
		/// Variable with the fond size limit.
		/// </summary>
		private const double MaxFontSize = 30000.0;

		/// <summary>
		/// Variable with the calculation factor for the font size.
		/// </summary>
		private const double FontSizeFactor = 0.04;

		/// <summary>
		/// Variable with the localized text "container".
		/// </summary>
		private static readonly string ShapesTextSingularValue = Res.Instance.GetStringFormat("TilesSampleHolderTemplateViewModel_ShapesTextSingular", "container");

		/// <summary>
		/// Variable with the localized text "containers".
		/// </summary>
		private static readonly string ShapesTextPluralValue = Res.Instance.GetStringFormat("TilesSampleHolderTemplateViewModel_ShapesTextPlural", "containers");

		/// <summary>
		/// Variable with the localized text "Rotation".
		/// </summary>
		private static readonly string RotationTextValue = Res.Instance.GetStringFormat("TilesSampleHolderTemplateViewModel_RotationText", "Rotation");

		/// <summary>
		/// Variable with the shape stroke brush taken from the resources.
		/// </summary>
		private static Brush shapeStrokeDynamic = GetShapeStrokeFromResources();

		/// <summary>
		/// Variable with the selected shape stroke brush taken from the resources.
		/// </summary>
		private static Brush selectedShapeStrokeDynamic = GetSelectedShapeStrokeFromResources();

		/// <summary>
		/// Variable with the text brush taken from the resources.
		/// </summary>
		private static Brush textBrushDynamic = GetTextFromResources();

		/// <summary>
		/// Variable with the <see cref="Canvas"/> for the visualization.
		/// </summary>
		private Canvas visual;

		/// <summary>
		/// Variable with the size of the template presentation in real work coordinates.
		/// </summary>
		private Size renderSize = Size.Empty;

		/// <summary>
		/// Variable with the collection of selected shapes.
		/// </summary>
		private ObservableCollection<SampleHolderShape> selectedShapes;

		/// <summary>
		/// Variable with the collection of selected support points.
		/// </summary>
		private ObservableCollection<SupportPoint> selectedSupportPoints;

        /// <summary>
        /// Variable with the indicator whether tile regions should be filled.
        /// </summary>
        private bool isTileRegionFillEnabled;

        /// <summary>
        /// Variable with the indicator whether single tile regions should be filled.
        /// </summary>
        private bool isSingleTileRegionFillEnabled;

        /// <summary>
        /// Variable with the <see cref="SampleHolderTemplateRepresentationMode"/> representation mode.
        /// </summary>
        private SampleHolderTemplateRepresentationMode representationMode;

		/// <summary>
		/// Variable with the shapes bounding offset x.
		/// </summary>
		private double shapesBoundingOffsetX;

		/// <summary>
		/// Variable with the shapes bounding offset y.
		/// </summary>
		private double shapesBoundingOffsetY;

		/// <summary>
		/// Variable with the radius of the reference point.
		/// </summary>
		private double referencePointRenderRadius = 1000.0;

		/// <summary>
		/// Variable with the radius of the support point.
		/// </summary>
		private double supportPointRenderRadius = 1000.0;

		/// <summary>
		/// Variable with the extra margin for shape label.
		/// </summary>
		private Thickness extraLabelMargin;

		/// <summary>
		/// Variable with the number of columns for the support points.
		/// </summary>
		private int supportPointColumns = 2;

		/// <summary>
		/// Variable with the number of rows for the support points.
		/// </summary>
		private int supportPointRows = 2;

        /// <summary>
        /// Variable with the indicator whether the reference point is visible.
        /// </summary>
        private bool isReferencePointVisible;

        /// <summary>
        /// Variable with the indicator whether the shape label is visible.
        /// </summary>
        private bool isShapeLabelVisible;

		/// <summary>
		/// Variable with the delegate for providing the curren z position.
		/// </summary>
		private ProvideCurrentZPositionDelegate provideCurrentZPosition;

		/// <summary>
		/// Variable with the current <see cref="SupportPointDrawingMode"/> enumeration.
		/// </summary>
		private SupportPointDrawingMode currentSupportPointDrawingMode;

		/// <summary>
		/// Variable with the indicator whether the support point drawing mode should be kept.
		/// </summary>
		private bool isSupportPointDrawingModeKept;

		/// <summary>
		/// Variable with the command for refreshing the current support point drawing mode.
		/// </summary>
		private ICommand refreshCurrentSupportPointDrawingModeCommand;

		/// <summary>
		/// Variable with the indicator whether the visual should be invalidated.
		/// </summary>
		private bool isVisualInvalidationEnabled = true;

		/// <summary>
		/// Variable with the indicator whether the support points modification is enabled.
		/// </summary>
		private bool isSupportPointsModificationEnabled = true;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="TilesSampleHolderTemplateViewModel"/> class.
		/// </summary>
		public TilesSampleHolderTemplateViewModel()
			: this(null)
		{
			// The chained constructor runs first with null, so an instance built this way gets its
			// own empty selection collection that no one else shares.
			this.UseFastDrawText = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TilesSampleHolderTemplateViewModel"/> class.
		/// </summary>
		/// <param name="selectedShapes">The collection of selected shapes.</param>
		public TilesSampleHolderTemplateViewModel(ObservableCollection<SampleHolderShape> selectedShapes)
		{
			// A collection passed in by the caller is kept by reference, so the caller and this
			// view model see the same selection, and changes made on either side decide which
			// containers Render draws with the selected pen.
			if (selectedShapes != null) {
				this.selectedShapes = selectedShapes;
			}
			else {
				this.selectedShapes = new ObservableCollection<SampleHolderShape>();
			}

			// Glyph-run text is the default, and the FormattedText path in Render is used only
			// when a caller turns this off.
			this.UseFastDrawText = true;

			ObjectObserver.Instance.Register(this);
		}

		#endregion

		#region Events

		/// <summary>
		/// Occurs when the selection changes after a bulk operation.
		/// </summary>
		public event EventHandler<EventArgs> BulkSelectionChanged;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the 'tile region filled' brush.
		/// </summary>
		public static Brush TileRegionFilledBrush
		{
			get { return TileRegionFilledBrushValue; }
		}

		/// <summary>
		/// Gets the 'single tile region filled' brush.
		/// </summary>
		public static Brush SingleTileRegionFilledBrush
		{
			get { return SingleTileRegionFilledBrushValue; }
		}

		/// <summary>
		/// Gets the 'both filled' brush.
		/// </summary>
		public static Brush BothFilledBrush
		{
			get { return BothFilledBrushValue; }
		}

		/// <summary>
		/// Gets the <see cref="MetadataListItemCollection"/> instance for the categories for view model.
		/// </summary>
		public static MetadataListItemCollection Categories
		{
			get { return CategoryList; }
		}

		/// <summary>
		/// Gets the <see cref="MetadataListItemCollection"/> instance for the reference point location modes for the view model.
		/// </summary>
		public static MetadataListItemCollection ReferencePointLocationModes
		{
			get { return ReferencePointLocationModeList; }
		}

		/// <summary>
		/// Gets the support point icon name.
		/// </summary>
		public static string SupportPointIconName
		{
			get { return "TilesSupportPoint"; }
		}

		/// <summary>
		/// Gets the stroke brush for support points.
		/// </summary>
		public static Brush SupportPointStroke
		{
			get { return SupportPointStrokeValue; }
		}

		/// <summary>
		/// Gets or sets the size of the bounds in x direction.
		/// </summary>
		public double BoundsSizeX
		{
			get { return this.Template.BoundsSize.Width; }
			// BoundsSize is a Size struct, so one axis is changed by building a new Size that
			// keeps the other axis; the template's BoundsSize notification then reaches
			// Template_PropertyChanged, which raises BoundsSizeX and BoundsSizeY and redraws.
			set { this.Template.BoundsSize = new Size(value, this.Template.BoundsSize.Height); }
		}

		/// <summary>
		/// Gets or sets the size of the bounds in y direction.
		/// </summary>
		public double BoundsSizeY
		{
			get { return this.Template.BoundsSize.Height; }
			set { this.Template.BoundsSize = new Size(this.Template.BoundsSize.Width, value); }
		}

		/// <summary>
		/// Gets the <see cref="Canvas"/> for the visualization.
		/// </summary>
		public Canvas Visual
		{
			get
			{
				// The canvas is built on the first read after an invalidation; InvalidateVisual
				// sets it back to null, so the next binding read runs a full Render through
				// CreateVisual.
				if (this.visual == null) {
					// The lazy build writes the field directly, so reading Visual never raises a
					// change notification by itself.
					visual = this.CreateVisual();
				}
				return visual;
			}
			private set
			{
				// When InvalidateVisual assigns null, the Visual change is raised, bound views
				// read the getter again, and that read rebuilds the canvas.
				if (visual != value) {
					visual = value;
					OnPropertyChanged("Visual");
				}
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="SampleHolderTemplateCategory"/> enumeration of the template category.
		/// </summary>
		public SampleHolderTemplateCategory Category
		{
			get { return this.Template.Category; }
			set
			{
				if (this.Template.Category != value) {
					// Invalidation is suspended while the category and its default shape values
					// are applied, because each of those writes raises template notifications that
					// would otherwise rebuild the canvas several times; a single rebuild follows
					// once the flag is restored.
					this.isVisualInvalidationEnabled = false;
					this.Template.Category = value;
					this.Template.SetDefaultShapeValues();
					this.isVisualInvalidationEnabled = true;
					this.InvalidateVisual();
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="SampleHolderTemplate"/> object for view model.
		/// </summary>
		public SampleHolderTemplate Template
		{
			// The 'as' cast yields null when the base template is not a SampleHolderTemplate.
			get { return base.Template as SampleHolderTemplate; }
			set { base.Template = value; }
		}

		/// <summary>
		/// Gets or sets the indicator whether the template has regular shapes.
		/// </summary>
		public bool HasRegularShapes
		{
			get { return this.Template.HasRegularShapes; }
			set { this.Template.HasRegularShapes = value; }
		}

		/// <summary>
		/// Gets or sets the reference point X coordinate.
		/// </summary>
		public double ReferencePointX
		{
			get { return this.Template.ReferencePoint.X; }
			// Point is a struct, so one coordinate is changed by assigning a new Point;
			// Template_PropertyChanged turns the ReferencePoint notification into ReferencePointX
			// and ReferencePointY changes and a redraw.
			set { this.Template.ReferencePoint = new Point(value, this.Template.ReferencePoint.Y); }
		}

		/// <summary>
		/// Gets or sets the reference point Y coordinate.
		/// </summary>
		public double ReferencePointY
		{
			get { return this.Template.ReferencePoint.Y; }
			set { this.Template.ReferencePoint = new Point(this.Template.ReferencePoint.X, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="ReferencePointLocationMode"/> enumeration of the reference point location mode.
		/// </summary>
		public ReferencePointLocationMode ReferencePointLocationMode
		{
			get { return this.Template.ReferencePointLocationMode; }
			set { this.Template.ReferencePointLocationMode = value; }
		}

		/// <summary>
		/// Gets the <see cref="MetadataListItemCollection"/> instance for the shape types.
		/// </summary>
		public MetadataListItemCollection ShapeTypes
		{
			get { return this.Template.ShapeTypes; }
		}

		/// <summary>
		/// Gets or sets the <see cref="TilesContourType"/> enumeration of the shape type.
		/// </summary>
		public TilesContourType ShapeType
		{
			get { return this.Template.ShapeType; }
			// The pass-through setters raise nothing themselves; the view hears about a change
			// only when the template reports the property name and Template_PropertyChanged
			// forwards it, which for layout values also redraws.
			set { this.Template.ShapeType = value; }
		}

		/// <summary>
		/// Gets or sets the number of shape columns.
		/// </summary>
		public int ShapeColumns
		{
			get { return this.Template.ShapeColumns; }
			set { this.Template.ShapeColumns = value; }
		}

		/// <summary>
		/// Gets or sets the number of shape rows.
		/// </summary>
		public int ShapeRows
		{
			get { return this.Template.ShapeRows; }
			set { this.Template.ShapeRows = value; }
		}

		/// <summary>
		/// Gets the minimum count for shape columns in the context of the template category.
		/// </summary>
		public int MinShapeColumns
		{
			get { return this.Template.MinShapeColumns; }
		}

		/// <summary>
		/// Gets the minimum count for shape rows in the context of the template category.
		/// </summary>
		public int MinShapeRows
		{
			get { return this.Template.MinShapeRows; }
		}

		/// <summary>
		/// Gets or sets the shape width.
		/// </summary>
		public double ShapeWidth
		{
			get { return this.Template.ShapeWidth; }
			set { this.Template.ShapeWidth = value; }
		}

		/// <summary>
		/// Gets or sets the shape height.
		/// </summary>
		public double ShapeHeight
		{
			get { return this.Template.ShapeHeight; }
			set { this.Template.ShapeHeight = value; }
		}

		/// <summary>
		/// Gets or sets the shape distance in x direction.
		/// </summary>
		public double ShapeDistanceX
		{
			get { return this.Template.ShapeDistanceX; }
			set { this.Template.ShapeDistanceX = value; }
		}

		/// <summary>
		/// Gets or sets the shape distance in y direction.
		/// </summary>
		public double ShapeDistanceY
		{
			get { return this.Template.ShapeDistanceY; }
			set { this.Template.ShapeDistanceY = value; }
		}

		/// <summary>
		/// Gets or sets the indicator whether the shapes are centered in x direction.
		/// </summary>
		public bool AreShapesCenteredX
		{
			get { return this.Template.AreShapesCenteredX; }
			set { this.Template.AreShapesCenteredX = value; }
		}

		/// <summary>
		/// Gets or sets the indicator whether the shapes are centered in y direction.
		/// </summary>
		public bool AreShapesCenteredY
		{
			get { return this.Template.AreShapesCenteredY; }
			set { this.Template.AreShapesCenteredY = value; }
		}

		/// <summary>
		/// Gets or sets the offset of the shapes centre to the bounding centre in the positive x direction.
		/// </summary>
		public double ShapesOffsetX
		{
			get { return this.Template.ShapesOffsetX; }
			set { this.Template.ShapesOffsetX = value; }
		}

		/// <summary>
		/// Gets or sets the offset of the shapes centre to the bounding centre in the positive y direction.
		/// </summary>
		public double ShapesOffsetY
		{
			get { return this.Template.ShapesOffsetY; }
			set { this.Template.ShapesOffsetY = value; }
		}

		/// <summary>
		/// Gets or sets the rotation angle around the center in degrees.
		/// </summary>
		public double Rotation
		{
			get { return this.Template.Rotation; }
			set { this.Template.Rotation = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the reference point is protected and therefore may not be changed by the user.
		/// </summary>
		public bool IsReferencePointProtected
		{
			get { return this.Template.IsReferencePointProtected; }
		}

		/// <summary>
		/// Gets the collection of selected shapes.
		/// </summary>
		public ObservableCollection<SampleHolderShape> SelectedShapes
		{
			get { return this.selectedShapes; }
		}

		/// <summary>
		/// Gets or sets the collection of selected support points.
		/// </summary>
		public ObservableCollection<SupportPoint> SelectedSupportPoints
		{
			get { return this.selectedSupportPoints; }
			set
			{
				// Handlers are moved from the old points to the new ones, so that X, Y or Z edits
				// on any selected point reach SelectedSupportPoint_PropertyChanged. Points are
				// hooked only when a collection is assigned, so a changed selection is applied by
				// assigning a new collection, as SelectSupportPointsInRectangle does.
				if (this.selectedSupportPoints != value) {
					if (this.selectedSupportPoints != null) {
						foreach (SupportPoint supportPoint in this.selectedSupportPoints) {
							supportPoint.PropertyChanged -= new PropertyChangedEventHandler(SelectedSupportPoint_PropertyChanged);
						}
					}
					this.selectedSupportPoints = value;
					if (this.selectedSupportPoints != null) {
						foreach (SupportPoint supportPoint in this.selectedSupportPoints) {
							supportPoint.PropertyChanged += new PropertyChangedEventHandler(SelectedSupportPoint_PropertyChanged);
						}
					}
					// The three aggregate coordinate properties read the first selected point, so
					// all of them change whenever the collection is replaced.
					OnPropertyChanged("SelectedSupportPoints");
					OnPropertyChanged("SelectedSupportPointsX");
					OnPropertyChanged("SelectedSupportPointsY");
					OnPropertyChanged("SelectedSupportPointsZ");
					this.InvalidateVisual();
				}
			}
		}

		/// <summary>
		/// Gets or sets the x coordinate of the selected support points.
		/// </summary>
		public double SelectedSupportPointsX
		{
			// Shows the first selected point's X, or 0.0 for a null or empty selection; the setter
			// writes the same X to every selected point, e.g. setting 500 moves three points to X
			// = 500 while their Y values stay.
			get { return this.selectedSupportPoints != null && this.selectedSupportPoints.Count > 0 ? this.selectedSupportPoints[0].X : 0.0; }
			set
			{
				if (this.selectedSupportPoints != null) {
					foreach (SupportPoint supportPoint in this.selectedSupportPoints) {
						supportPoint.X = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the y coordinate of the selected support points.
		/// </summary>
		public double SelectedSupportPointsY
		{
			// Same rule as SelectedSupportPointsX, for Y: the getter reads the first point only,
			// and the setter aligns all selected points on one Y.
			get { return this.selectedSupportPoints != null && this.selectedSupportPoints.Count > 0 ? this.selectedSupportPoints[0].Y : 0.0; }
			set
			{
				if (this.selectedSupportPoints != null) {
					foreach (SupportPoint supportPoint in this.selectedSupportPoints) {
						supportPoint.Y = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the z coordinate of the selected support points.
		/// </summary>
		public double SelectedSupportPointsZ
		{
			get { return this.selectedSupportPoints != null && this.selectedSupportPoints.Count > 0 ? this.selectedSupportPoints[0].Z : 0.0; }
			set
			{
				// SelectedSupportPoint_PropertyChanged forwards Z changes as
				// SelectedSupportPointsZ without invalidating the visual, since Render draws only
				// X and Y.
				if (this.selectedSupportPoints != null) {
					foreach (SupportPoint supportPoint in this.selectedSupportPoints) {
						supportPoint.Z = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the support points are enabled to be modified.
		/// </summary>
		public bool IsSupportPointsModificationEnabled
		{
			get { return this.isSupportPointsModificationEnabled; }
			set
			{
				if (this.isSupportPointsModificationEnabled != value) {
					// This flag gates the two delete methods and their Can properties; adding,
					// distributing and moving points do not read it.
					this.isSupportPointsModificationEnabled = value;
					OnPropertyChanged("IsSupportPointsModificationEnabled");
				}
			}
		}

		/// <summary>
		/// Gets or sets the delegate for providing the current z position.
		/// </summary>
		public ProvideCurrentZPositionDelegate ProvideCurrentZPosition
		{
			get { return this.provideCurrentZPosition; }
			set
			{
				if (this.provideCurrentZPosition != value) {
					// Invoked by SetCurrentZForSelectedSupportPoints; OnUninitialize resets it to
					// null.
					this.provideCurrentZPosition = value;
					OnPropertyChanged("ProvideCurrentZPosition");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the multiple tile regions will filled instead of rendering the rectangle or ellipse for the shape.
		/// </summary>
		public bool IsTileRegionFillEnabled
		{
			get { return this.isTileRegionFillEnabled; }
			set
			{
				if (this.isTileRegionFillEnabled != value) {
					// GetFillBrush reads this flag during Render, so a change has to rebuild the
					// canvas.
					this.isTileRegionFillEnabled = value;
					InvalidateVisual();
					OnPropertyChanged("IsTileRegionFillEnabled");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the single tile regions will filled instead of rendering the rectangle or ellipse for the shape.
		/// </summary>
		public bool IsSingleTileRegionFillEnabled
		{
			get { return this.isSingleTileRegionFillEnabled; }
			set
			{
				if (this.isSingleTileRegionFillEnabled != value) {
					// Same as IsTileRegionFillEnabled: the flag only takes effect through
					// GetFillBrush in the next Render.
					this.isSingleTileRegionFillEnabled = value;
					InvalidateVisual();
					OnPropertyChanged("IsSingleTileRegionFillEnabled");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the reference point is to be visible.
		/// </summary>
		public bool IsReferencePointVisible
		{
			get { return this.isReferencePointVisible; }
			set
			{
				if (this.isReferencePointVisible != value) {
					// RenderReferencePoint is called only while this is true, so the hit radius it
					// sets stays at its last value while the point is hidden.
					this.isReferencePointVisible = value;
					InvalidateVisual();
					OnPropertyChanged("IsReferencePointVisible");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the shape label is to be visible.
		/// </summary>
		public bool IsShapeLabelVisible
		{
			get { return this.isShapeLabelVisible; }
			set
			{
				if (this.isShapeLabelVisible != value) {
					// Read by both shape renderers to decide whether each container's name is
					// drawn at its bottom left corner.
					this.isShapeLabelVisible = value;
					InvalidateVisual();
					OnPropertyChanged("IsShapeLabelVisible");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the representation mode.
		/// </summary>
		public SampleHolderTemplateRepresentationMode RepresentationMode
		{
			get { return this.representationMode; }
			// Unlike the other display switches, this setter neither redraws nor notifies, so a
			// change shows only after the next InvalidateVisual.
			set { this.representationMode = value; }
		}

		/// <summary>
		/// Gets or sets the extra label margin.
		/// </summary>
		public Thickness ExtraLabelMargin
		{
			get { return this.extraLabelMargin; }
			set
			{
				if (this.extraLabelMargin != value) {
					// Render writes this on every pass with the label room it worked out; it is
					// nonzero only in SampleHolder mode with more than one container, when the row
					// and column labels would reach past the holder edge.
					this.extraLabelMargin = value;
					OnPropertyChanged("ExtraLabelMargin");
				}
			}
		}

		/// <summary>
		/// Gets the radius of the reference point.
		/// </summary>
		public double ReferencePointRenderRadius
		{
			// RenderReferencePoint overwrites this with 4.2 times its pen thickness, so
			// IntersectsReferencePoint uses the size last drawn; before any render it is 1000.
			get { return this.referencePointRenderRadius; }
		}

		/// <summary>
		/// Gets the radius of the support point.
		/// </summary>
		public double SupportPointRenderRadius
		{
			// RenderSupportPoints sets this to five times its pen thickness, and
			// IntersectsSupportPoint, GetSelectedSupportPointsBounds and
			// SelectSupportPointsInRectangle all use it, so hit areas follow the last drawing.
			get { return this.supportPointRenderRadius; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the stroke thickness is scaled.
		/// </summary>
		public bool IsStrokeThicknessScaled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the transform rotation information is respected.
		/// </summary>
		public bool IsRotationRespected { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the fast special text rendering should be used.
		/// </summary>
		public bool UseFastDrawText { get; set; }

		/// <summary>
		/// Gets or sets the number of columns for the support points.
		/// </summary>
		public int SupportPointColumns
		{
			get { return this.supportPointColumns; }
			set
			{
				if (this.supportPointColumns != value) {
					int oldValue = this.supportPointColumns;
					this.supportPointColumns = value;

					// Values below 1 are clamped to 1, so DistributeSupportPoints always gets at
					// least one column.
					if (this.supportPointColumns < 1) {
						this.supportPointColumns = 1;
					}

					// The change is raised only if the clamped value differs from the old one,
					// e.g. setting 0 while the value is already 1 stores 1 and raises nothing.
					if (this.supportPointColumns != oldValue) {
						OnPropertyChanged("SupportPointColumns");
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the number of rows for the support points.
		/// </summary>
		public int SupportPointRows
		{
			get { return this.supportPointRows; }
			set
			{
				if (supportPointRows != value) {
					int oldValue = this.supportPointRows;
					this.supportPointRows = value;

					// Same clamp as SupportPointColumns: rows never drop below 1, and writing 0 or
					// a negative number over 1 is silent.
					if (this.supportPointRows < 1) {
						this.supportPointRows = 1;
					}

					if (this.supportPointRows != oldValue) {
						OnPropertyChanged("SupportPointRows");
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the current <see cref="SupportPointDrawingMode"/> enumeration.
		/// </summary>
		public SupportPointDrawingMode CurrentSupportPointDrawingMode
		{
			get { return this.currentSupportPointDrawingMode; }
			set
			{
				if (this.currentSupportPointDrawingMode != value) {
					this.currentSupportPointDrawingMode = value;
					OnPropertyChanged("CurrentSupportPointDrawingMode");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the support point drawing mode should be kept.
		/// </summary>
		public bool IsSupportPointDrawingModeKept
		{
			get { return this.isSupportPointDrawingModeKept; }
			set
			{
				if (this.isSupportPointDrawingModeKept != value) {
					this.isSupportPointDrawingModeKept = value;
					OnPropertyChanged("IsSupportPointDrawingModeKept");
				}
			}
		}

		/// <summary>
		/// Gets the command for refreshing the current support point drawing mode.
		/// </summary>
		public ICommand RefreshCurrentSupportPointDrawingModeCommand
		{
			get
			{
				// Arrange
				if (this.refreshCurrentSupportPointDrawingModeCommand == null) {
					// Raises the change for an unchanged value, so bound controls read the current
					// mode again and update their state.
					this.refreshCurrentSupportPointDrawingModeCommand = new RelayCommand((param) =>
					{
						OnPropertyChanged("CurrentSupportPointDrawingMode");
					});
				}
				return this.refreshCurrentSupportPointDrawingModeCommand;
			}
		}

		/// <summary>
		/// Gets a value indicating whether support points can be distributed for the selected template shapes.
		/// </summary>
		public bool CanDistributeSupportPointsForSelectedTemplateShapes
		{
			// Only a non-empty container selection is required here; the confirmation about
			// existing points is asked inside the distribute method.
			get { return this.Template != null && this.selectedShapes.Count > 0; }
		}

		/// <summary>
		/// Gets a value indicating whether the selected support points can be deleted.
		/// </summary>
		public bool CanDeleteSelectedSupportPoints
		{
			get { return this.selectedSupportPoints != null && this.selectedSupportPoints.Count > 0 && this.IsSupportPointsModificationEnabled; }
		}

		/// <summary>
		/// Gets a value indicating whether all support points can be deleted.
		/// </summary>
		public bool CanDeleteAllSupportPoints
		{
			get { return this.Template != null && this.Template.SupportPoints.Count > 0 && this.IsSupportPointsModificationEnabled; }
		}

		/// <summary>
		/// Gets a value indicating whether the z position can be taken from the current state of the microscope for the selected support points.
		/// </summary>
		public bool CanSetCurrentZForSelectedSupportPoints
		{
			get { return this.selectedSupportPoints != null && this.selectedSupportPoints.Count > 0; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Initializes an existing instance.
		/// </summary>
		public void Initialize()
		{
			// Removing before adding keeps a single subscription even if Initialize runs more than
			// once; otherwise every call would add another handler and each theme switch would
			// rebuild the canvas that many times.
			ResourceGlobals.Current.PropertyChanged -= new PropertyChangedEventHandler(ResourceGlobals_PropertyChanged);
			ResourceGlobals.Current.PropertyChanged += new PropertyChangedEventHandler(ResourceGlobals_PropertyChanged);
		}

		/// <summary>
		/// Renders the view model into the specified <paramref name="drawingContext"/>.
		/// </summary>
		/// <param name="drawingContext">The rendering destination.</param>
		/// <param name="renderContext">The current <see cref="RenderContext"/> or null, if the context is unknown, e.g. during the retained mode, when creating the visual / drawing.</param>
		public void Render(DrawingContext drawingContext, Zenlelio.Micro.Graphics.RenderContext renderContext)
		{
			// Arrange
			SampleHolderTemplate sampleHolderTemplate = this.Template;
			// Tracks whether a rotation was pushed, so the matching Pop at the end keeps the
			// drawing context stack balanced.
			bool isTransformPushed = false;

			// transform
			if (this.IsRotationRespected && sampleHolderTemplate.Rotation != 0.0) {
				// The whole drawing is rotated only when IsRotationRespected is set and the
				// rotation is nonzero; the hit-test methods use the same condition, so pointer
				// positions and drawing agree.
				drawingContext.PushTransform(sampleHolderTemplate.RotateTransform);
				isTransformPushed = true;
			}

			Rect boundingRect = sampleHolderTemplate.GetShapesBoundingRectangle();
			Rect renderBoundingRect = Rect.Empty;
			// Start value for the gap below the holder where the general information text goes;
			// both font branches below overwrite it.
			double shapesBoundingRectOffset = 10;

			if (this.RepresentationMode == SampleHolderTemplateRepresentationMode.SampleHolder) {
				// In SampleHolder mode the render area is the union of the holder rectangle
				// (AnchorPoint plus BoundsSize) and the container bounds, so containers that stick
				// out of the holder still lie inside the canvas; in ShapesOnly mode
				// renderBoundingRect stays empty.
				renderBoundingRect = Rect.Union(new Rect(sampleHolderTemplate.AnchorPoint, sampleHolderTemplate.BoundsSize), boundingRect);
			}

			double fontSize = 10.0;
			double shapeLabelMargin = 10.0;

			if (renderContext != null && this.IsStrokeThicknessScaled) {
				// With a render context and scaled strokes, the font is held at 14 device units:
				// at Scale 0.01 that is 14 / 0.01 = 1400 world units, and the MaxFontSize cap of
				// 30000 takes over once Scale falls below about 0.000467.
				fontSize = Math.Min(14.0 / renderContext.Scale, MaxFontSize);
				shapesBoundingRectOffset = fontSize * 0.8;
				shapeLabelMargin = fontSize * 1.0;
			}
			else {
				fontSize = 3000.0;

				// Without a scaling context, the font follows the drawing size: 4 percent of the
				// longer side of the render area, capped at 30000. A 76000 by 26000 holder gives
				// 0.04 * 76000 = 3040; the start value of 3000 is kept only for a mode other than
				// these two.
				if (this.RepresentationMode == SampleHolderTemplateRepresentationMode.SampleHolder) {
					fontSize = Math.Min(FontSizeFactor * Math.Max(renderBoundingRect.Width, renderBoundingRect.Height), MaxFontSize);
				}
				else if (this.RepresentationMode == SampleHolderTemplateRepresentationMode.ShapesOnly) {
					fontSize = Math.Min(FontSizeFactor * Math.Max(boundingRect.Width, boundingRect.Height), MaxFontSize);
				}

				// Floors the font at 1000, so small holders still get readable labels.
				if (fontSize < 1000.0) {
					fontSize = 1000.0;
				}

				shapesBoundingRectOffset = fontSize * 0.6;

				double minShapeSize = Double.NaN;

				// The font is then kept in proportion to the smallest container: with a smallest
				// side of 2000 and a font of 3040, the font becomes 2000 * 1.1 = 2200. Sides under
				// 1000 count as 1000, so this step does not push the font below the floor.
				if (sampleHolderTemplate.Shapes.Count > 0) {
					Size minSize = sampleHolderTemplate.GetMinimumShapeSize();
					minShapeSize = Math.Min(minSize.Width, minSize.Height);

					if (minShapeSize < 1000.0) {
						minShapeSize = 1000.0;
					}

					if (fontSize > minShapeSize) {
						fontSize = minShapeSize * 1.1;
					}
				}

				// The label margin is fixed before the reduction for irregular layouts below, so
				// the margins keep the larger size even when the text shrinks.
				shapeLabelMargin = fontSize;

				// For irregular layouts the font is cut to 70 percent of the smallest container
				// side, e.g. 2000 gives 1400; with no containers minShapeSize stays NaN, any
				// comparison with NaN is false, and the font is left as it is.
				if (!this.HasRegularShapes && minShapeSize != Double.NaN) {
					double tempSize = minShapeSize * 0.7;
					if (fontSize > tempSize) {
						fontSize = tempSize;
					}
				}
			}

			// All spacings scale with the font: with fontSize and shapeLabelMargin at 2200,
			// extSize = 3740, minOffsetX = 2992 and minOffsetY = 3366, while labelDistanceX = 440
			// and labelDistanceY = 660 later serve as pen widths.
			double extSize = fontSize * 1.7;
			double minOffsetX = extSize * 0.8;
			double minOffsetY = extSize * 0.9;
			double labelDistanceX = shapeLabelMargin * 0.2;
			double labelDistanceY = shapeLabelMargin * 0.3;

			Thickness labelMargin = new Thickness(0, 0, 0, 0);

			bool renderShapesBackground = false;
			Pen defaultPen = null;
			// labelDistanceY is the selected outline width and labelDistanceX the normal one, so
			// selected containers get a stroke 1.5 times thicker, e.g. 660 against 440.
			Pen selectedPen = GetFrozenPen(selectedShapeStrokeDynamic, labelDistanceY);
			// The static outline brush is the text colour in SampleHolder mode; ShapesOnly
			// switches to the theme text brush.
			Brush textBrush = ShapeStrokeValue;

			if (this.RepresentationMode == SampleHolderTemplateRepresentationMode.SampleHolder) {
				// bounds
				defaultPen = GetFrozenPen(ShapeStrokeValue, labelDistanceX);
				renderShapesBackground = true;

				// offset for positioning
				this.shapesBoundingOffsetX = renderBoundingRect.X - sampleHolderTemplate.AnchorPoint.X;
				this.shapesBoundingOffsetY = renderBoundingRect.Y - sampleHolderTemplate.AnchorPoint.Y;
				// CreateVisual uses this as the canvas size.
				this.renderSize = renderBoundingRect.Size;

				// Only layouts with several containers get row and column labels, so only they
				// need label room. When the gap between the holder edge and the first container is
				// smaller than the label offset, ExtraLabelMargin receives the shortfall: with
				// fontSize 2200 and a left gap of 1000, the offset becomes 1760 and Left = 760.
				if (sampleHolderTemplate.Shapes.Count > 1) {
					double minOffsetSizeX = boundingRect.X - renderBoundingRect.X;
					double minOffsetSizeY = boundingRect.Y - renderBoundingRect.Y;

					if (minOffsetX > minOffsetSizeX) {
						minOffsetX = fontSize * 0.8;
						labelMargin.Left = Math.Max(minOffsetX - minOffsetSizeX, 0.0);
					}

					if (minOffsetY > minOffsetSizeY) {
						// The top margin is measured against the font size itself: with fontSize
						// 2200 and a top gap of 1000, Top = 1200, while the label offset becomes
						// 2640.
						minOffsetY = fontSize * 1.2;
						labelMargin.Top = Math.Max(fontSize - minOffsetSizeY, 0.0);
					}
				}

				// sample holder bounds
				drawingContext.DrawRectangle(BoundsFillValue, defaultPen, new Rect(sampleHolderTemplate.AnchorPoint.X - this.shapesBoundingOffsetX, sampleHolderTemplate.AnchorPoint.Y - this.shapesBoundingOffsetY, sampleHolderTemplate.BoundsSize.Width, sampleHolderTemplate.BoundsSize.Height));

				// texts
				this.RenderGeneralTemplateInformation(drawingContext, shapesBoundingRectOffset);
			}
			else if (this.RepresentationMode == SampleHolderTemplateRepresentationMode.ShapesOnly) {
				// Theme brushes from resources colour the outlines and text, and
				// renderShapesBackground stays false, so containers without marked experiment
				// modes are drawn as outlines only.
				defaultPen = GetFrozenPen(shapeStrokeDynamic, labelDistanceX);
				textBrush = textBrushDynamic;

				// offset for positioning
				this.shapesBoundingOffsetX = boundingRect.X - extSize;
				this.shapesBoundingOffsetY = boundingRect.Y - extSize;
				this.renderSize = new Size(boundingRect.Width + extSize + extSize * 0.5, boundingRect.Height + extSize + extSize * 0.5);
			}

			// Written on every render; the property raises its change only when the value differs.
			this.ExtraLabelMargin = labelMargin;

			if (this.UseFastDrawText) {
				// minOffsetX and minOffsetY arrive as the label distances. The glyph-run path gets
				// a font and a vertical offset 10 percent smaller than the FormattedText path,
				// e.g. 1980 and 3029.4 for a fontSize of 2200 and a minOffsetY of 3366.
				this.RenderShapesUsingFastDrawText(drawingContext, fontSize * 0.9, minOffsetX, minOffsetY * 0.9, renderShapesBackground, defaultPen, selectedPen, textBrush);
			}
			else {
				this.RenderShapesUsingFormattedText(drawingContext, fontSize, minOffsetX, minOffsetY, renderShapesBackground, defaultPen, selectedPen, textBrush);
			}

			if (this.IsReferencePointVisible) {
				// The reference point pen is 70 percent of the normal outline width, and
				// RenderReferencePoint derives the hit radius from it.
				this.RenderReferencePoint(drawingContext, labelDistanceX * 0.7);
			}

			if (sampleHolderTemplate.SupportPoints.Count > 0 && this.RepresentationMode == SampleHolderTemplateRepresentationMode.SampleHolder) {
				// Support points appear only in the holder view, and their pen sets
				// supportPointRenderRadius: with labelDistanceX 440 the pen is 308 when scaled and
				// 220 otherwise, giving radii of 1540 and 1100.
				this.RenderSupportPoints(drawingContext, this.IsStrokeThicknessScaled ? labelDistanceX * 0.7 : labelDistanceX * 0.5);
			}

			if (isTransformPushed) {
				// Popped only after all drawing, so the rotation covers the containers, the
				// reference point and the support points alike.
				drawingContext.Pop();
			}
		}

		/// <summary>
		/// Renders the view model visual into the specified <paramref name="drawingContext"/> using the adorner layer context.
		/// </summary>
		/// <param name="drawingContext">The rendering destination.</param>
		/// <param name="renderContext">The current <see cref="RenderContext"/> or null, if the context is unknown, e.g. during the retained mode, when creating the visual / drawing.</param>
		public void RenderAdornerLayer(DrawingContext drawingContext, Zenlelio.Micro.Graphics.RenderContext renderContext)
		{
		}

		/// <summary>
		/// Gets the handles for the view model visual.
		/// </summary>
		public Zenlelio.Micro.Graphics.HandleCollection GetHandles()
		{
			// No edit handles are offered; callers always get null.
			return null;
		}

		/// <summary>
		/// Invalidates the visual.
		/// </summary>
		public void InvalidateVisual()
		{
			// While a bulk operation has cleared isVisualInvalidationEnabled, requests are
			// dropped; each such operation calls this again after turning the flag back on, so a
			// single rebuild follows.
			if (this.isVisualInvalidationEnabled) {
				this.Visual = null;
			}
		}

		/// <summary>
		/// Gets the bounds for the selected shapes.
		/// </summary>
		/// <returns>The <see cref="Rect"/> for the bounds or <see cref="Rect.Empty"/>, if no shapes are selected.</returns>
		public Rect GetSelectedShapesBounds()
		{
			Rect union = Rect.Empty;
			SampleHolderTemplate sampleHolderTemplate = this.Template;

			foreach (SampleHolderShape shape in this.selectedShapes) {
				// Builds each selected container's axis-aligned rectangle around its centre in
				// template coordinates.
				var newRect = new Rect(shape.CenterPosition.X - shape.Size.Width * 0.5, shape.CenterPosition.Y - shape.Size.Height * 0.5, shape.Size.Width, shape.Size.Height);

				// transform
				if (this.IsRotationRespected && sampleHolderTemplate.Rotation != 0.0) {
					// With rotation, TransformBounds returns the axis-aligned box around the
					// rotated rectangle, which can be larger than the container itself.
					newRect = sampleHolderTemplate.RotateTransform.TransformBounds(newRect);
				}

				if (union.IsEmpty) {
					union = newRect;
				}
				else {
					// Rect is a struct, so Union on the local variable grows it in place.
					union.Union(newRect);
				}
			}

			if (!union.IsEmpty) {
				// Subtracting the offsets turns template coordinates into canvas coordinates,
				// matching where Render drew the shapes; an empty result is left unshifted, since
				// offsetting Rect.Empty throws.
				union.Offset(-this.shapesBoundingOffsetX, -this.shapesBoundingOffsetY);
			}

			return union;
		}

		/// <summary>
		/// Selects the shapes inside the specified <paramref name="rectangle"/>.
		/// </summary>
		/// <param name="rectangle">The tested <see cref="Rect"/> instance.</param>
		/// <param name="select">Select or deselect.</param>
		/// <param name="toggle">Toggle mode or standard mode.</param>
		/// <param name="clearCurrentSelection">A value indicating whether the current selection is to be cleared.</param>
		public void SelectShapesInRectangle(Rect rectangle, bool select, bool toggle, bool clearCurrentSelection)
		{
			// Arrange
			SampleHolderTemplate sampleHolderTemplate = this.Template;

			// With no containers the method returns before clearing, so the current selection is
			// kept.
			if (sampleHolderTemplate.Shapes.Count == 0) {
				return;
			}

			// The incoming rectangle is in canvas coordinates; adding the offsets moves it into
			// template coordinates, which reverses the shift Render applied.
			rectangle.Offset(this.shapesBoundingOffsetX, this.shapesBoundingOffsetY);

			if (clearCurrentSelection) {
				selectedShapes.Clear();
			}

			foreach (SampleHolderShape shape in sampleHolderTemplate.Shapes) {
				var newRect = new Rect(shape.CenterPosition.X - shape.Size.Width * 0.5, shape.CenterPosition.Y - shape.Size.Height * 0.5, shape.Size.Width, shape.Size.Height);

				// transform
				if (this.IsRotationRespected && sampleHolderTemplate.Rotation != 0.0) {
					newRect = sampleHolderTemplate.RotateTransform.TransformBounds(newRect);
				}

				// Any overlap counts; a container does not have to lie fully inside the rectangle.
				if (rectangle.IntersectsWith(newRect)) {
					var isContained = selectedShapes.Contains(shape);

					if (toggle) {
						// In toggle mode the select flag is overwritten for each hit shape, so
						// every touched shape flips state and the caller's select value is
						// ignored.
						select = !isContained;
					}

					if (select) {
						if (!isContained) {
							selectedShapes.Add(shape);
						}
					}
					else {
						if (isContained) {
							selectedShapes.Remove(shape);
						}
					}
				}
			}

			// Listeners get the per-item collection changes plus one BulkSelectionChanged and one
			// redraw at the end, even if nothing changed.
			this.OnBulkSelectionChanged();
			this.InvalidateVisual();
		}

		/// <summary>
		/// Selects all shapes.
		/// </summary>
		public void SelectAllShapes()
		{
			// Only counts are compared, so a selection holding as many shapes as the template is
			// treated as complete and left unchanged.
			if (this.selectedShapes.Count < this.Template.Shapes.Count) {
				// Cleared and refilled in template order, so the selection order matches Shapes
				// afterwards.
				this.selectedShapes.Clear();

				foreach (SampleHolderShape shape in this.Template.Shapes) {
					this.selectedShapes.Add(shape);
				}

				this.OnBulkSelectionChanged();
				this.InvalidateVisual();
			}
		}

		/// <summary>
		/// Clears the selected shapes.
		/// </summary>
		public void ClearSelectedShapes()
		{
			if (this.selectedShapes.Count > 0) {
				this.selectedShapes.Clear();
				OnBulkSelectionChanged();
				InvalidateVisual();
			}
		}

		/// <summary>
		/// Gets the first <see cref="SampleHolderShape"/> object located at the specified <paramref name="position"/>.
		/// </summary>
		/// <param name="position">Position in mm which is to be used.</param>
		/// <returns><see cref="SampleHolderShape"/> object or null.</returns>
		public SampleHolderShape GetFirstIntersectingShape(Point position)
		{
			// Canvas to template coordinates: the render offset is added first, then the inverse
			// rotation undoes the drawing rotation, so IntersectsPoint can test against unrotated
			// shapes.
			position.Offset(this.shapesBoundingOffsetX, this.shapesBoundingOffsetY);

			SampleHolderTemplate sampleHolderTemplate = this.Template;

			// transform
			if (this.IsRotationRespected && sampleHolderTemplate.Rotation != 0.0) {
				position = sampleHolderTemplate.RotateTransform.Inverse.Transform(position);
			}

			// When containers overlap, the first match in Shapes order wins.
			foreach (SampleHolderShape shape in sampleHolderTemplate.Shapes) {
				if (shape.IntersectsPoint(position)) {
					return shape;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets a value indicating whether the top most reference point intersects with the specified position (mouse, touch, ...).
		/// </summary>
		/// <param name="position">The tested position.</param>
		/// <returns>Intersects (true) or does not (false).</returns>
		public bool IntersectsReferencePoint(Point position)
		{
			// Arrange
			position.Offset(this.shapesBoundingOffsetX, this.shapesBoundingOffsetY);

			SampleHolderTemplate sampleHolderTemplate = this.Template;
			Point referencePoint = sampleHolderTemplate.ReferencePoint;

			// transform
			if (this.IsRotationRespected && sampleHolderTemplate.Rotation != 0.0) {
				// Here the reference point is rotated forward instead of rotating the position
				// back. The test is a square of half-width referencePointRenderRadius: with radius
				// 1000 and the point at 5000,5000, positions strictly between 4000 and 6000 on
				// both axes hit.
				referencePoint = sampleHolderTemplate.RotateTransform.Transform(referencePoint);
			}

			// Act
			if (position.X > referencePoint.X - this.referencePointRenderRadius && position.X < referencePoint.X + this.referencePointRenderRadius) {
				if (position.Y > referencePoint.Y - this.referencePointRenderRadius && position.Y < referencePoint.Y + this.referencePointRenderRadius) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Updates the position of the reference point.
		/// </summary>
		/// <param name="position">The new position for the reference point.</param>
		/// <remarks>The coordinates delivered in <paramref name="position"/> has to be in the coordinate system of the visual parent and no transform is applied to them.</remarks>
		public void UpdateReferencePointPosition(Point position)
		{
			// Arrange
			position.Offset(this.shapesBoundingOffsetX, this.shapesBoundingOffsetY);

			SampleHolderTemplate sampleHolderTemplate = this.Template;

			// transform
			if (this.IsRotationRespected && sampleHolderTemplate.Rotation != 0.0) {
				// The position is shifted into template coordinates and then, if the drawing is
				// rotated, turned back, so the stored point is unrotated.
				position = sampleHolderTemplate.RotateTransform.Inverse.Transform(position);
			}

			// Assigning ReferencePoint makes the template notify, and Template_PropertyChanged
			// updates the X and Y properties and redraws.
			sampleHolderTemplate.ReferencePoint = position;
		}

		/// <summary>
		/// Gets the reference point position.
		/// </summary>
		/// <returns>The reference point position.</returns>
		public Point GetReferencePointPosition()
		{
			SampleHolderTemplate sampleHolderTemplate = this.Template;

			// Arrange
			Point point = sampleHolderTemplate.ReferencePoint;
			// Template to canvas coordinates by subtracting the offsets, after which the rotation
			// is applied so the result matches the drawn cross.
			point.Offset(-this.shapesBoundingOffsetX, -this.shapesBoundingOffsetY);

			// transform
			if (this.IsRotationRespected && sampleHolderTemplate.Rotation != 0.0) {
				point = sampleHolderTemplate.RotateTransform.Transform(point);
			}

			return point;
		}

		/// <summary>
		/// Distributes support points.
		/// </summary>
		public void DistributeSupportPoints()
		{
			// Arrange
			SampleHolderTemplate sampleHolderTemplate = this.Template;

			// AllowSupportPointsDeletion asks the user only when points already exist; an answer
			// other than Yes returns here and leaves the existing points untouched.
			if (sampleHolderTemplate == null || this.AllowSupportPointsDeletion() != true) {
				return;
			}

			// Arrange
			int columns = this.SupportPointColumns;
			int rows = this.SupportPointRows;

			double width = sampleHolderTemplate.BoundsSize.Width;
			double height = sampleHolderTemplate.BoundsSize.Height;
			double offsetX = sampleHolderTemplate.AnchorPoint.X;
			double offsetY = sampleHolderTemplate.AnchorPoint.Y;

			// The bounds are split into count + 1 equal parts; the first point sits half a part in
			// from the edge and the others follow at even steps. Width 76000 with 3 columns gives
			// distX = 19000, stepping = 57000 / 2 = 28500, and X at anchor + 9500, 38000 and
			// 66500, symmetric about the centre.
			double distX = width / (columns + 1);
			double distY = height / (rows + 1);

			double steppingX = 0.0;
			double steppingY = 0.0;

			double oldX = 0.0;
			double oldY = 0.0;

			double newX = 0.0;
			double newY = 0.0;

			// A single column goes to the middle of the bounds and stepping stays 0, so the
			// division by columns - 1 is never reached with zero.
			if (columns == 1) {
				oldX = offsetX + width * 0.5;
			}
			else {
				steppingX = (width - distX) / (columns - 1);
				oldX = offsetX + distX * 0.5;
			}

			// Rows follow the same rule on Y: one row sits at half the height, several rows are
			// spread from distY / 2 at steps of (height - distY) / (rows - 1).
			if (rows == 1) {
				oldY = offsetY + height * 0.5;
			}
			else {
				steppingY = (height - distY) / (rows - 1);
				oldY = offsetY + distY * 0.5;
			}

			newX = oldX;
			newY = oldY;

			// Act
			this.isVisualInvalidationEnabled = false;

			// With invalidation suspended, the Clear and every Add below raise collection changes
			// that are absorbed here; one rebuild follows at the end.
			sampleHolderTemplate.SupportPoints.Clear();

			SampleHolderShape singleTileRegionShape = null;
			// For a single-tile-region template with exactly one container, grid points outside
			// that container are skipped, so fewer than rows * columns points may result.
			if (sampleHolderTemplate.Category == SampleHolderTemplateCategory.SingleTileRegions && sampleHolderTemplate.Shapes.Count == 1) {
				singleTileRegionShape = sampleHolderTemplate.Shapes[0];
			}

			for (int row = 0; row < rows; row++) {
				for (int column = 0; column < columns; column++) {
					if (singleTileRegionShape == null || singleTileRegionShape.IntersectsPoint(new Point(newX, newY))) {
						var newSupportPoint = new SupportPoint(newX, newY, 0.0);
						sampleHolderTemplate.SupportPoints.Add(newSupportPoint);
					}

					// Stepping advances for skipped points too, so the remaining points keep their
					// grid positions.
					newX += steppingX;
				}

				// Each row starts again at the first column's X and moves down one step.
				newX = oldX;
				newY += steppingY;
			}

			this.isVisualInvalidationEnabled = true;
			this.InvalidateVisual();
		}

		/// <summary>
		/// Distributes support points for the selected template shapes.
		/// </summary>
		public void DistributeSupportPointsForSelectedTemplateShapes()
		{
			// Arrange
			SampleHolderTemplate sampleHolderTemplate = this.Template;

			// Needs a container selection; the confirmation appears only if the template already
			// has points.
			if (sampleHolderTemplate == null || this.selectedShapes.Count == 0 || this.AllowSupportPointsDeletion() != true) {
				return;
			}

			// Arrange
			var supportPoints = new List<SupportPoint>();
			foreach (SampleHolderShape shape in this.selectedShapes) {
				// One point per selected container at its centre with Z 0, tagged with the
				// container's Id so it can be tied back to its container.
				var newSupportPoint = new SupportPoint(shape.CenterPosition.X, shape.CenterPosition.Y, 0.0);
				newSupportPoint.TemplateShapeId = shape.Id;
				supportPoints.Add(newSupportPoint);
			}

			// Sorted with RegionCenterPositionComparerFirstY before insertion, so the template's
			// point order follows that comparer rather than the order in which containers were
			// selected.
			supportPoints.Sort(new TilesHelper.RegionCenterPositionComparerFirstY());

			// Act
			this.isVisualInvalidationEnabled = false;

			// The old points are replaced as a whole under suspended invalidation; one rebuild
			// follows the loop.
			sampleHolderTemplate.SupportPoints.Clear();

			foreach (SupportPoint point in supportPoints) {
				sampleHolderTemplate.SupportPoints.Add(point);
			}

			this.isVisualInvalidationEnabled = true;
			this.InvalidateVisual();
		}

		/// <summary>
		/// Adds the new support point.
		/// </summary>
		/// <param name="position">The position of the new added <see cref="SupportPoint"/> instance.</param>
		public void AddNewSupportPoint(Point position)
		{
			SampleHolderTemplate sampleHolderTemplate = this.Template;

			if (sampleHolderTemplate == null) {
				return;
			}

			// Arrange
			position.Offset(this.shapesBoundingOffsetX, this.shapesBoundingOffsetY);

			// transform
			if (this.IsRotationRespected && sampleHolderTemplate.Rotation != 0.0) {
				// The canvas position is shifted and unrotated into template coordinates before
				// the bounds check.
				position = sampleHolderTemplate.RotateTransform.Inverse.Transform(position);
			}

			// Act
			if (position.X >= sampleHolderTemplate.AnchorPoint.X && position.Y >= sampleHolderTemplate.AnchorPoint.Y) {
				if (position.X <= sampleHolderTemplate.AnchorPoint.X + sampleHolderTemplate.BoundsSize.Width && position.Y <= sampleHolderTemplate.AnchorPoint.Y + sampleHolderTemplate.BoundsSize.Height) {
					var newSupportPoint = new SupportPoint(position.X, position.Y, 0.0);
					// Adding raises the collection change, and
					// TemplateSupportPoints_CollectionChanged redraws.
					sampleHolderTemplate.SupportPoints.Add(newSupportPoint);
				}
			}
		}

		/// <summary>
		/// Deletes the selected support points.
		/// </summary>
		public void DeleteSelectedSupportPoints()
		{
			// Arrange
			SampleHolderTemplate sampleHolderTemplate = this.Template;

			// Act
			if (sampleHolderTemplate != null && this.selectedSupportPoints != null && this.selectedSupportPoints.Count > 0 && this.IsSupportPointsModificationEnabled) {
				// Suspends invalidation, so the removals and the selection reset below end in a
				// single rebuild.
				this.isVisualInvalidationEnabled = false;

				foreach (SupportPoint supportPoint in this.selectedSupportPoints) {
					// The loop walks the selection rather than the template list, so removing from
					// SupportPoints while iterating is allowed.
					sampleHolderTemplate.SupportPoints.Remove(supportPoint);
				}

				// Assigning null also unhooks the change handlers from the removed points.
				this.SelectedSupportPoints = null;

				this.isVisualInvalidationEnabled = true;
				this.InvalidateVisual();
			}
		}

		/// <summary>
		/// Deletes all support points.
		/// </summary>
		public void DeleteAllSupportPoints()
		{
			// Act
			if (this.Template != null && this.Template.SupportPoints.Count > 0 && this.IsSupportPointsModificationEnabled) {
				this.isVisualInvalidationEnabled = false;

				this.Template.SupportPoints.Clear();

				// The selection is dropped because it would otherwise hold points that are no
				// longer in the template.
				this.SelectedSupportPoints = null;

				this.isVisualInvalidationEnabled = true;
				this.InvalidateVisual();
			}
		}

		/// <summary>
		/// Sets the current z position of the microscope for the selected support points.
		/// </summary>
		public void SetCurrentZForSelectedSupportPoints()
		{
			// Act
			if (this.ProvideCurrentZPosition != null && this.SelectedSupportPoints != null && this.SelectedSupportPoints.Count > 0) {
				// The delegate may return null when no position is available, in which case
				// nothing changes; otherwise every selected point gets the same Z through
				// SelectedSupportPointsZ.
				double? zPosition = this.ProvideCurrentZPosition();

				if (zPosition != null) {
					this.SelectedSupportPointsZ = zPosition.Value;
				}
			}
		}

		/// <summary>
		/// Gets the bounds for the selected support points.
		/// </summary>
		/// <returns>The <see cref="Rect"/> for the bounds or <see cref="Rect.Empty"/>, if no support points are selected.</returns>
		public Rect GetSelectedSupportPointsBounds()
		{
			// Arrange
			Rect union = Rect.Empty;
			SampleHolderTemplate sampleHolderTemplate = this.Template;

			if (this.SelectedSupportPoints != null) {
				foreach (SupportPoint supportPoint in this.SelectedSupportPoints) {
					// Each point counts as a square with sides of twice the last drawn radius,
					// e.g. a radius of 1100 gives 2200 by 2200 centred on the point.
					double radius = this.supportPointRenderRadius * 2.0;
					var newRect = new Rect(supportPoint.X - this.supportPointRenderRadius, supportPoint.Y - this.supportPointRenderRadius, radius, radius);

					// transform
					if (this.IsRotationRespected && sampleHolderTemplate.Rotation != 0.0) {
						// With rotation, the axis-aligned box around the rotated square is used,
						// as in GetSelectedShapesBounds.
						newRect = sampleHolderTemplate.RotateTransform.TransformBounds(newRect);
					}

					if (union.IsEmpty) {
						union = newRect;
					}
					else {
						union.Union(newRect);
					}
				}
			}

			if (!union.IsEmpty) {
				// Turned into canvas coordinates; an empty union is left alone, since offsetting
				// Rect.Empty throws.
				union.Offset(-this.shapesBoundingOffsetX, -this.shapesBoundingOffsetY);
			}

			return union;
		}

		/// <summary>
		/// Selects the support points inside the specified <paramref name="rectangle"/>.
		/// </summary>
		/// <param name="rectangle">The tested <see cref="Rect"/> instance.</param>
		/// <param name="select">Select or deselect.</param>
		/// <param name="toggle">Toggle mode or standard mode.</param>
		/// <param name="clearCurrentSelection">A value indicating whether the current selection is to be cleared.</param>
		public void SelectSupportPointsInRectangle(Rect rectangle, bool select, bool toggle, bool clearCurrentSelection)
		{
			// Arrange
			SampleHolderTemplate sampleHolderTemplate = this.Template;

			// Without points the method returns before clearing, so the selection stays as it is.
			if (sampleHolderTemplate.SupportPoints.Count == 0) {
				return;
			}

			// Arrange
			this.isVisualInvalidationEnabled = false;

			// The rectangle moves from canvas to template coordinates, while the point squares are
			// rotated instead, as in SelectShapesInRectangle.
			rectangle.Offset(this.shapesBoundingOffsetX, this.shapesBoundingOffsetY);

			// Arrange
			if (clearCurrentSelection) {
				// Clearing through the property unhooks the handlers, so the isContained test
				// below sees no selection and every hit is added.
				this.SelectedSupportPoints = null;
			}

			// Arrange
			ObservableCollection<SupportPoint> tempSelectedSupportPoints = new ObservableCollection<SupportPoint>();
			// Changes are gathered in separate lists and applied as one new collection at the end,
			// because the setter hooks only the points present when a collection is assigned.
			ObservableCollection<SupportPoint> deselectedSupportPoints = new ObservableCollection<SupportPoint>();

			// Act
			foreach (SupportPoint supportPoint in sampleHolderTemplate.SupportPoints) {
				double radius = this.supportPointRenderRadius * 2.0;
				var newRect = new Rect(supportPoint.X - this.supportPointRenderRadius, supportPoint.Y - this.supportPointRenderRadius, radius, radius);

				// transform
				if (this.IsRotationRespected && sampleHolderTemplate.Rotation != 0.0) {
					newRect = sampleHolderTemplate.RotateTransform.TransformBounds(newRect);
				}

				if (rectangle.IntersectsWith(newRect)) {
					bool isContained = this.SelectedSupportPoints != null && this.SelectedSupportPoints.Contains(supportPoint);

					// In toggle mode each hit point flips state, and the caller's select flag is
					// overwritten.
					if (toggle) {
						select = !isContained;
					}

					if (select) {
						if (!isContained) {
							tempSelectedSupportPoints.Add(supportPoint);
						}
					}
					else {
						if (isContained) {
							deselectedSupportPoints.Add(supportPoint);
						}
					}
				}
			}

			// Arrange
			ObservableCollection<SupportPoint> finalCollection = new ObservableCollection<SupportPoint>();

			// Arrange
			if (this.SelectedSupportPoints != null) {
				// Points that stay selected keep their earlier order, and newly hit points follow
				// them.
				foreach (SupportPoint point in this.SelectedSupportPoints) {
					if (!deselectedSupportPoints.Contains(point)) {
						finalCollection.Add(point);
					}
				}
			}

			// Arrange
			foreach (SupportPoint point in tempSelectedSupportPoints) {
				finalCollection.Add(point);
			}

			// Arrange
			this.SelectedSupportPoints = (finalCollection.Count > 0) ? finalCollection : null;

			// An empty result is stored as null, which the Can properties and
			// SelectedSupportPointsX/Y/Z treat as no selection. The setter's own invalidation was
			// dropped while the flag was off, so the call below is the single rebuild.
			this.isVisualInvalidationEnabled = true;

			this.InvalidateVisual();
		}

		/// <summary>
		/// Clears the selected support points.
		/// </summary>
		public void ClearSelectedSupportPoints()
		{
			// Null means no selection throughout this class; the setter unhooks the handlers and
			// redraws.
			if (this.SelectedSupportPoints != null) {
				this.SelectedSupportPoints = null;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the specified <paramref name="supportPoint"/> intersects with the specified position (mouse, touch, ...).
		/// </summary>
		/// <param name="position">The tested position.</param>
		/// <param name="supportPoint">The tested <see cref="SupportPoint"/> object.</param>
		/// <returns>Intersects (true) or does not (false).</returns>
		public bool IntersectsSupportPoint(Point position, SupportPoint supportPoint)
		{
			// Arrange
			position.Offset(this.shapesBoundingOffsetX, this.shapesBoundingOffsetY);

			Point point = new Point(supportPoint.X, supportPoint.Y);

			// transform
			if (this.IsRotationRespected && this.Template.Rotation != 0.0) {
				// Same square test as IntersectsReferencePoint but with supportPointRenderRadius:
				// a radius of 1100 accepts positions closer than 1100 on both axes, so the corners
				// of the square count although the drawn ring is round.
				point = this.Template.RotateTransform.Transform(point);
			}

			// Act
			if (position.X > point.X - this.supportPointRenderRadius && position.X < point.X + this.supportPointRenderRadius) {
				if (position.Y > point.Y - this.supportPointRenderRadius && position.Y < point.Y + this.supportPointRenderRadius) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Updates the position of the specified <paramref name="supportPoint"/>.
		/// </summary>
		/// <param name="position">The new position for the support point.</param>
		/// <param name="supportPoint">The modified <see cref="SupportPoint"/> object.</param>
		/// <remarks>The coordinates delivered in <paramref name="position"/> has to be in the coordinate system of the visual parent and no transform is applied to them.</remarks>
		public void UpdateSupportPointPosition(Point position, SupportPoint supportPoint)
		{
			// Arrange
			position.Offset(this.shapesBoundingOffsetX, this.shapesBoundingOffsetY);

			// transform
			if (this.IsRotationRespected && this.Template.Rotation != 0.0) {
				position = this.Template.RotateTransform.Inverse.Transform(position);
			}

			// X and Y are written separately, so a selected point can trigger two redraws per
			// move.
			supportPoint.X = position.X;
			supportPoint.Y = position.Y;
		}

		/// <summary>
		/// Gets the position of the specified <paramref name="supportPoint"/>.
		/// </summary>
		/// <param name="supportPoint">The used <see cref="SupportPoint"/> object.</param>
		/// <returns>The support point position.</returns>
		public Point GetSupportPointPosition(SupportPoint supportPoint)
		{
			// Arrange
			Point point = new Point(supportPoint.X, supportPoint.Y);
			// Template to canvas coordinates, then rotation, so the result lands on the drawn
			// ring.
			point.Offset(-this.shapesBoundingOffsetX, -this.shapesBoundingOffsetY);

			// transform
			if (this.IsRotationRespected && this.Template.Rotation != 0.0) {
				point = this.Template.RotateTransform.Transform(point);
			}

			return point;
		}

		/// <summary>
		/// Called when the template has changed.
		/// </summary>
		/// <param name="oldTemplate">The old template value.</param>
		/// <param name="newTemplate">The new template value.</param>
		protected override void OnTemplateChanged(DocumentBase oldTemplate, DocumentBase newTemplate)
		{
			base.OnTemplateChanged(oldTemplate, newTemplate);

			if (oldTemplate != null) {
				// Handlers move from the old template and its SupportPoints collection to the new
				// ones, so only the current template drives redraws.
				oldTemplate.PropertyChanged -= new PropertyChangedEventHandler(Template_PropertyChanged);
				(oldTemplate as SampleHolderTemplate).SupportPoints.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(TemplateSupportPoints_CollectionChanged);
			}

			if (newTemplate != null) {
				// A redraw is requested only for a non-null new template; with null the cached
				// canvas is kept.
				this.InvalidateVisual();
				newTemplate.PropertyChanged += new PropertyChangedEventHandler(Template_PropertyChanged);
				(newTemplate as SampleHolderTemplate).SupportPoints.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(TemplateSupportPoints_CollectionChanged);
			}

			// The selection is dropped on every template switch, since its points belong to the
			// previous template.
			this.SelectedSupportPoints = null;
		}

		/// <summary>
		/// Called after <see cref="IUninializable.Uninitialize"/> before <see cref="BaseViewModel.IsInitialized"/> is set to false.
		/// </summary>
		protected override void OnUninitialize()
		{
			base.OnUninitialize();

			// Undoes the subscriptions made in Initialize and OnTemplateChanged, so the static
			// ResourceGlobals.Current and the template no longer hold this instance through event
			// handlers.
			ResourceGlobals.Current.PropertyChanged -= new PropertyChangedEventHandler(ResourceGlobals_PropertyChanged);

			if (this.Template != null) {
				this.Template.PropertyChanged -= new PropertyChangedEventHandler(Template_PropertyChanged);
				this.Template.SupportPoints.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(TemplateSupportPoints_CollectionChanged);
			}

			// Clearing the delegate drops the link to the z source;
			// SetCurrentZForSelectedSupportPoints then does nothing.
			this.ProvideCurrentZPosition = null;
		}

		/// <summary>
		/// Instantiates the 'both filled' brush.
		/// </summary>
		/// <returns>The new <see cref="Brush"/>.</returns>
		private static Brush GetBothFilledBrush()
		{
			// Two stops for each colour meet at offset 0.5, giving a hard split rather than a
			// blend: the left half takes the tile-region colour and the right half the
			// single-tile-region colour across the shape width.
			Brush bothFilledBrush = new LinearGradientBrush(new GradientStopCollection(4)
			                                                {
			                                                    new GradientStop(TileRegionFilledColorValue, 0.0),
			                                                    new GradientStop(TileRegionFilledColorValue, 0.5),
			                                                    new GradientStop(SingleTileRegionFilledColorValue, 0.5),
			                                                    new GradientStop(SingleTileRegionFilledColorValue, 1.0)
			                                                }, new Point(0.0, 0.0), new Point(1.0, 0.0));
			
			// Frozen like the other static brushes, since one instance is shared by every view
			// model and every drawing.
			bothFilledBrush.Freeze();
			
			return bothFilledBrush;
		}

		/// <summary>
		/// Pens are created on each render from the current brush and thickness, then frozen so the
		/// recorded drawing keeps a pen that cannot change.
		/// </summary>
		private static Pen GetFrozenPen(Brush brush, double thickness)
		{
			Pen pen = new Pen(brush, thickness);
			pen.Freeze();
			return pen;
		}

		/// <summary>
		/// Gets the shape stroke brush from resources.
		/// </summary>
		/// <returns>Shape stroke brush.</returns>
		private static Brush GetShapeStrokeFromResources()
		{
			// FindResource throws if the key is missing, and the 'as Brush' cast yields null for a
			// resource of another type. These helpers run from static field initialisers, so
			// Application.Current must exist with these keys before the type is first used.
			return System.Windows.Application.Current.FindResource("TemplateShapes_ShapeForeground_Default") as Brush;
		}

		/// <summary>
		/// Gets the shape stroke brush from resources.
		/// </summary>
		/// <returns>Shape stroke brush.</returns>
		private static Brush GetSelectedShapeStrokeFromResources()
		{
			return System.Windows.Application.Current.FindResource("TemplateShapes_ShapeForeground_Selected") as Brush;
		}

		/// <summary>
		/// Gets the text brush from resources.
		/// </summary>
		/// <returns>Text brush.</returns>
		private static Brush GetTextFromResources()
		{
			return System.Windows.Application.Current.FindResource("TemplateShapes_ShapeLabel_Default") as Brush;
		}

		/// <summary>
		/// Handles PropertyChanged event for Template object.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The event argument <see cref="PropertyChangedEventArgs"/>.</param>
		private void Template_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Translates template property names into this view model's names: combined values fan
			// out to their X and Y parts, plain option values are passed on, and layout values are
			// passed on and redraw; other names are ignored.
			switch (e.PropertyName) {
				case "BoundsSize":
					OnPropertyChanged("BoundsSizeX");
					OnPropertyChanged("BoundsSizeY");
					InvalidateVisual();
					break;
				case "ReferencePoint":
					OnPropertyChanged("ReferencePointX");
					OnPropertyChanged("ReferencePointY");
					InvalidateVisual();
					break;
				case "ReferencePointLocationMode":
				case "MinShapeColumns":
				case "MinShapeRows":
					// These values do not change the drawing, so no redraw is requested.
					OnPropertyChanged(e.PropertyName);
					break;
				case "Category":
				case "ShapeType":
				case "ShapeColumns":
				case "ShapeRows":
				case "ShapeWidth":
				case "ShapeHeight":
				case "ShapeDistanceX":
				case "ShapeDistanceY":
				case "AreShapesCenteredX":
				case "AreShapesCenteredY":
				case "ShapesOffsetX":
				case "ShapesOffsetY":
				case "Rotation":
					OnPropertyChanged(e.PropertyName);
					InvalidateVisual();
					break;
			}
		}

		/// <summary>
		/// Handles Collection change event of the SupportPoints in the Template object.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The event argument <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/>.</param>
		private void TemplateSupportPoints_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Any add, remove or reset of template points redraws, unless a bulk operation has
			// suspended invalidation.
			InvalidateVisual();
		}

		/// <summary>
		/// Creates the visual for the current state and template.
		/// </summary>
		/// <returns>The used <see cref="Canvas"/>.</returns>
		private Canvas CreateVisual()
		{
			// Arrange
			var drawingVisual = new DrawingVisual();

			using (var drawingContext = drawingVisual.RenderOpen()) {
				// Render runs without a RenderContext, so the world-size font branch is used, and
				// the offsets and renderSize set by this pass define the canvas.
				this.Render(drawingContext, null);
			}

			var hostVisual = new SampleHolderItemsVisualHost();
			hostVisual.Children.Add(drawingVisual);
			// The host is not hit-testable, so pointer events pass through it; hits are worked out
			// by the Intersects methods instead.
			hostVisual.IsHitTestVisible = false;

			var canvas = new Canvas();
			canvas.Children.Add(hostVisual);
			// The canvas size comes from the renderSize that this Render call just stored, so the
			// two stay in step.
			canvas.Width = this.renderSize.Width;
			canvas.Height = this.renderSize.Height;

			return canvas;
		}

		private Brush GetFillBrush(SampleHolderShape shape, bool renderShapesBackground)
		{
			bool isTileRegion = false;
			bool isSingleTileRegion = false;
			bool isBoth = false;

			// ExperimentModes is a flag set, so a shape can be in both modes, but each mode counts
			// only while its fill switch is on; e.g. both flags with only tile fill enabled give
			// the tile-region brush.
			if (this.IsTileRegionFillEnabled && shape.ExperimentModes.HasFlag(SampleHolderShapeExperimentModes.TileRegion)) {
				isTileRegion = true;
			}

			if (this.IsSingleTileRegionFillEnabled && shape.ExperimentModes.HasFlag(SampleHolderShapeExperimentModes.SingleTileRegion)) {
				isSingleTileRegion = true;
			}

			isBoth = isTileRegion && isSingleTileRegion;

			if (isBoth) {
				return BothFilledBrushValue;
			}
			else if (isTileRegion) {
				return TileRegionFilledBrushValue;
			}
			else if (isSingleTileRegion) {
				return SingleTileRegionFilledBrushValue;
			}
			else if (renderShapesBackground) {
				// The background gradient is used only when no mode fill applies and the caller
				// asked for a background, which Render does in SampleHolder mode; otherwise null
				// draws the outline alone.
				return ShapeFillValue;
			}

			return null;
		}

		private void RenderShapesUsingFastDrawText(DrawingContext drawingContext, double fontSize, double labelDistanceX, double labelDistanceY, bool renderShapesBackground, Pen defaultPen, Pen selectedPen, Brush textBrush)
		{
			// Arrange
			SampleHolderTemplate sampleHolderTemplate = this.Template;
			bool hasRegularShapes = this.HasRegularShapes;
			bool hasMultipleShapes = sampleHolderTemplate.Shapes.Count > 1;
			// Label visibility uses the template-wide ShapeWidth and ShapeHeight, while the
			// drawing below uses each shape's own Size.
			double minShapeSize = Math.Min(sampleHolderTemplate.ShapeWidth, sampleHolderTemplate.ShapeHeight);
			// With scaled strokes, row and column labels need a font under twice the smallest side
			// and names a font under half of it: for a side of 2000, labels disappear from a font
			// of 4000 and names from 1000. Without scaling both show for regular layouts, and
			// names also need IsShapeLabelVisible.
			bool shapesLabelVisible = hasRegularShapes && (!this.IsStrokeThicknessScaled || fontSize < minShapeSize * 2.0);
			bool individualShapeLabelVisible = this.IsShapeLabelVisible && hasRegularShapes && (!this.IsStrokeThicknessScaled || fontSize < minShapeSize * 0.5);
			// One FastDrawText instance builds every glyph run of this pass at the same size.
			var fastDrawText = new FastDrawText(TypefaceValue, fontSize);

			foreach (SampleHolderShape shape in sampleHolderTemplate.Shapes) {
				Brush fillBrush = this.GetFillBrush(shape, renderShapesBackground);
				Pen pen = null;

				// Selected containers take the thicker selected pen; the test scans the selection
				// for each shape.
				if (selectedShapes.Contains(shape)) {
					pen = selectedPen;
				}
				else {
					pen = defaultPen;
				}

				// Contour types other than ellipse and rectangle get no outline, but may still get
				// labels below.
				switch (shape.ContourType) {
					case TilesContourType.Ellipse:
						drawingContext.DrawEllipse(fillBrush, pen, new Point(shape.CenterPosition.X - this.shapesBoundingOffsetX, shape.CenterPosition.Y - this.shapesBoundingOffsetY), shape.Size.Width * 0.5, shape.Size.Height * 0.5);
						break;
					case TilesContourType.Rectangle:
						drawingContext.DrawRectangle(fillBrush, pen, new Rect(shape.CenterPosition.X - shape.Size.Width * 0.5 - this.shapesBoundingOffsetX, shape.CenterPosition.Y - shape.Size.Height * 0.5 - this.shapesBoundingOffsetY, shape.Size.Width, shape.Size.Height));
						break;
					default:
						break;
				}

				// A single container gets no labels at all.
				if (hasMultipleShapes) {
					if (hasRegularShapes) {
						if (shapesLabelVisible) {
							// Row letters go left of the shapes with column index 1 and column
							// numbers above those with row index 1, so each row and column is
							// labelled once; the letter comes from ConvertNumberToAlphabetLetters.
							if (shape.ColumnIndex == 1) {
								// labelDistanceX to the left of the container edge, with the
								// baseline 0.6 font sizes above the centre line.
								double oldX5 = shape.CenterPosition.X - shape.Size.Width * 0.5 - labelDistanceX - this.shapesBoundingOffsetX;
								double oldY5 = shape.CenterPosition.Y - fontSize * 0.6 - this.shapesBoundingOffsetY;
								drawingContext.DrawGlyphRun(textBrush, fastDrawText.CreateGlyphRun(SampleHolderTemplate.ConvertNumberToAlphabetLetters(shape.RowIndex), new Point(oldX5, oldY5), false, false));
							}

							if (shape.RowIndex == 1) {
								// Shifted left by 0.4 font sizes from the centre and placed
								// labelDistanceY above the top edge, so short numbers sit roughly
								// centred over the column.
								double oldX6 = shape.CenterPosition.X - fontSize * 0.4 - this.shapesBoundingOffsetX;
								double oldY6 = shape.CenterPosition.Y - shape.Size.Height * 0.5 - labelDistanceY - this.shapesBoundingOffsetY;
								drawingContext.DrawGlyphRun(textBrush, fastDrawText.CreateGlyphRun(shape.ColumnIndex.ToString(CultureInfo.InvariantCulture), new Point(oldX6, oldY6), false, false));
							}
						}

						if (individualShapeLabelVisible) {
							// The name is placed at the container's bottom left corner.
							double oldX7 = shape.CenterPosition.X - shape.Size.Width * 0.5 - this.shapesBoundingOffsetX;
							double oldY7 = shape.CenterPosition.Y + shape.Size.Height * 0.5 - this.shapesBoundingOffsetY;
							drawingContext.DrawGlyphRun(textBrush, fastDrawText.CreateGlyphRun(shape.Name, new Point(oldX7, oldY7), false, false));
						}
					}
					else {
						// Irregular layouts show each name roughly centred on its container; with
						// scaled strokes the name is skipped when the font is not smaller than the
						// container's shorter side.
						if (this.IsStrokeThicknessScaled) {
							if (fontSize >= Math.Min(shape.Size.Width, shape.Size.Height)) {
								continue;
							}
						}

						double x = shape.CenterPosition.X - fontSize * 0.6 - this.shapesBoundingOffsetX;
						double y = shape.CenterPosition.Y - fontSize * 0.65 - this.shapesBoundingOffsetY;
						drawingContext.DrawGlyphRun(textBrush, fastDrawText.CreateGlyphRun(shape.Name, new Point(x, y), false, false));
					}
				}
			}
		}

		private void RenderShapesUsingFormattedText(DrawingContext drawingContext, double fontSize, double labelDistanceX, double labelDistanceY, bool renderShapesBackground, Pen defaultPen, Pen selectedPen, Brush textBrush)
		{
			// Arrange
			SampleHolderTemplate sampleHolderTemplate = this.Template;
			// Same layout and visibility rules as RenderShapesUsingFastDrawText; only the text
			// creation differs, using FormattedText with CurrentUICulture.
			bool hasRegularShapes = this.HasRegularShapes;
			bool hasMultipleShapes = sampleHolderTemplate.Shapes.Count > 1;
			double minShapeSize = Math.Min(sampleHolderTemplate.ShapeWidth, sampleHolderTemplate.ShapeHeight);
			bool shapesLabelVisible = hasRegularShapes && (!this.IsStrokeThicknessScaled || fontSize < minShapeSize * 2.0);
			bool individualShapeLabelVisible = this.IsShapeLabelVisible && hasRegularShapes && (!this.IsStrokeThicknessScaled || fontSize < minShapeSize * 0.5);

			foreach (SampleHolderShape shape in sampleHolderTemplate.Shapes) {
				Brush fillBrush = this.GetFillBrush(shape, renderShapesBackground);
				Pen pen = null;

				if (selectedShapes.Contains(shape)) {
					pen = selectedPen;
				}
				else {
					pen = defaultPen;
				}

				switch (shape.ContourType) {
					case TilesContourType.Ellipse:
						drawingContext.DrawEllipse(fillBrush, pen, new Point(shape.CenterPosition.X - this.shapesBoundingOffsetX, shape.CenterPosition.Y - this.shapesBoundingOffsetY), shape.Size.Width * 0.5, shape.Size.Height * 0.5);
						break;
					case TilesContourType.Rectangle:
						drawingContext.DrawRectangle(fillBrush, pen, new Rect(shape.CenterPosition.X - shape.Size.Width * 0.5 - this.shapesBoundingOffsetX, shape.CenterPosition.Y - shape.Size.Height * 0.5 - this.shapesBoundingOffsetY, shape.Size.Width, shape.Size.Height));
						break;
					default:
						break;
				}

				if (hasMultipleShapes) {
					if (hasRegularShapes) {
						if (shapesLabelVisible) {
							if (shape.ColumnIndex == 1) {
								double oldX5 = shape.CenterPosition.X - shape.Size.Width * 0.5 - labelDistanceX - this.shapesBoundingOffsetX;
								double oldY5 = shape.CenterPosition.Y - fontSize * 0.6 - this.shapesBoundingOffsetY;
								// A new FormattedText is created for each label, at the same
								// positions as the glyph-run version, so both paths place text
								// alike.
								var formattedText1 = new FormattedText(SampleHolderTemplate.ConvertNumberToAlphabetLetters(shape.RowIndex), CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, TypefaceValue, fontSize, textBrush);
								drawingContext.DrawText(formattedText1, new Point(oldX5, oldY5));
							}

							if (shape.RowIndex == 1) {
								double oldX6 = shape.CenterPosition.X - fontSize * 0.4 - this.shapesBoundingOffsetX;
								double oldY6 = shape.CenterPosition.Y - shape.Size.Height * 0.5 - labelDistanceY - this.shapesBoundingOffsetY;
								var formattedText1 = new FormattedText(shape.ColumnIndex.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, TypefaceValue, fontSize, textBrush);
								drawingContext.DrawText(formattedText1, new Point(oldX6, oldY6));
							}
						}

						if (individualShapeLabelVisible) {
							double oldX7 = shape.CenterPosition.X - shape.Size.Width * 0.5 - this.shapesBoundingOffsetX;
							double oldY7 = shape.CenterPosition.Y + shape.Size.Height * 0.5 - this.shapesBoundingOffsetY;
							var formattedText1 = new FormattedText(shape.Name, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, TypefaceValue, fontSize, textBrush);
							drawingContext.DrawText(formattedText1, new Point(oldX7, oldY7));
						}
					}
					else {
						if (this.IsStrokeThicknessScaled) {
							if (fontSize >= Math.Min(shape.Size.Width, shape.Size.Height)) {
								continue;
							}
						}

						double x = shape.CenterPosition.X - fontSize * 0.6 - this.shapesBoundingOffsetX;
						double y = shape.CenterPosition.Y - fontSize * 0.65 - this.shapesBoundingOffsetY;
						var formattedText1 = new FormattedText(shape.Name, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, TypefaceValue, fontSize, textBrush);
						drawingContext.DrawText(formattedText1, new Point(x, y));
					}
				}
			}
		}

		private void RenderReferencePoint(DrawingContext drawingContext, double penThickness)
		{
			// Arrange
			var referencePointPen = GetFrozenPen(ReferencePointStroke, penThickness);
			// The radius is 4.2 pen widths and the cross arms reach 70 percent of it: with a pen
			// of 308, the radius is 1293.6 and the arms end 905.52 from the centre on each axis.
			this.referencePointRenderRadius = penThickness * 4.2;
			double middle = this.referencePointRenderRadius * 0.7;

			// Drawn at the point that GetAbsoluteReferencePoint returns, shifted by the same
			// offsets as the containers.
			var referencePoint = this.Template.GetAbsoluteReferencePoint();
			referencePoint.Offset(-this.shapesBoundingOffsetX, - this.shapesBoundingOffsetY);

			drawingContext.DrawLine(referencePointPen, new Point(referencePoint.X - middle, referencePoint.Y - middle), new Point(referencePoint.X + middle, referencePoint.Y + middle));
			drawingContext.DrawLine(referencePointPen, new Point(referencePoint.X - middle, referencePoint.Y + middle), new Point(referencePoint.X + middle, referencePoint.Y - middle));
		}

		private void RenderSupportPoints(DrawingContext drawingContext, double penThickness)
		{
			// Arrange
			var supportPointPen = GetFrozenPen(SupportPointStrokeValue, penThickness);
			// The radius is 5 pen widths, the handle disc 80 percent of it and the centre dot one
			// pen width: a pen of 220 gives 1100, 880 and 220.
			this.supportPointRenderRadius = penThickness * 5.0;
			double middle = this.supportPointRenderRadius * 0.8;
			double point = penThickness;

			// Act
			foreach (SupportPoint supportPointModel in this.Template.SupportPoints) {
				var supportPoint = new Point(supportPointModel.X, supportPointModel.Y);
				supportPoint.Offset(-this.shapesBoundingOffsetX, -this.shapesBoundingOffsetY);

				// The centre dot is filled with the reference point brush, and the ring is stroked
				// with the support point pen.
				drawingContext.DrawEllipse(ReferencePointStroke, supportPointPen, supportPoint, point, point);
				drawingContext.DrawEllipse(null, supportPointPen, supportPoint, this.supportPointRenderRadius, this.supportPointRenderRadius);

				// Selected points get a semi-transparent handle disc over the ring; each
				// PushOpacity is paired with its own Pop per point.
				if (this.selectedSupportPoints != null && this.selectedSupportPoints.Contains(supportPointModel)) {
					drawingContext.PushOpacity(0.7);
					drawingContext.DrawEllipse(HandleBrushValue, null, supportPoint, middle, middle);
					drawingContext.Pop();
				}
			}
		}

		private void RenderGeneralTemplateInformation(DrawingContext drawingContext, double fontSize)
		{
			// Arrange
			SampleHolderTemplate sampleHolderTemplate = this.Template;
			int count = sampleHolderTemplate.Shapes.Count;
			string renderText = null;

			if (this.IsRotationRespected) {
				// Bounds are divided by 1000 and shown with one decimal, so 76000 by 26000 with 96
				// containers reads "76.0 x 26.0 mm, 96" followed by the plural word; count == 1
				// picks the singular word, and the rotation is added with three decimals when it
				// is respected.
				renderText = string.Format(CultureInfo.CurrentUICulture, "{0:F1} x {1:F1} mm, {2} {3}, {4} {5:F3}", sampleHolderTemplate.BoundsSize.Width * 0.001, sampleHolderTemplate.BoundsSize.Height * 0.001, count, count == 1 ? ShapesTextSingularValue : ShapesTextPluralValue, RotationTextValue, sampleHolderTemplate.Rotation);
			}
			else {
				renderText = string.Format(CultureInfo.CurrentUICulture, "{0:F1} x {1:F1} mm, {2} {3}", sampleHolderTemplate.BoundsSize.Width * 0.001, sampleHolderTemplate.BoundsSize.Height * 0.001, count, count == 1 ? ShapesTextSingularValue : ShapesTextPluralValue);
			}

			double x = sampleHolderTemplate.AnchorPoint.X - this.shapesBoundingOffsetX;
			// Placed below the holder's bottom edge with a gap of 0.2 font sizes; the font size
			// here is Render's shapesBoundingRectOffset, e.g. 0.6 * 2200 = 1320.
			double y = sampleHolderTemplate.AnchorPoint.Y - this.shapesBoundingOffsetY + sampleHolderTemplate.BoundsSize.Height + fontSize * 0.2;

			if (this.UseFastDrawText) {
				var fastDrawText = new FastDrawText(TypefaceValue, fontSize);
				// Always uses the theme text brush, whatever textBrush Render chose for the
				// labels.
				drawingContext.DrawGlyphRun(textBrushDynamic, fastDrawText.CreateGlyphRun(renderText, new Point(x, y), false, false));
			}
			else {
				var formattedText = new FormattedText(renderText, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, TypefaceValue, fontSize, textBrushDynamic);
				drawingContext.DrawText(formattedText, new Point(x, y));
			}
		}

		/// <summary>
		/// Raises the BulkSelectionChanged event.
		/// </summary>
		private void OnBulkSelectionChanged()
		{
			// Copying the handler to a local keeps the call valid if the last subscriber leaves
			// between the null check and the call.
			EventHandler<EventArgs> handler = BulkSelectionChanged;
			if (handler != null) {
				handler(this, new EventArgs());
			}
		}

		/// <summary>
		/// Handles the PropertyChanged event of the ResourceGlobals object.
		/// </summary>
		/// <param name="sender">The object which raises the event.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void ResourceGlobals_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the appearance switch matters. The theme brushes are static, so any instance's
			// handler updates them for all instances, but only this instance redraws here.
			if (e.PropertyName == "IsLightAppearance") {
				shapeStrokeDynamic = GetShapeStrokeFromResources();
				selectedShapeStrokeDynamic = GetSelectedShapeStrokeFromResources();
				textBrushDynamic = GetTextFromResources();
				InvalidateVisual();
			}
		}

		/// <summary>
		/// Handles the PropertyChanged event of the selected SupportPoint object.
		/// </summary>
		/// <param name="sender">The object which raises the event.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void SelectedSupportPoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName) {
				case "X":
					this.OnPropertyChanged("SelectedSupportPointsX");
					this.InvalidateVisual();
					break;
				case "Y":
					this.OnPropertyChanged("SelectedSupportPointsY");
					this.InvalidateVisual();
					break;
				// Z is not drawn, so only the property change is raised, with no redraw.
				case "Z":
					this.OnPropertyChanged("SelectedSupportPointsZ");
					break;
			}
		}

		/// <summary>
		/// Determines whether the support points can be deleted.
		/// </summary>
		/// <returns>True if deletion is allowed, false otherwise.</returns>
		private bool AllowSupportPointsDeletion()
		{
			// Arrange
			bool result = true;

			// No question is asked when the template has no points; otherwise a Yes/No box is
			// shown and any result other than Yes returns false, leaving the callers' existing
			// points untouched.
			if (this.Template.SupportPoints.Count > 0) {
				// Arrange
				var query = new StringBuilder(Res.Instance.GetString("TilesSampleHolderTemplateViewModel_ConfirmSupportPointsDeletionMessage", "All existing support points will be deleted before the new support points will be created."));
				// The two AppendLine calls leave an empty line between the message and the
				// question.
				query.AppendLine();
				query.AppendLine();
				query.AppendLine(Res.Instance.GetString("TilesSampleHolderTemplateViewModel_ConfirmContinueCommon", "Are you sure you want to continue?"));

				var messageBoxResult = Zenlelio.Micro.Controls.ExtendedMessageBox.Show(query.ToString(), Res.Instance.GetString("TilesSampleHolderTemplateViewModel_ConfirmSupportPointsDeletionTitle", "Confirm Support Points Deletion"), MessageBoxButton.YesNo);

				if (messageBoxResult != MessageBoxResult.Yes) {
					result = false;
				}
			}

			return result;
		}

		#endregion

		#region Internal Types

		/// <summary>
		/// A FrameworkElement that hosts raw visuals: WPF finds them only through
		/// VisualChildrenCount and GetVisualChild, which both read the children collection.
		/// </summary>
		private class SampleHolderItemsVisualHost : FrameworkElement
		{
			#region Fields

			private VisualCollection children;

			#endregion

			#region Constructors

			public SampleHolderItemsVisualHost()
			{
				// Passing this as the parent makes the collection attach every added visual as a
				// child of the host.
				this.children = new VisualCollection(this);
			}

			#endregion

			#region Properties

			public VisualCollection Children
			{
				get { return this.children; }
			}

			protected override int VisualChildrenCount
			{
				get { return this.children.Count; }
			}

			#endregion

			#region Methods

			protected override Visual GetVisualChild(int index)
			{
				// Indexes out of range throw instead of returning null.
				if (index < 0 || index >= this.children.Count)
				{
					throw new ArgumentOutOfRangeException("index", String.Format(CultureInfo.InvariantCulture, "The index parameter has to be greater or equal 0 and smaller than the children count '{0}'.", this.children.Count));
				}
				return this.children[index];
			}

			#endregion
		}

		/// <summary>
		/// Represents the delegate method for providing the current z position.
		/// </summary>
		/// <returns>The current z position.</returns>
		public delegate double? ProvideCurrentZPositionDelegate();

		#endregion
	}
}
