/*
 * Keeps the settings of a measurement grid drawn over the current image and mirrors them onto a
 * GridGraphics element in the overlay's grid layer. Cell sizes are held in the selected unit. They
 * are converted to pixels through the view's per-axis scaling when written to the element, and
 * back when read from it. Limits for cell size, rows and columns come from the image bounds and
 * zoom, and changing a cell size, row count or column count recomputes the others. Style and
 * visibility changes reach an existing element by copying the same-named property through
 * reflection. The element is created on the first ShowGrid and seeded from configured default
 * graphics when one of the same category exists.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Graphics;
using CyriTix;

namespace Zenlelio.Micro.ViewModels
{
	/// <summary>
	/// Predefined values for all scalings available.
	/// </summary>
	public enum ScalingUnit
	{
		/// <summary>
		/// This identifier is used, if unit should be measured in pixel
		/// </summary>
		Pixel,
		/// <summary>
		/// This identifier is used for all values measured in meter
		/// </summary>
		Meters,
		/// <summary>
		/// This identifier is used for all values measured in centimeter
		/// </summary>
		Centimeters,
		/// <summary>
		/// This identifier is used for all values measured in millimeter
		/// </summary>
		Millimeters,
		/// <summary>
		/// This identifier is used for all values measured in micrometer
		/// </summary>
		Micrometers,
		/// <summary>
		/// This identifier is used for all values measured in nanometer
		/// </summary>
		Nanometers,
		/// <summary>
		/// This identifier is used for all values measured in inches
		/// </summary>
		Inches,
		/// <summary>
		/// This identifier is used for all values measured in mils
		/// </summary>
		Mils
	}

	/// <summary>
	/// GridViewModel.
	/// </summary>
	public class GridViewModel : ViewModelBase
	{
		#region Private members

		private const int MaxGridSize = 9999;
		/// <summary>
		/// Fraction of the shorter image side, in pixels, used as the row and column maximum. At
		/// zoom 1 or above, an 800-pixel short side allows 80 lines. Below zoom 1 the fraction
		/// shrinks in proportion to the zoom.
		/// </summary>
		private const double MaxGridLinesNumberFactor = 0.1;
		/// <summary>
		/// Held weakly so this view model doesn't keep the overlay alive; Overlay reads null once
		/// the target has been collected.
		/// </summary>
		private WeakReference overlayReference;
		private GridGraphics gridElement;
		private bool isGridShown;
		private bool usePixelUnit;
		private bool hasPhysicalUnit;
		private ScalingUnit selectedUnit;
		private bool isSynchronized;
		private bool startAtCenter = true;
		private double gridWidth = 30.0;
		private double gridHeight = 30.0;
		private double maxGridWidth = 30.0;
		private double maxGridHeight = 30.0;
		private double minGridWidth = 1.0;
		private double minGridHeight = 1.0;
		private int circlesCount = 1;
		private int maxCirclesCount = 1;
		private bool horizontalLinesVisible = true;
		private bool verticalLinesVisible = true;
		private bool circlesVisible = true;
		private bool crossVisible = true;
		private double crossStrokeThickness = 2.0;
		/// <summary>
		/// Each stroke is kept twice. The brush last assigned is used only for change detection.
		/// The frozen copy is what the getter returns and what reaches the grid element.
		/// </summary>
		private Brush crossFrozenStroke = Brushes.Red.GetAsFrozen() as Brush;
		private Brush crossStroke = Brushes.Red;
		private LineDrawStyle crossLineDrawStyle = LineDrawStyle.Simple;
		private double gridStrokeThickness = 1.0;
		private Brush gridFrozenStroke = Brushes.Red.GetAsFrozen() as Brush;
		private Brush gridStroke = Brushes.Red;
		private LineDrawStyle gridLineDrawStyle = LineDrawStyle.Simple;
		private double circleStrokeThickness = 1.0;
		private Brush circleFrozenStroke = Brushes.Red.GetAsFrozen() as Brush;
		private Brush circleStroke = Brushes.Red;
		private LineDrawStyle circleLineDrawStyle = LineDrawStyle.Simple;
		/// <summary>
		/// Per-axis unit texts; both are replaced with the localized pixel text when the view's
		/// scaling is in pixels on both axes.
		/// </summary>
		private string scaleUnitNameX = "pixel";
		private string scaleUnitNameY = "pixel";
		/// <summary>
		/// These fields are also rewritten directly by the cell-size handlers, so rows and columns
		/// follow the cell size rather than being kept as typed.
		/// </summary>
		private int rows = 10;
		private int columns = 10;
		private int maxRows = 100;
		private int maxColumns = 100;
		private string physicalUnitName = "pixel";

		#endregion

		#region Constructor/Destructor
		/// <summary>
		/// Initializes a new instance of the <see cref="GridViewModel"/> class.
		/// </summary>
		/// <param name="overlay">the overlay view model</param>
		public GridViewModel(LayersViewModel overlay)
		{
			// The overlay must already expose a view, because InitializeUnit reads its scaling.
			// Unit names are settled before the grid limits are computed, and a later Scaling
			// change on the view reruns both steps.
			this.Overlay = overlay;
			this.InitializeUnit();
			this.InitializeGrid();

			if (this.Overlay.View != null)
			{
				this.Overlay.View.PropertyChanged += this.OnViewPropertyChanged;
			}
		}
		#endregion

		#region Properties (Public)

		/// <summary>
		/// Gets or sets the layer data model.
		/// </summary>
		public LayersViewModel Overlay
		{
			get
			{
				// Null both when no overlay was ever set and when the weakly held overlay has been
				// collected.
				return this.overlayReference == null ? null : this.overlayReference.Target as LayersViewModel;
			}

			set
			{
				if (this.Overlay != value)
				{
					// Only a different overlay replaces the weak reference; assigning null stores
					// a reference whose target is null.
					this.overlayReference = new WeakReference(value);
				}
			}
		}

		/// <summary>
		/// Gets ot sets the the grid graphic element.
		/// </summary>
		public GridGraphics GridElement
		{
			get
			{
				return this.gridElement;
			}

			set
			{
				if (this.gridElement != value)
				{
					// The field is set before ResetGridFrom so that each setter's push back
					// through UpdateGridElementProperty lands on this same new element while its
					// values are copied in. ResetGridFrom also marks the grid shown and places the
					// element in the grid layer; a null element only clears IsGridShown.
					this.gridElement = value;
					this.ResetGridFrom(value);

					if (value == null)
					{
						this.IsGridShown = false;
					}

					this.OnPropertyChanged("GridElement");
				}
			}
		}

		/// <summary>
		/// Gets all available <see cref="ScalingUnit" /> items.
		/// </summary>
		public Array ScalingUnits
		{
			get
			{
				// Enum.GetValues returns the values ordered by their underlying number, from Pixel
				// to Mils.
				return Enum.GetValues(typeof(ScalingUnit));
			}
		}

		/// <summary>
		/// Gets or sets the selected <see cref="ScalingUnit" />.
		/// </summary>
		public ScalingUnit SelectedUnit
		{
			get
			{
				return this.selectedUnit;
			}

			set
			{
				if (this.selectedUnit != value)
				{
					this.selectedUnit = value;
					// Limits and cell sizes are recomputed in the new unit before the change is
					// announced.
					this.OnSelectedUnitChanged();
					this.OnPropertyChanged("SelectedUnit");
				}
			}
		}

		/// <summary>
		/// Gets or sets value indicating if both width and height should be synchronized
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return this.isSynchronized;
			}

			set
			{
				if (this.isSynchronized != value)
				{
					this.isSynchronized = value;
					this.OnPropertyChanged("IsSynchronized");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating if grid is shown.
		/// </summary>
		public bool IsGridShown
		{
			get
			{
				return this.isGridShown;
			}

			set
			{
				if (this.isGridShown != value)
				{
					this.isGridShown = value;
					this.OnPropertyChanged("IsGridShown");
				}
			}
		}

		/// <summary>
		/// Gets or sets value indicating if start is at center
		/// </summary>
		public bool StartAtCenter
		{
			get
			{
				return this.startAtCenter;
			}

			set
			{
				if (this.startAtCenter != value)
				{
					// Centred start also switches the cross and circles on or off, each through
					// its own setter so the element receives them. The element's origin is then
					// set directly.
					this.startAtCenter = value;
					this.CrossVisible = value;
					this.CirclesVisible = value;
					if (this.GridElement != null)
					{
						if (this.startAtCenter)
						{
							this.GridElement.StartPoisition = OriginPosition.Center;
						}
						else
						{
							this.GridElement.StartPoisition = OriginPosition.UpperLeft;
						}
					}

					this.OnPropertyChanged("StartAtCenter");
				}
			}
		}

		/// <summary>
		/// Gets or sets the number of circles.
		/// </summary>
		public int CirclesCount
		{
			get
			{
				return this.circlesCount;
			}

			set
			{
				if (this.circlesCount != value)
				{
					this.circlesCount = value;
					// OnSelectionPropertyChanged copies the new value onto the element's
					// same-named property, when an element exists, and then notifies.
					this.OnSelectionPropertyChanged("CirclesCount");
				}
			}
		}

		/// <summary>
		/// Gets or sets maximum selectable circles count
		/// </summary>
		public int MaxCirclesCount
		{
			get
			{
				return this.maxCirclesCount;
			}

			set
			{
				if (this.maxCirclesCount != value)
				{
					this.maxCirclesCount = value;
					this.OnPropertyChanged("MaxCirclesCount");
				}
			}
		}

		/// <summary>
		/// Gets or sets value indicating if horizontal lines are visible
		/// </summary>
		public bool HorizontalLinesVisible
		{
			get
			{
				return this.horizontalLinesVisible;
			}

			set
			{
				if (this.horizontalLinesVisible != value)
				{
					this.horizontalLinesVisible = value;
					this.OnSelectionPropertyChanged("HorizontalLinesVisible");
				}
			}
		}

		/// <summary>
		/// Gets or sets value indicating if vertical lines are visible
		/// </summary>
		public bool VerticalLinesVisible
		{
			get
			{
				return this.verticalLinesVisible;
			}

			set
			{
				if (this.verticalLinesVisible != value)
				{
					this.verticalLinesVisible = value;
					this.OnSelectionPropertyChanged("VerticalLinesVisible");
				}
			}
		}

		/// <summary>
		/// Gets or sets value indicating if circles are visible
		/// </summary>
		public bool CirclesVisible
		{
			get
			{
				return this.circlesVisible;
			}

			set
			{
				if (this.circlesVisible != value)
				{
					this.circlesVisible = value;
					this.OnSelectionPropertyChanged("CirclesVisible");
				}
			}
		}

		/// <summary>
		/// Gets or sets value indicating if cross is visible
		/// </summary>
		public bool CrossVisible
		{
			get
			{
				return this.crossVisible;
			}

			set
			{
				if (this.crossVisible != value)
				{
					this.crossVisible = value;
					this.OnSelectionPropertyChanged("CrossVisible");
				}
			}
		}

		/// <summary>
		/// Gets or sets cross stroke thickness
		/// </summary>
		public double CrossStrokeThickness
		{
			get
			{
				return this.crossStrokeThickness;
			}

			set
			{
				if (this.crossStrokeThickness != value)
				{
					this.crossStrokeThickness = value;
					this.OnSelectionPropertyChanged("CrossStrokeThickness");
				}
			}
		}

		/// <summary>
		/// Gets or sets cross stoke color
		/// </summary>
		public Brush CrossStroke
		{
			get
			{
				// Returns the frozen copy, not the brush last assigned. Assigning back a value
				// read here is therefore seen as a change and produces a fresh frozen copy.
				return this.crossFrozenStroke;
			}

			set
			{
				if (this.crossStroke != value)
				{
					this.crossStroke = value;
					// The value must not be null, since CanFreeze is read on it. A brush that
					// can't be frozen as it is, such as an animated one, is first cloned at its
					// current value so that a frozen copy can still be made.
					if (this.crossStroke.CanFreeze)
					{
						this.crossFrozenStroke = this.crossStroke.GetAsFrozen() as Brush;
					}
					else
					{
						this.crossFrozenStroke = this.crossStroke.CloneCurrentValue().GetAsFrozen() as Brush;
					}

					this.OnSelectionPropertyChanged("CrossStroke");
				}
			}
		}

		/// <summary>
		/// Gets or sets cross draw style
		/// </summary>
		public LineDrawStyle CrossLineDrawStyle
		{
			get
			{
				return this.crossLineDrawStyle;
			}

			set
			{
				if (this.crossLineDrawStyle != value)
				{
					this.crossLineDrawStyle = value;
					this.OnSelectionPropertyChanged("CrossLineDrawStyle");
				}
			}
		}

		/// <summary>
		/// Gets or sets grid stroke thickness 
		/// </summary>
		public double GridStrokeThickness
		{
			get
			{
				return this.gridStrokeThickness;
			}

			set
			{
				if (this.gridStrokeThickness != value)
				{
					this.gridStrokeThickness = value;
					this.OnSelectionPropertyChanged("GridStrokeThickness");
				}
			}
		}

		/// <summary>
		/// Gets or sets grid stroke color
		/// </summary>
		public Brush GridStroke
		{
			get
			{
				return this.gridFrozenStroke;
			}

			set
			{
				if (this.gridStroke != value)
				{
					this.gridStroke = value;
					// Same freezing rule as the cross stroke.
					if (this.gridStroke.CanFreeze)
					{
						this.gridFrozenStroke = this.gridStroke.GetAsFrozen() as Brush;
					}
					else
					{
						this.gridFrozenStroke = this.gridStroke.CloneCurrentValue().GetAsFrozen() as Brush;
					}

					this.OnSelectionPropertyChanged("GridStroke");
				}
			}
		}

		/// <summary>
		/// Gets or sets grid draw style
		/// </summary>
		public LineDrawStyle GridLineDrawStyle
		{
			get
			{
				return this.gridLineDrawStyle;
			}

			set
			{
				if (this.gridLineDrawStyle != value)
				{
					this.gridLineDrawStyle = value;
					this.OnSelectionPropertyChanged("GridLineDrawStyle");
				}
			}
		}

		/// <summary>
		/// Gets or sets circle stroke thickness 
		/// </summary>
		public double CircleStrokeThickness
		{
			get
			{
				return this.circleStrokeThickness;
			}

			set
			{
				if (this.circleStrokeThickness != value)
				{
					this.circleStrokeThickness = value;
					this.OnSelectionPropertyChanged("CircleStrokeThickness");
				}
			}
		}

		/// <summary>
		/// Gets or sets circle stroke color
		/// </summary>
		public Brush CircleStroke
		{
			get
			{
				return this.circleFrozenStroke;
			}

			set
			{
				if (this.circleStroke != value)
				{
					this.circleStroke = value;
					// Same freezing rule as the cross stroke.
					if (this.circleStroke.CanFreeze)
					{
						this.circleFrozenStroke = this.circleStroke.GetAsFrozen() as Brush;
					}
					else
					{
						this.circleFrozenStroke = this.circleStroke.CloneCurrentValue().GetAsFrozen() as Brush;
					}

					this.OnSelectionPropertyChanged("CircleStroke");
				}
			}
		}

		/// <summary>
		/// Gets or sets circle draw style
		/// </summary>
		public LineDrawStyle CircleLineDrawStyle
		{
			get
			{
				return this.circleLineDrawStyle;
			}

			set
			{
				if (this.circleLineDrawStyle != value)
				{
					this.circleLineDrawStyle = value;
					this.OnSelectionPropertyChanged("CircleLineDrawStyle");
				}
			}
		}

		/// <summary>
		/// Gets or set the width of the grid cell
		/// </summary>
		public double GridWidth
		{
			get
			{
				return this.gridWidth;
			}

			set
			{
				if (this.gridWidth != value)
				{
					this.gridWidth = value;
					// OnGridWidthChanged pushes the width in pixels to the element and derives
					// columns from it. It then copies the width to the height when synchronized
					// and refits the circle limit.
					this.OnGridWidthChanged();
					this.OnPropertyChanged("GridWidth");
				}
			}
		}

		/// <summary>
		/// Gets or set the height of the grid cell
		/// </summary>
		public double GridHeight
		{
			get
			{
				return this.gridHeight;
			}

			set
			{
				if (this.gridHeight != value)
				{
					this.gridHeight = value;
					// Mirror of the width path: the height is pushed in pixels, rows are derived,
					// and the width is copied over when synchronized.
					this.OnGridHeightChanged();
					this.OnPropertyChanged("GridHeight");
				}
			}
		}

		/// <summary>
		/// Gets or sets the maximum width of the grid
		/// </summary>
		public double MaxGridWidth
		{
			get
			{
				return this.maxGridWidth;
			}

			set
			{
				if (this.maxGridWidth != value)
				{
					this.maxGridWidth = value;
					this.OnPropertyChanged("MaxGridWidth");
				}
			}
		}

		/// <summary>
		/// Gets or sets the maximum height of the grid
		/// </summary>
		public double MaxGridHeight
		{
			get
			{
				return this.maxGridHeight;
			}

			set
			{
				if (this.maxGridHeight != value)
				{
					this.maxGridHeight = value;
					this.OnPropertyChanged("MaxGridHeight");
				}
			}
		}

		/// <summary>
		/// Gets or sets the minimum width of the grid
		/// </summary>
		public double MinGridWidth
		{
			get
			{
				return this.minGridWidth;
			}

			set
			{
				if (this.minGridWidth != value)
				{
					this.minGridWidth = value;
					this.OnPropertyChanged("MinGridWidth");
				}
			}
		}

		/// <summary>
		/// Gets or sets the minimum height of the grid
		/// </summary>
		public double MinGridHeight
		{
			get
			{
				return this.minGridHeight;
			}

			set
			{
				if (this.minGridHeight != value)
				{
					this.minGridHeight = value;
					this.OnPropertyChanged("MinGridHeight");
				}
			}
		}

		/// <summary>
		/// Gets or sets the number of rows for the grid
		/// </summary>
		public int Rows
		{
			get
			{
				return this.rows;
			}

			set
			{
				if (this.rows != value)
				{
					this.rows = value;
					// OnRowsChanged turns the count into a cell height, and that height rewrites
					// this field again. With extent 800 and 7 rows the height is about 114.29, and
					// (int)(800 / 114.29 + 0.5) gives back 7. A count of 0 comes back as 1.
					this.OnRowsChanged();
					this.OnPropertyChanged("Rows");
				}
			}
		}

		/// <summary>
		/// Gets or sets the number of columns for the grid
		/// </summary>
		public int Columns
		{
			get
			{
				return this.columns;
			}

			set
			{
				if (this.columns != value)
				{
					this.columns = value;
					// Same round trip as Rows, through the cell width.
					this.OnColumnsChanged();
					this.OnPropertyChanged("Columns");
				}
			}
		}

		/// <summary>
		/// Gets or sets maximum number of rows the grid can have
		/// </summary>
		public int MaxRows
		{
			get
			{
				return this.maxRows;
			}

			set
			{
				if (this.maxRows != value)
				{
					this.maxRows = value;
					this.OnPropertyChanged("MaxRows");
				}
			}
		}

		/// <summary>
		/// Gets or sets maximum number of columns the grid can have
		/// </summary>
		public int MaxColumns
		{
			get
			{
				return this.maxColumns;
			}

			set
			{
				if (this.maxColumns != value)
				{
					this.maxColumns = value;
					this.OnPropertyChanged("MaxColumns");
				}
			}
		}

		/// <summary>
		/// Gets or sets the unit name for x dimension
		/// </summary>
		public string ScaleUnitNameX
		{
			get
			{
				return this.scaleUnitNameX;
			}

			set
			{
				if (this.scaleUnitNameX != value)
				{
					this.scaleUnitNameX = value;
					this.OnPropertyChanged("ScaleUnitNameX");
				}
			}
		}

		/// <summary>
		/// Gets or sets the unit name for y dimension
		/// </summary>
		public string ScaleUnitNameY
		{
			get
			{
				return this.scaleUnitNameY;
			}

			set
			{
				if (this.scaleUnitNameY != value)
				{
					this.scaleUnitNameY = value;
					this.OnPropertyChanged("ScaleUnitNameY");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating if the pixel unit is being used
		/// </summary>
		public bool UsePixelUnit
		{
			get
			{
				return this.usePixelUnit;
			}

			set
			{
				if (this.usePixelUnit != value)
				{
					this.usePixelUnit = value;
					// Refreshes the unit names and grid limits. The pixel/physical conversion
					// itself depends only on SelectedUnit and the view's scaling.
					this.OnUsePixelUnitChanged();
					this.OnPropertyChanged("UsePixelUnit");
				}
			}
		}

		/// <summary>
		/// Gets or sets physical unit name
		/// </summary>
		public string PhysicalUnitName
		{
			get
			{
				return this.physicalUnitName;
			}

			set
			{
				if (this.physicalUnitName != value)
				{
					this.physicalUnitName = value;
					this.OnPropertyChanged("PhysicalUnitName");
				}
			}
		}

		/// <summary>
		/// Gets or sets has physical unit
		/// </summary>
		public bool HasPhysicalUnit
		{
			get
			{
				return this.hasPhysicalUnit;
			}

			set
			{
				if (this.hasPhysicalUnit != value)
				{
					this.hasPhysicalUnit = value;
					this.OnPropertyChanged("HasPhysicalUnit");
				}
			}
		}
		#endregion

		#region Function (public)

		/// <summary>
		/// Shows the grid in the current image
		/// </summary>
		public void ShowGrid()
		{
			// CreateNewGridElement can leave the element null when the view has no current image.
			// The next check then returns without showing anything.
			if (this.gridElement == null)
			{
				this.CreateNewGridElement();
			}

			if (this.GridElement == null)
			{
				return;
			}

			this.GridElement.Visibility = Visibility.Visible;
			// The field is written directly, so no IsGridShown notification is raised here.
			this.isGridShown = true;
		}

		/// <summary>
		/// Hides the grid from the current image
		/// </summary>
		public void HideGrid()
		{
			// Without an element there is nothing to hide and IsGridShown keeps its value.
			if (this.GridElement != null)
			{
				this.GridElement.Visibility = Visibility.Collapsed;
				this.isGridShown = false;
			}
		}

		/// <summary>
		/// Synchronizes values between model and grod graphic element.
		/// </summary>
		public void Update()
		{
			if (this.GridElement != null)
			{
				// The element is flagged modified first. Its values are then read back into this
				// view model, which also refreshes its frame size and offset and keeps it in the
				// grid layer.
				this.GridElement.SetModified();
			}

			this.ResetGridFrom(this.GridElement);
		}
		#endregion

		#region Function (private)
		/// <summary>
		/// Gives selected units per pixel: the scaling item's Value divided by the factor
		/// DistanceUnitItem reports for the target unit. For example, a Value of 6 with a factor of
		/// 3 gives 2, so 30 pixels count as 60 units. A missing item and Pixel both give 1, while
		/// an unlisted unit keeps the divisor at 1 and returns Value unchanged.
		/// </summary>
		private static double GetUnitValue(UnitItem unitItem, ScalingUnit unit)
		{
			if (unitItem == null)
			{
				return 1.0;
			}

			double valueNow = unitItem.Value;
			double valueTarget = 1;
			switch (unit)
			{
				case ScalingUnit.Pixel:
					return 1.0;
				case ScalingUnit.Meters:
					valueTarget = DistanceUnitItem.GetUnitFactor("m");
					break;
				case ScalingUnit.Centimeters:
					valueTarget = DistanceUnitItem.GetUnitFactor("cm");
					break;
				case ScalingUnit.Millimeters:
					valueTarget = DistanceUnitItem.GetUnitFactor("mm");
					break;
				case ScalingUnit.Micrometers:
					valueTarget = DistanceUnitItem.GetUnitFactor("um");
					break;
				case ScalingUnit.Nanometers:
					valueTarget = DistanceUnitItem.GetUnitFactor("nm");
					break;
				case ScalingUnit.Inches:
					valueTarget = DistanceUnitItem.GetUnitFactor("inch");
					break;
				case ScalingUnit.Mils:
					valueTarget = DistanceUnitItem.GetUnitFactor("mil");
					break;
				default:
					break;
			}

			return valueNow / valueTarget;
		}

		/// <summary>
		/// Reads each axis's unit text from the view's scaling; an axis without scaling keeps its
		/// earlier name. PhysicalUnitName follows the X axis only.
		/// </summary>
		private void InitializeUnit()
		{
			if (this.Overlay.View.Scaling != null)
			{
				if (this.Overlay.View.Scaling[ImageDimension.X] != null)
				{
					this.ScaleUnitNameX = this.Overlay.View.Scaling[ImageDimension.X].FormattedValue.UnitText;
					this.PhysicalUnitName = this.ScaleUnitNameX;
				}

				if (this.Overlay.View.Scaling[ImageDimension.Y] != null)
				{
					this.ScaleUnitNameY = this.Overlay.View.Scaling[ImageDimension.Y].FormattedValue.UnitText;
				}
			}

			// Pixel mode is taken only when both texts read PIXEL, ignoring case. The field is
			// written directly so OnUsePixelUnitChanged doesn't rerun the grid setup. Otherwise
			// HasPhysicalUnit is set and usePixelUnit keeps whatever value it had.
			if (this.ScaleUnitNameX.ToUpperInvariant() == "PIXEL" && this.ScaleUnitNameY.ToUpperInvariant() == "PIXEL")
			{
				this.usePixelUnit = true;
				this.ScaleUnitNameX = this.ScaleUnitNameY = Localizer.Instance.GetString("GridDisplayOptionsControl_Pixel", "pixel");
				this.HasPhysicalUnit = false;
			}
			else
			{
				this.HasPhysicalUnit = true;
			}
		}

		private void InitializeGrid()
		{
			// The circle limit uses the extents and cell sizes that SetGridMaxMin leaves, so it
			// must run second.
			this.SetGridMaxMin(this.IsSynchronized);
			this.ComputeMaxCirclesCount();
		}

		private void SetGridMaxMin(bool synchronizeWidthAndHeight)
		{
			// Without a view and current image, all limits and sizes stay as they were.
			if (this.Overlay.View != null && this.Overlay.View.CurrentImageAccessor != null)
			{
				Imaging.SubsetBounds bounds = this.Overlay.View.CurrentImageAccessor.Bounds;
				double minimumSize = Math.Min(bounds.SizeX, bounds.SizeY);
				double maxGridLineNumberFactor = this.Overlay.View.Zoom <= 1 ? MaxGridLinesNumberFactor * this.Overlay.View.Zoom : MaxGridLinesNumberFactor;
				// Rounded and never below 1. A 1000 by 800 image at zoom 0.5 gives (int)(800 ×
				// 0.05 + 0.5) = 40. A 3 by 3 image at zoom 1 gives (int)(0.8) = 0, raised to 1.
				int maxLinesNumber = Math.Max((int)(minimumSize * maxGridLineNumberFactor + 0.5), 1);

				this.MaxColumns = maxLinesNumber;
				this.MaxRows = maxLinesNumber;

				// Synchronized mode uses one square extent, the larger physical side, and one
				// count for both rows and columns. That count is the larger of the two counts
				// after each is clamped to its maximum.
				if (synchronizeWidthAndHeight)
				{
					this.MaxGridWidth = this.MaxGridHeight = Math.Max(this.GetPhysicalSizeX(bounds.SizeX), this.GetPhysicalSizeY(bounds.SizeY));
					this.MinGridWidth = this.MinGridHeight = this.MaxGridWidth / maxLinesNumber;
					this.columns = this.rows = Math.Max(Math.Min(this.columns, this.MaxColumns), Math.Min(this.rows, this.MaxRows));
				}
				else
				{
					// Counts are clamped through the fields, so their handlers don't rewrite cell
					// sizes yet; each axis then gets its own extent and minimum cell size.
					this.columns = Math.Min(this.columns, this.MaxColumns);
					this.rows = Math.Min(this.rows, this.MaxRows);
					this.MaxGridWidth = this.GetPhysicalSizeX(bounds.SizeX);
					this.MaxGridHeight = this.GetPhysicalSizeY(bounds.SizeY);
					this.MinGridWidth = this.GetPhysicalSizeX(bounds.SizeX / this.MaxColumns);
					this.MinGridHeight = this.GetPhysicalSizeY(bounds.SizeY / this.MaxRows);
				}

				// Cells are made square and sized to fit the shorter extent. With pixel extents
				// 1000 by 800 and 10 rows, both sides become 80. The chained assignment sets
				// GridWidth first, whose handler gives (int)(1000 / 80 + 0.5) = 13 columns, then
				// GridHeight, giving (int)(800 / 80 + 0.5) = 10 rows.
				if (this.MaxGridHeight < this.MaxGridWidth)
				{
					this.GridHeight = this.GridWidth = this.MaxGridHeight / this.Rows;
				}
				else
				{
					this.GridHeight = this.GridWidth = this.MaxGridWidth / this.Columns;
				}
			}
		}

		private void ComputeMaxCirclesCount()
		{
			// Uses the larger extent and the smaller cell side. Extent 1000 and cell 80 give
			// (int)(1000 / 160 + 0.5) = 6.
			double maxGridSize = this.MaxGridHeight > this.MaxGridWidth ? this.MaxGridHeight : this.MaxGridWidth;
			double gridMinSize = this.GridWidth < this.GridHeight ? this.GridWidth : this.GridHeight;

			// A zero cell side would divide by zero, so both the limit and the count are then left
			// as they are.
			if (gridMinSize != 0)
			{
				this.MaxCirclesCount = ((int)(maxGridSize / (2 * gridMinSize) + 0.5));
				if (this.circlesCount > this.MaxCirclesCount)
				{
					// Lowered through the property so the element and any binding receive the
					// clamped count.
					this.CirclesCount = this.MaxCirclesCount;
				}
			}
		}

		private void CreateNewGridElement()
		{
			// Without a current image no element is made and the field stays as it was.
			if (this.Overlay.View.CurrentImageAccessor == null)
			{
				return;
			}

			// The field is assigned directly, so the GridElement setter's reset doesn't run; the
			// matching steps are done here instead.
			this.gridElement = new GridGraphics();
			this.gridElement.FrameSize = new Size(this.Overlay.View.CurrentImageAccessor.Bounds.SizeX, this.Overlay.View.CurrentImageAccessor.Bounds.SizeY);

			bool isRestoreSuccessful = false;

			// The first configured default graphic of the same category supplies render
			// properties. ResetGridFrom then reads them into this view model and adds the element
			// to the grid layer.
			foreach (GraphicElement element in ConfigurationManager.Instance.DefaultGraphics.Graphics)
			{
				if (element.Category == this.gridElement.Category)
				{
					this.gridElement.CopyRenderPropertiesFrom(element);
					this.ResetGridFrom(this.gridElement);
					isRestoreSuccessful = true;
					break;
				}
			}

			this.SetGridOffset(this.gridElement);

			// With no default found, the element takes this view model's current settings and is
			// added to the layer here.
			if (!isRestoreSuccessful)
			{
				this.UpdateGridElement(this.gridElement);
				this.AddGridElementInLayer(this.gridElement);
			}
		}

		private void SetGridOffset(GridGraphics gridElement)
		{
			if (gridElement != null && this.Overlay != null && this.Overlay.View != null)
			{
				// The grid offset follows the start of the view's image accessor bounds on each
				// axis.
				gridElement.OffsetX = this.Overlay.View.ImageAccessorBounds.StartX;
				gridElement.OffsetY = this.Overlay.View.ImageAccessorBounds.StartY;
			}
		}

		private void AddGridElementInLayer(GridGraphics gridElement)
		{
			// Creates the grid layer if it doesn't exist yet. An element already in it is left
			// alone.
			GraphicLayer gridLayer = this.Overlay.Layers.EnsureLayer(GraphicLayerUsage.Grid);
			if (gridLayer.Elements.Contains(gridElement))
			{
				return;
			}

			// Other GridGraphics are gathered first and removed afterwards, because removing while
			// enumerating the layer would break the enumeration. The result is one grid in the
			// layer via this path.
			GraphicElementCollection deleteElements = new GraphicElementCollection();
			foreach (GraphicElement element in gridLayer.Elements)
			{
				if (element is GridGraphics)
				{
					deleteElements.Add(element);
				}
			}

			foreach (GraphicElement element in deleteElements)
			{
				gridLayer.Elements.Remove(element);
			}

			gridLayer.Elements.Add(gridElement);
		}

		private void UpdateScaleUnitNames()
		{
			// In pixel mode both names take the localized text. Otherwise each axis takes its
			// scaling's unit text when present and keeps the old name when not.
			if (this.UsePixelUnit)
			{
				this.ScaleUnitNameX = this.ScaleUnitNameY = Localizer.Instance.GetString("GridDisplayOptionsControl_Pixel", "pixel");
			}
			else
			{
				if (this.Overlay.View.Scaling != null)
				{
					if (this.Overlay.View.Scaling[ImageDimension.X] != null)
					{
						this.ScaleUnitNameX = this.Overlay.View.Scaling[ImageDimension.X].FormattedValue.UnitText;
					}

					if (this.Overlay.View.Scaling[ImageDimension.Y] != null)
					{
						this.ScaleUnitNameY = this.Overlay.View.Scaling[ImageDimension.Y].FormattedValue.UnitText;
					}
				}
			}
		}

		private void UpdateGridElementProperty(string propertyName)
		{
			// update the property of GridElement in case, it's already instantiated
			if (this.GridElement != null)
			{
				// Works purely by name: the public property of this view model is read through its
				// getter, so brushes arrive as frozen copies. The value is written to the
				// same-named property on the element's runtime type. If either side lacks the
				// name, nothing is copied, so renaming a property on one side stops it reaching
				// the element without any error.
				System.Reflection.PropertyInfo srcProperty = this.GetType().GetProperty(propertyName);
				if (srcProperty != null)
				{
					object value = srcProperty.GetValue(this, null);
					System.Reflection.PropertyInfo targetProperty = this.GridElement.GetType().GetProperty(propertyName);
					if (targetProperty != null)
					{
						targetProperty.SetValue(this.GridElement, value, null);
					}
				}
			}
		}

		/// <summary>
		/// Pushes every setting at once. Cell sizes are converted from the selected unit to pixels;
		/// rows, columns and the rest are copied as they are.
		/// </summary>
		private void UpdateGridElement(GridGraphics gridGraphics)
		{
			if (gridGraphics != null)
			{
				gridGraphics.StartPoisition = this.StartAtCenter ? OriginPosition.Center : OriginPosition.UpperLeft;
				gridGraphics.GridWidth = this.GetPixelSizeX(this.GridWidth);
				gridGraphics.GridHeight = this.GetPixelSizeY(this.GridHeight);
				gridGraphics.Rows = this.Rows;
				gridGraphics.Columns = this.Columns;
				gridGraphics.CirclesCount = this.CirclesCount;
				gridGraphics.HorizontalLinesVisible = this.HorizontalLinesVisible;
				gridGraphics.VerticalLinesVisible = this.VerticalLinesVisible;
				gridGraphics.CirclesVisible = this.CirclesVisible;
				gridGraphics.CrossVisible = this.CrossVisible;

				// cross
				gridGraphics.CrossStroke = this.CrossStroke;
				gridGraphics.CrossStrokeThickness = this.CrossStrokeThickness;
				gridGraphics.CrossLineDrawStyle = this.CrossLineDrawStyle;

				// grid
				gridGraphics.GridStroke = this.GridStroke;
				gridGraphics.GridStrokeThickness = this.GridStrokeThickness;
				gridGraphics.GridLineDrawStyle = this.GridLineDrawStyle;

				// circle
				gridGraphics.CircleStroke = this.CircleStroke;
				gridGraphics.CircleStrokeThickness = this.CircleStrokeThickness;
				gridGraphics.CircleLineDrawStyle = this.CircleLineDrawStyle;
			}
		}

		/// <summary>
		/// Reads the element's settings into this view model through the public setters, converting
		/// cell sizes from pixels. Rows and columns aren't read, because the cell-size handlers
		/// derive them. The setters also push each value back to GridElement, which in every caller
		/// here is the element being read. The view's current image accessor must exist, as its
		/// bounds give the frame size.
		/// </summary>
		private void ResetGridFrom(GridGraphics gridGraphics)
		{
			if (gridGraphics != null)
			{
				// Setting StartAtCenter also resets cross and circle visibility. Those are read
				// after it so that the element's own values win.
				this.StartAtCenter = gridGraphics.StartPoisition == OriginPosition.Center;
				this.GridWidth = this.GetPhysicalSizeX(gridGraphics.GridWidth);
				this.GridHeight = this.GetPhysicalSizeY(gridGraphics.GridHeight);
				this.CirclesCount = gridGraphics.CirclesCount;
				this.HorizontalLinesVisible = gridGraphics.HorizontalLinesVisible;
				this.VerticalLinesVisible = gridGraphics.VerticalLinesVisible;
				this.CirclesVisible = gridGraphics.CirclesVisible;
				this.CrossVisible = gridGraphics.CrossVisible;

				// cross
				this.CrossStroke = gridGraphics.CrossStroke;
				this.CrossStrokeThickness = gridGraphics.CrossStrokeThickness;
				this.CrossLineDrawStyle = gridGraphics.CrossLineDrawStyle;

				// grid
				this.GridStroke = gridGraphics.GridStroke;
				this.GridStrokeThickness = gridGraphics.GridStrokeThickness;
				this.GridLineDrawStyle = gridGraphics.GridLineDrawStyle;

				// circle
				this.CircleStroke = gridGraphics.CircleStroke;
				this.CircleStrokeThickness = gridGraphics.CircleStrokeThickness;
				this.CircleLineDrawStyle = gridGraphics.CircleLineDrawStyle;

				// update frame size in case it changed
				gridGraphics.FrameSize = new Size(this.Overlay.View.CurrentImageAccessor.Bounds.SizeX, this.Overlay.View.CurrentImageAccessor.Bounds.SizeY);
				// Frame size and offset are refreshed on every read, so a changed image or
				// accessor start is picked up.
				this.SetGridOffset(gridGraphics);

				// Reading an element always marks the grid shown and keeps it in the grid layer.
				this.IsGridShown = true;
				this.AddGridElementInLayer(gridGraphics);
			}
		}

		/// <summary>
		/// With 0.5 units per pixel, 40 pixels become 20 units; GetPixelSizeX reverses this,
		/// turning 20 units back into 40 pixels.
		/// </summary>
		private double GetPhysicalSizeX(double pixelSizeX)
		{
			// multiply pixel size value (no matter whether zero, or one) by the unit
			return pixelSizeX * this.GetUnitValueX();
		}

		private double GetPhysicalSizeY(double pixelSizeY)
		{
			// multiply pixel size value (no matter whether zero, or one) by the unit
			return pixelSizeY * this.GetUnitValueY();
		}

		private double GetPixelSizeX(double physicalSizeX)
		{
			// divide physical size value by the unit in order to get the pixel value
			return physicalSizeX / this.GetUnitValueX();
		}

		private double GetPixelSizeY(double physicalSizeY)
		{
			// divide physical size value by the unit in order to get the pixel value
			return physicalSizeY / this.GetUnitValueY();
		}

		private double GetUnitValueX()
		{
			// Without scaling on this axis the factor is 1, so physical and pixel sizes coincide
			// whatever unit is selected.
			if (this.Overlay.View.Scaling == null || this.Overlay.View.Scaling[ImageDimension.X] == null)
			{
				return 1;
			}

			return GetUnitValue(this.Overlay.View.Scaling[ImageDimension.X], this.SelectedUnit);
		}

		private double GetUnitValueY()
		{
			if (this.Overlay.View.Scaling == null || this.Overlay.View.Scaling[ImageDimension.Y] == null)
			{
				return 1;
			}

			return GetUnitValue(this.Overlay.View.Scaling[ImageDimension.Y], this.SelectedUnit);
		}

		private void UpdateGridWidthAndColumns()
		{
			if (this.GridElement != null)
			{
				// The element always stores cell sizes in pixels, so the width is converted before
				// being written.
				this.GridElement.GridWidth = this.GetPixelSizeX(this.GridWidth);
			}

			if (this.GridWidth != 0)
			{
				// Columns are derived from the width rather than set through Columns, whose
				// handler would rewrite the width again. Extent 1000 and width 300 give (int)(3.33
				// + 0.5) = 3. The property name is still announced and pushed to the element.
				this.columns = (int)(this.MaxGridWidth / this.GridWidth + 0.5);
				this.OnSelectionPropertyChanged("Columns");
			}
		}

		private void UpdateGridHeightAndRows()
		{
			if (this.GridElement != null)
			{
				this.GridElement.GridHeight = this.GetPixelSizeY(this.GridHeight);
			}

			if (this.GridHeight != 0)
			{
				// Same derivation for rows: extent 800 and height 120 give (int)(6.67 + 0.5) = 7.
				this.rows = (int)(this.MaxGridHeight / this.GridHeight + 0.5);
				this.OnSelectionPropertyChanged("Rows");
			}
		}

		private void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a scaling change matters. It reloads unit names, recomputes limits and cell
			// sizes, and resizes an existing element's frame to the current image.
			if (e.PropertyName == "Scaling")
			{
				this.InitializeUnit();
				this.InitializeGrid();
				if (this.GridElement != null && this.Overlay.View.CurrentImageAccessor != null)
				{
					this.gridElement.FrameSize = new Size(this.Overlay.View.CurrentImageAccessor.Bounds.SizeX, this.Overlay.View.CurrentImageAccessor.Bounds.SizeY);
				}
			}
		}

		private void OnSelectionPropertyChanged(string propertyName)
		{
			// A null or empty name is ignored. Otherwise the element is updated before listeners
			// are told.
			if (!string.IsNullOrEmpty(propertyName))
			{
				this.UpdateGridElementProperty(propertyName);
				this.OnPropertyChanged(propertyName);
			}
		}

		private void OnGridWidthChanged()
		{
			this.UpdateGridWidthAndColumns();

			if (this.IsSynchronized)
			{
				// Synchronized: the height field takes the width directly, so OnGridHeightChanged
				// doesn't run and can't bounce back. Rows are derived from the shared size, and
				// GridHeight is announced.
				this.gridHeight = this.gridWidth;
				if (this.GridElement != null)
				{
					// Both element sides get the X-axis conversion of the shared size.
					this.GridElement.GridWidth = this.GridElement.GridHeight = this.GetPixelSizeX(this.GridHeight);
				}

				if (this.GridHeight != 0)
				{
					this.rows = (int)(this.MaxGridHeight / this.GridHeight + 0.5);
					this.OnSelectionPropertyChanged("Rows");
				}

				this.OnPropertyChanged("GridHeight");
			}

			this.ComputeMaxCirclesCount();
		}

		private void OnGridHeightChanged()
		{
			this.UpdateGridHeightAndRows();

			if (this.IsSynchronized)
			{
				// Mirror of the width case: the width field takes the height, columns are derived
				// from it, and GridWidth is announced.
				this.gridWidth = this.gridHeight;
				if (this.GridElement != null)
				{
					this.GridElement.GridWidth = this.GridElement.GridHeight = this.GetPixelSizeX(this.GridWidth);
				}

				if (this.GridWidth != 0)
				{
					this.columns = (int)(this.MaxGridWidth / this.GridWidth + 0.5);
					this.OnSelectionPropertyChanged("Columns");
				}

				this.OnPropertyChanged("GridWidth");
			}

			this.ComputeMaxCirclesCount();
		}

		private void OnRowsChanged()
		{
			// Zero rows mean one cell spanning the whole extent. The height handler then turns the
			// count into 1.
			if (this.Rows == 0)
			{
				this.GridHeight = this.MaxGridHeight;
				return;
			}

			this.GridHeight = this.MaxGridHeight / this.Rows;
		}

		private void OnColumnsChanged()
		{
			// Zero columns mean one cell spanning the whole width, and the width handler then
			// turns the count into 1.
			if (this.Columns == 0)
			{
				this.GridWidth = this.MaxGridWidth;
				return;
			}

			this.GridWidth = this.MaxGridWidth / this.Columns;
		}

		private void OnUsePixelUnitChanged()
		{
			// Names are refreshed before the limits are recomputed.
			this.UpdateScaleUnitNames();
			this.InitializeGrid();
		}

		private void OnSelectedUnitChanged()
		{
			// A new unit changes every physical extent, so limits and cell sizes are recomputed
			// from the image bounds.
			this.InitializeGrid();
		}
		#endregion
	}
}
