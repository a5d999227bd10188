/*
 * Holds the settings and point data of one line series and turns the points into WPF geometries
 * for the line, the markers, the selection handles and the filled area under the line. Each
 * Get...Geometry method returns its cache field when that field is non-null and otherwise rebuilds
 * it. ClearGeometries nulls every cache, and many appearance setters and every property change of
 * a hooked item call it, so the next request recomputes. The GetXY... methods place points from
 * each item's ItemPoint against the stored xAxis and can thin them to whole-pixel columns. The
 * other Get methods place points by item index on axes the caller passes in, and can average
 * groups of items. Several builders also write cache fields they do not return, so the order of
 * calls decides what a later call receives; the remaining members copy, load, save and set these
 * settings by name.
 */
namespace Zenlelio.Micro.Data
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    using Zenlelio.Micro.Algorithm;
    using Zenlelio.Micro.Graphics;
    using Utilities = Zenlelio.Micro.Utilities;

    /// <summary>
    /// Line-specific plot settings. The constructor sets CatPlotType to Line. The geometry caches
    /// declared below stay valid only until ClearGeometries runs.
    /// </summary>
    public class LinePlotSettings : PlotSettings
    {
        /// <summary>
        /// Decides between Bezier smoothing and straight segments in BuildStreamGeometry and in
        /// both fill builders. Any value other than Bezier is drawn with straight segments.
        /// </summary>
        private Zenlelio.Micro.Graphics.LineInterpolationStyle lineInterpolationStyle;

        private bool showCaption = true;
        private Zenlelio.Micro.Graphics.LineDrawStyle lineStyle = Graphics.LineDrawStyle.Solid;
        private double strokeThickness = 1;
        private SourceForValuesType sourceForValuesStDev;
        private SourceForValuesType sourceForValuesErrBars;
        /// <summary>
        /// Bar settings for standard deviation and error bars. They are stored, copied, saved and
        /// loaded here, but no geometry builder in this class reads them, so their setters leave
        /// the caches alone.
        /// </summary>
        private double stdDevValue = 100;
        private double errorBarsValue = 100;

        /// <summary>
        /// The bar colours start as white here, whereas LoadFromXmlCore falls back to yellow when a
        /// saved colour is missing.
        /// </summary>
        private Brush stdDevLineColor = Brushes.White;
        private Brush stdErrLineColor = Brushes.White;
        private double stdDevStrokeThickness = 1;
        private double stdErrStrokeThickness = 1;
        private bool stdDevBarsWithCaps = true;
        private bool stdErrBarsWithCaps = true;

        /// <summary>
        /// Choice lists for the three stroke thicknesses. Only getters are exposed, so each
        /// collection instance stays the same for the object's lifetime. Picking an entry through
        /// the matching ...ListItem property writes that entry's value into the thickness.
        /// </summary>
        private MetadataListItemCollection strokeThicknessListItems = new MetadataListItemCollection();
        private MetadataListItem strokeThicknessListItem;

        private MetadataListItemCollection stdDevStrokeThicknessListItems = new MetadataListItemCollection();
        private MetadataListItem stdDevStrokeThicknessListItem;

        private MetadataListItemCollection stdErrStrokeThicknessListItems = new MetadataListItemCollection();
        private MetadataListItem stdErrStrokeThicknessListItem;

        // marker settings
        private int errorBarsTabChanged;
        /// <summary>
        /// Marker settings read by CreateMarkerGeometry and the shape helpers. showMarker switches
        /// the shapes off, selectedMarkTypeForm picks the shape, and markTypeSize is the full
        /// marker width, used only when showMarkerType is true.
        /// </summary>
        private bool showMarker = true;
        private int markTypeSize = 4;
        private bool showMarkerType = false;
        private int selectedMarkTypeForm = 0;
        /// <summary>
        /// The series points. The collection and each item in it are hooked to handlers so that
        /// item property changes clear the caches. The constructor, the Items setter,
        /// Items_CollectionChanged and Dispose keep that hookup consistent.
        /// </summary>
        private ObservableCollection<LineItem> items = new ObservableCollection<LineItem>();

        // Auxiliary fields for drawing definition
        private Geometry linesGeometry = null;
        /// <summary>
        /// Cache fields; null means "not built yet", so a builder whose result is null recomputes
        /// on every call. handlesRectanglesGeometry is also filled as a by-product of the marker
        /// and lines-and-markers builders. linesGeometry is shared by GetXYLinesGeometry,
        /// GetXYLinesStreamGeometry and GetLinesGeometry, so whichever of them runs first after a
        /// clear decides what the others return.
        /// </summary>
        private Geometry markersGeometry = null;
        private Geometry linesAndMarkersGeometry = null;
        private Geometry handlesRectanglesGeometry = null;
        private Geometry handlesPointsGeometry = null;

        // fill lines
        private Geometry fillLinesGeometry = null;
        /// <summary>
        /// No fill builder in this class reads this style, yet changing it still clears every
        /// cache. The fillLinesGeometry field above caches the closed area under the line.
        /// </summary>
        private Zenlelio.Micro.Graphics.FillStyle lineFillStyle = Graphics.FillStyle.None;

        /// <summary>
        /// Persistent path objects for GetXYLinesAndMarkersGeometry, which clears and refills the
        /// same pf and myPathGeometry on each rebuild and appends myPathGeometry to its new marker
        /// group. The constructor makes pls stroked and pf unfilled, so that path draws as an open
        /// line. GetXYLinesStreamGeometry replaces pls with a new segment, which the
        /// PolyLineSegment property then exposes.
        /// </summary>
        private PathFigure pf = new PathFigure();
        private PathGeometry myPathGeometry = new PathGeometry();        
        private PolyLineSegment pls = new PolyLineSegment();

        /// <summary>
        /// Set by Dispose(bool), so the managed cleanup there runs only once.
        /// </summary>
        private bool disposed;
        

        #region [CTORs & DTOR]

        /// <summary>
        /// Its StartPoint and EndPoint bound the visible X range used by the GetXY... builders and
        /// by the binary searches over Items.
        /// </summary>
        private XYAbscissaAxis xAxis = new XYAbscissaAxis(Data.ChartType.PhysiologyLine);
        /// <summary>
        /// Hooks the initial empty collection, so items added later are hooked through
        /// Items_CollectionChanged. ClearGeometries only confirms that every cache starts out null.
        /// </summary>
        public LinePlotSettings()
        {
            CatPlotType = CategoryPlotType.Line;
            items.CollectionChanged += Items_CollectionChanged;
            ClearGeometries();
            pls.IsStroked = true;
            pf.IsFilled = false;
        }

        #endregion [CTORs & DTOR]

        #region [Properties]

        public ObservableCollection<LineItem> Items
        {
            get { return items; }
            // The old collection and its items are unhooked before the swap, and the caches are
            // cleared because they describe the old points. A null value leaves nothing hooked;
            // with Items null, every Get method returns its now-null cache.
            set
            {
                if (this.items != value)
                {
                    if (this.items != null)
                    {
                        this.items.CollectionChanged -= Items_CollectionChanged;
                        foreach (LineItem item in this.items)
                        {
                            item.PropertyChanged -= Item_PropertyChanged;
                        }
                    }
                    this.items = value;
                    this.ClearGeometries();
                    this.OnPropertyChanged("Items");
                }
                // This block runs even when the same collection is assigned again. Each
                // subscription is removed before it is added, so repeated assignment leaves
                // exactly one handler per item and one on the collection.
                if (items != null)
                {
                    items.CollectionChanged -= Items_CollectionChanged;
                    foreach (LineItem item in items)
                    {
                        item.PropertyChanged -= Item_PropertyChanged;
                        item.PropertyChanged += Item_PropertyChanged;
                    }
                    items.CollectionChanged += Items_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Equal values are ignored, so neither the caches nor listeners are touched when nothing
        /// changes. No geometry builder in this class reads the thickness, but a real change still
        /// clears every cache before notifying.
        /// </summary>
        public double StrokeThickness
        {
            get { return this.strokeThickness; }
            set
            {
                if (this.strokeThickness != value)
                {
                    this.strokeThickness = value;
                    this.ClearGeometries();
                    this.OnPropertyChanged("StrokeThickness");
                }
            }
        }

        /// <summary>
        /// Same pattern as StrokeThickness, but for the standard-deviation bars: a real change
        /// clears all caches and then notifies.
        /// </summary>
        public double StDevStrokeThickness
        {
            get { return this.stdDevStrokeThickness; }
            set
            {
                if (this.stdDevStrokeThickness != value)
                {
                    this.stdDevStrokeThickness = value;
                    this.ClearGeometries();
                    this.OnPropertyChanged("StDevStrokeThickness");
                }
            }
        }

        public double StErrStrokeThickness
        {
            get { return this.stdErrStrokeThickness; }
            set
            {
                if (this.stdErrStrokeThickness != value)
                {
                    this.stdErrStrokeThickness = value;
                    this.ClearGeometries();
                    this.OnPropertyChanged("StErrStrokeThickness");
                }
            }
        }

        /// <summary>
        /// Unlike the thickness setters, this setter and the bar-value, colour and caps setters
        /// that follow only notify. The cached geometries stay as they are, because none of them
        /// depend on these values.
        /// </summary>
        public SourceForValuesType SourceForValuesStDev
        {
            get { return this.sourceForValuesStDev; }
            set
            {
                if (this.sourceForValuesStDev != value)
                {
                    this.sourceForValuesStDev = value;
                    this.OnPropertyChanged("SourceForValuesStDev");
                }
            }
        }

        public SourceForValuesType SourceForValuesErrBars
        {
            get { return this.sourceForValuesErrBars; }
            set
            {
                if (this.sourceForValuesErrBars != value)
                {
                    this.sourceForValuesErrBars = value;
                    this.OnPropertyChanged("SourceForValuesErrBars");
                }
            }
        }

        public double StDevValue
        {
            get { return this.stdDevValue; }
            set
            {
                if (this.stdDevValue != value)
                {
                    this.stdDevValue = value;
                    this.OnPropertyChanged("StDevValue");
                }
            }
        }

        public double ErrorBarsValue
        {
            get { return this.errorBarsValue; }
            set
            {
                if (this.errorBarsValue != value)
                {
                    this.errorBarsValue = value;
                    this.OnPropertyChanged("ErrorBarsValue");
                }
            }
        }

        /// <summary>
        /// Stores the brush reference as given, so direct assignment shares the caller's brush
        /// object. SetPropertyCore clones the brush before it reaches this setter.
        /// </summary>
        public Brush StDevLineColor
        {
            get { return this.stdDevLineColor; }
            set
            {
                if (this.stdDevLineColor != value)
                {
                    this.stdDevLineColor = value;
                    this.OnPropertyChanged("StDevLineColor");
                }
            }
        }

        public Brush StErrLineColor
        {
            get { return this.stdErrLineColor; }
            set
            {
                if (this.stdErrLineColor != value)
                {
                    this.stdErrLineColor = value;
                    this.OnPropertyChanged("StErrLineColor");
                }
            }
        }

        public bool StDevBarsWithCaps
        {
            get { return this.stdDevBarsWithCaps; }
            set
            {
                if (this.stdDevBarsWithCaps != value)
                {
                    this.stdDevBarsWithCaps = value;
                    this.OnPropertyChanged("StDevBarsWithCaps");
                }
            }
        }

        public bool StErrBarsWithCaps
        {
            get { return this.stdErrBarsWithCaps; }
            set
            {
                if (this.stdErrBarsWithCaps != value)
                {
                    this.stdErrBarsWithCaps = value;
                    this.OnPropertyChanged("StErrBarsWithCaps");
                }
            }
        }
        
        /// <summary>
        /// An integer state that is only stored, copied and persisted here. Nothing in this class
        /// interprets its value.
        /// </summary>
        public int ErrorBarsTabChanged
        {
            get { return this.errorBarsTabChanged; }
            set
            {
                if (this.errorBarsTabChanged != value)
                {
                    this.errorBarsTabChanged = value;
                    this.OnPropertyChanged("ErrorBarsTabChanged");
                }
            }
        }

        public MetadataListItemCollection StrokeThicknessListItems
        {
            get { return this.strokeThicknessListItems; }
        }

        /// <summary>
        /// A null item is ignored entirely and leaves the previous selection in place. A non-null
        /// item with a null Value is stored without touching the thickness. Otherwise Value must be
        /// a boxed double, because the unboxing cast throws for other boxed types such as an int.
        /// The thickness is set through its property, so the caches clear and both properties
        /// notify.
        /// </summary>
        public MetadataListItem StrokeThicknessListItem
        {
            get { return this.strokeThicknessListItem; }
            set
            {
                if (value != null)
                {
                    if (value.Value != null)
                    {
                        this.StrokeThickness = (double)value.Value;
                    }
                    this.strokeThicknessListItem = value;
                    this.OnPropertyChanged("StrokeThicknessListItem");
                }
            }
        }

        public MetadataListItemCollection StDevStrokeThicknessListItems
        {
            get { return this.stdDevStrokeThicknessListItems; }
        }

        /// <summary>
        /// Same rules as StrokeThicknessListItem; the selected entry's double value goes to
        /// StDevStrokeThickness.
        /// </summary>
        public MetadataListItem StDevStrokeThicknessListItem
        {
            get { return this.stdDevStrokeThicknessListItem; }
            set
            {
                if (value != null)
                {
                    if (value.Value != null)
                    {
                        this.StDevStrokeThickness = (double)value.Value;
                    }
                    this.stdDevStrokeThicknessListItem = value;
                    this.OnPropertyChanged("StDevStrokeThicknessListItem");
                }
            }
        }
        
        public MetadataListItemCollection StErrStrokeThicknessListItems
        {
            get { return this.stdErrStrokeThicknessListItems; }
        }

        /// <summary>
        /// Same rules as StrokeThicknessListItem; the selected entry's double value goes to
        /// StErrStrokeThickness.
        /// </summary>
        public MetadataListItem StErrStrokeThicknessListItem
        {
            get { return this.stdErrStrokeThicknessListItem; }
            set
            {
                if (value != null)
                {
                    if (value.Value != null)
                    {
                        this.StErrStrokeThickness = (double)value.Value;
                    }
                    this.stdErrStrokeThicknessListItem = value;
                    this.OnPropertyChanged("StErrStrokeThicknessListItem");
                }
            }
        }
        
        /// <summary>
        /// Full marker width in pixels, used only when showMarkerType is true. The shape helpers
        /// halve it, so a size of 5 gives a half-size of 2.5.
        /// </summary>
        public int MarkTypeSize
        {
            get { return this.markTypeSize; }
            set
            {
                if (this.markTypeSize != value)
                {
                    this.markTypeSize = value;
                    this.ClearGeometries();
                    this.OnPropertyChanged("MarkTypeSize");
                }
            }
        }
        
        /// <summary>
        /// Turning markers off makes CreateMarkerGeometry return a zero-radius ellipse instead of a
        /// shape. Marker groups and corner handles are therefore still produced, collapsed onto the
        /// points.
        /// </summary>
        public bool ShowMarker
        {
            get { return this.showMarker; }
            set
            {
                if (this.showMarker != value)
                {
                    this.showMarker = value;
                    this.ClearGeometries();
                    this.OnPropertyChanged("ShowMarker");
                }
            }
        }

        /// <summary>
        /// When false, every marker uses a fixed half-size of 2 (4 pixels across) and MarkTypeSize
        /// is ignored.
        /// </summary>
        public bool ShowMarkerType
        {
            get { return this.showMarkerType; }
            set 
            {
                if (this.showMarkerType != value)
                {
                    this.showMarkerType = value;
                    this.ClearGeometries();
                    this.OnPropertyChanged("ShowMarkerType");
                }
            }
        }

        /// <summary>
        /// Only stored, copied and persisted in this class, yet a change still clears every cache.
        /// </summary>
        public bool ShowCaption
        {
            get { return this.showCaption; }
            set
            {
                if (this.showCaption != value)
                {
                    this.showCaption = value;
                    this.ClearGeometries();
                    this.OnPropertyChanged("ShowCaption");
                }
            }
        }

        public LineDrawStyle LineStyle
        {
            get { return this.lineStyle; }
            set
            {
                if (this.lineStyle != value)
                {
                    this.lineStyle = value;
                    this.ClearGeometries();
                    this.OnPropertyChanged("LineStyle");
                }
            }
        }


        /// <summary>
        /// Gets or sets the type of the line segment used to connect the points.
        /// </summary>
        public LineInterpolationStyle LineInterpolationStyle
        {
            get { return lineInterpolationStyle; }
            set
            {
                if (lineInterpolationStyle != value)
                {
                    // Clearing is needed because BuildStreamGeometry and both fill builders choose
                    // between Bezier and straight segments from this field, and cached results
                    // would otherwise keep the old form.
                    lineInterpolationStyle = value;
                    ClearGeometries();
                    OnPropertyChanged("LineInterpolationStyle");
                }
            }
        }


        /// <summary>
        /// Shape index read by CreateMarkerGeometry: 0 is a square, 1 a circle, 2 a diagonal cross,
        /// 3 an upright cross and 4 a diamond. Any other value draws a circle.
        /// </summary>
        public int SelectedMarkTypeForm
        {
            get { return this.selectedMarkTypeForm; }
            set
            {
                if (this.selectedMarkTypeForm != value)
                {
                    this.selectedMarkTypeForm = value;
                    this.ClearGeometries();
                    this.OnPropertyChanged("SelectedMarkTypeForm");
                }
            }
        }

        public Graphics.FillStyle LineFillStyle
        {
            get { return this.lineFillStyle; }
            set
            {
                if (this.lineFillStyle != value)
                {
                    this.lineFillStyle = value;
                    this.ClearGeometries();
                    this.OnPropertyChanged("LineFillStyle");
                }
            }
        }

        /// <summary>
        /// Replacing the axis neither clears the caches nor notifies. Geometries already built
        /// against the previous axis therefore stay cached until something else clears them.
        /// </summary>
        public XYAbscissaAxis XAxis
        {
            get { return xAxis; }
            set
            {
                if (this.xAxis != value)
                {
                    this.xAxis = value;
                }
            }
        }


        /// <summary>
        /// Exposes the current segment object. After GetXYLinesStreamGeometry it holds that call's
        /// thinned points; otherwise it is the segment GetXYLinesAndMarkersGeometry places inside
        /// pf.
        /// </summary>
        public PolyLineSegment PolyLineSegment
        {
            get { return this.pls; }
        }
        #endregion

        #region [Methods]

		/// <summary>
		/// Widens both outlines with a 1-pixel pen so that thin lines get an area, intersects those
		/// areas, and flattens the result into polygons. Each separate overlap region becomes one
		/// figure, and the centre of that figure's bounding box is returned. Two lines crossing
		/// once therefore give one small region and one point. Neither argument may be null,
		/// because the widening is called on each of them.
		/// </summary>
		public static Point[] GetIntersectionPoints(Geometry g1, Geometry g2)
		{
			Geometry g1w = g1.GetWidenedPathGeometry(new Pen(Brushes.Black, 1.0));
			Geometry g2w = g2.GetWidenedPathGeometry(new Pen(Brushes.Black, 1.0));
            CombinedGeometry cg = new CombinedGeometry(GeometryCombineMode.Intersect, g1w, g2w);
			PathGeometry pg = cg.GetFlattenedPathGeometry();
			Point[] pointArr = new Point[pg.Figures.Count];
			for (int i = 0; i < pg.Figures.Count; i++)
			{
				Rect r = new PathGeometry(new PathFigure[] { pg.Figures[i] }).Bounds;
				pointArr[i] = new Point(r.Left + r.Width / 2, r.Top + r.Height / 2);
			}
			return pointArr;
		}

        /// <summary>
        /// Absolute comparison with a tolerance of 1e-06. For example, 0.3 and 0.1 + 0.2 compare
        /// equal, while 1 and 1.000002 do not.
        /// </summary>
        public static bool IsEqualTo(double a, double b)
        {
            return IsEqualTo(a, b, 1e-06);
        }

        /// <summary>
        /// The difference must be strictly below margin, so a difference exactly equal to it counts
        /// as unequal. The tolerance does not scale with magnitude, so for very large values only
        /// nearly identical doubles match.
        /// </summary>
        public static bool IsEqualTo(double a, double b, double margin)
        {
            return Math.Abs(a - b) < margin;
        }

		/// <summary>
		/// All four edges are inclusive. For a rectangle from (0,0) to (10,10), the point (10,5)
		/// counts as inside. Top is the smaller Y here because WPF's Y axis grows downward.
		/// </summary>
		public static bool IsInsideOrOnRectangle(Rect rectangle, Point point)
		{
			if (rectangle.Top <= point.Y &&
				rectangle.Bottom >= point.Y &&
				rectangle.Left <= point.X &&
				rectangle.Right >= point.X)
				return true;

			return false;
		}

		/// <summary>
		/// Builds four corner handles around each kept point's marker shape and caches the group in
		/// handlesRectanglesGeometry. GetXYMarkersGeometry and GetXYLinesAndMarkersGeometry also
		/// write that field, so if either ran first, its group is returned unchanged. Returns null
		/// when Items is null or no item has both values.
		/// </summary>
		public Geometry GetXYHandlesGeometryForForm(bool optimize)
        {
            #region OLD

            if (this.handlesRectanglesGeometry != null)
                return this.handlesRectanglesGeometry;

            this.handlesRectanglesGeometry = null;

            // If there are no Items, don't do anything.
            if (this.Items == null)
                return this.handlesRectanglesGeometry;
            
            int arraySize = 0;
            int itemXValue = 0;
            double itemYValue = 0;
            int lastIndex = 0;
            int lastIndex1 = 0;

            PointCollection ptCollection = new PointCollection(Items.Count);
            GeometryGroup myGeometryGroup = null;
            bool overXAxisMaxCrossed = false;

            // IF the value is NULL or DBNull, don't draw it.
            for (int i = 0; i < Items.Count; i++)
            {
                // An item whose X or Y value is null or DBNull is skipped entirely. It gets no
                // handle and takes no slot in ptCollection, so the column merging below only sees
                // valid items.
                if (Items[i].ItemValueY != null && Items[i].ItemValueY.GetType() != typeof(DBNull))
                {
                    if (Items[i].ItemValueX != null && Items[i].ItemValueX.GetType() != typeof(DBNull))
                    {
                        Point pt = Items[i].ItemPoint;

                        // With optimize, points are thinned against xAxis and collapsed into
                        // whole-pixel columns. Without it, every valid item gets a handle at its
                        // exact ItemPoint.
                        if (optimize == true)
                        {
                            // WPD-5838: The following was changed from xAxis.MinPt to xAxis.StartPoint.

                            // If the item value of the X-axis lies before the X axis origin, and
                            // if there is an item after this, and 
                            // if the item value of the thereafter item also lies before the X axis origin...
                            if (pt.X < xAxis.StartPoint.X && (i + 1 < Items.Count))
                            {
                                // An item left of the axis start is dropped only when the next
                                // item is also left of it. The last item before the start
                                // survives, so the segment entering the visible range can still be
                                // drawn. Example with a start of 50 and items at 30, 40 and 60: 30
                                // is dropped, 40 and 60 are kept.
                                Point tmpPt = Items[i + 1].ItemPoint;

                                if (tmpPt.X < xAxis.StartPoint.X) // ...then skip the item and perform the next checklist instead
                                    continue;
                            }

                            // If the item value lies beyond the X axis end point...
                            if (pt.X > xAxis.EndPoint.X)
                            {
                                // The first item beyond EndPoint is kept so the line can leave the
                                // view, and the loop stops at the second such item. With an end of
                                // 100 and items at 98, 102 and 105, the item at 102 is kept and
                                // the loop breaks at 105.
                                if (overXAxisMaxCrossed)
                                    break;

                                overXAxisMaxCrossed = true;
                            }

                            // X is truncated to a whole pixel column, so 10.2, 10.7 and 10.9 all
                            // fall into column 10.
                            itemXValue = (int)pt.X;
                            itemYValue = pt.Y;
                            lastIndex1 = arraySize - 2; // two points before - favours fill

                            // When the entry two back is in the same column, the last two entries
                            // are rewritten in place with that column's X and pushed toward the
                            // lowest and highest Y, instead of adding a point. The merged item
                            // gets no handle of its own, so a column carries at most the handles
                            // of its first two kept items.
                            if (arraySize > 1 && (int)ptCollection[lastIndex1].X == itemXValue)
                            {
                                lastIndex = arraySize - 1;

                                // We are sure, that array size is greater or equal than two, when we reach this condition, 
                                // so we can use the "faster" modifier code
                                ptCollection[lastIndex1] = new Point(itemXValue, Math.Min(ptCollection[lastIndex1].Y, Items[lastIndex].ItemPoint.Y));
                                ptCollection[lastIndex] = new Point(itemXValue, Math.Max(ptCollection[lastIndex1].Y, Items[lastIndex].ItemPoint.Y));


                                ptCollection[lastIndex1] = new Point(itemXValue, Math.Min(ptCollection[lastIndex1].Y, itemYValue));
                                ptCollection[lastIndex] = new Point(itemXValue, Math.Max(ptCollection[lastIndex].Y, itemYValue));

                                continue;
                            }

                            ptCollection.Add(new Point(itemXValue, itemYValue));

                            // The point is read back from the collection, so the handle sits at
                            // the truncated column X rather than at the exact X.
                            pt = ptCollection[arraySize];

                            arraySize++;
                        }

                        // CreateMarkerGeometry never returns null. With markers off, its zero-size
                        // ellipse yields four handles stacked on the point.
                        Geometry newMarkerGeomerty = this.CreateMarkerGeometry(pt);
                        if (newMarkerGeomerty != null)
                        {
                            // Four circles of radius 2 at the corners of the marker bounds. For a
                            // default square marker centred at (10,20), whose bounds are 4 by 4,
                            // the circles sit at (8,18), (12,18), (12,22) and (8,22).
                            Geometry newMarkerHandle = CreateHandleRectangleGeometry(newMarkerGeomerty.Bounds, 2);
                            if (newMarkerHandle != null)
                            {
                                // The group is created lazily, so the result stays null when no
                                // item produced a handle.
                                if (myGeometryGroup == null)
                                {
                                    myGeometryGroup = new GeometryGroup();
                                }

                                myGeometryGroup.Children.Add(newMarkerHandle);
                            }
                        }
                    
                    }
                }
            }

            // A null result is stored too. Because the cache test at the top checks for non-null,
            // a null result is simply rebuilt on the next call.
            this.handlesRectanglesGeometry = myGeometryGroup;

            return this.handlesRectanglesGeometry;

            #endregion
        }

        /// <summary>
        /// Same item walk, filtering and column thinning as GetXYHandlesGeometryForForm, but each
        /// kept point gets a single circle of radius 2 centred on it, whatever the marker shape or
        /// visibility. The result is cached in handlesPointsGeometry, which only the two
        /// ...ForPoint builders write.
        /// </summary>
        public Geometry GetXYHandlesGeometryForPoint(bool optimize)
        {
            if (this.handlesPointsGeometry != null)
                return this.handlesPointsGeometry;

            this.handlesPointsGeometry = null;

            // If there are no Items, don't do anything.
            if (this.Items == null)
                return this.handlesPointsGeometry;
      
            int arraySize = 0;
            int itemXValue = 0;
            double itemYValue = 0;
            int lastIndex = 0;
            int lastIndex1 = 0;

            PointCollection ptCollection = new PointCollection(Items.Count);
            GeometryGroup myGeometryGroup = null;
            bool overXAxisMaxCrossed = false;

            // IF the value is NULL or DBNull, don't draw it.
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].ItemValueY != null && Items[i].ItemValueY.GetType() != typeof(DBNull))
                {
                    if (Items[i].ItemValueX != null && Items[i].ItemValueX.GetType() != typeof(DBNull))
                    {
                        Point pt = Items[i].ItemPoint;

                        if (optimize == true)
                        {
                            // WPD-5838: The following was changed from xAxis.MinPt to xAxis.StartPoint.

                            // If the item value of the X-axis lies before the X axis origin, and
                            // if there is an item after this, and 
                            // if the item value of the thereafter item also lies before the X axis origin...
                            if (pt.X < xAxis.StartPoint.X && (i + 1 < Items.Count))
                            {
                                Point tmpPt = Items[i + 1].ItemPoint;

                                if (tmpPt.X < xAxis.StartPoint.X) // ...then skip the item and perform the next checklist instead
                                    continue;
                            }

                            // If the item value lies beyond the X axis end point...
                            if (pt.X > xAxis.EndPoint.X)
                            {
                                if (overXAxisMaxCrossed)
                                    break;

                                overXAxisMaxCrossed = true;
                            }

                            itemXValue = (int)pt.X;
                            itemYValue = pt.Y;
                            lastIndex1 = arraySize - 2; // two points before - favours fill

                            // As in the form variant, merged items get no handle, so each pixel
                            // column holds at most two point handles.
                            if (arraySize > 1 && (int)ptCollection[lastIndex1].X == itemXValue)
                            {
                                lastIndex = arraySize - 1;

                                // We are sure, that array size is greater or equal than two, when we reach this condition, 
                                // so we can use the "faster" modifier code
                                ptCollection[lastIndex1] = new Point(itemXValue, Math.Min(ptCollection[lastIndex1].Y, Items[lastIndex].ItemPoint.Y));
                                ptCollection[lastIndex] = new Point(itemXValue, Math.Max(ptCollection[lastIndex1].Y, Items[lastIndex].ItemPoint.Y));


                                ptCollection[lastIndex1] = new Point(itemXValue, Math.Min(ptCollection[lastIndex1].Y, itemYValue));
                                ptCollection[lastIndex] = new Point(itemXValue, Math.Max(ptCollection[lastIndex].Y, itemYValue));

                                continue;
                            }

                            ptCollection.Add(new Point(itemXValue, itemYValue));

                            pt = ptCollection[arraySize];
                            arraySize++;
                        }

                        // The point handle does not depend on marker settings, so it appears even
                        // when showMarker is false.
                        Geometry newPointHandle = CreateHandlePointGeometry(pt, 2);
                        if (newPointHandle != null)
                        {
                            if (myGeometryGroup == null)
                            {
                                myGeometryGroup = new GeometryGroup();
                            }

                            myGeometryGroup.Children.Add(newPointHandle);
                        }
                    
                    }
                }
            }

            this.handlesPointsGeometry = myGeometryGroup;

            return this.handlesPointsGeometry;
        }

        /// <summary>
        /// Builds one marker shape per kept point, with the same filtering and column thinning as
        /// the XY handle builders, and caches the group in markersGeometry. When doHandleDrawing is
        /// false, it also builds corner handles and overwrites handlesRectanglesGeometry. When it
        /// is true, null is stored there, so a later GetXYHandlesGeometryForForm call rebuilds the
        /// handles.
        /// </summary>
        public Geometry GetXYMarkersGeometry(bool optimize, bool doHandleDrawing)
        {
            #region OLD

            if (this.markersGeometry != null)
                return this.markersGeometry;

            this.markersGeometry = null;

            // If there are no Items, don't do anything.
            if (this.Items == null)
                return this.markersGeometry;

            int arraySize = 0;
            int itemXValue = 0;
            double itemYValue = 0;
            int lastIndex = 0;
            int lastIndex1 = 0;

            PointCollection ptCollection = new PointCollection(Items.Count);
            GeometryGroup myMarkersGeometryGroup = null;
            GeometryGroup myHandlesGeometryGroup = null;
            bool overXAxisMaxCrossed = false;

            // IF the value is NULL or DBNull, don't draw it.
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].ItemValueY != null && Items[i].ItemValueY.GetType() != typeof(DBNull))
                {
                    if (Items[i].ItemValueX != null && Items[i].ItemValueX.GetType() != typeof(DBNull))
                    {
                        Point pt = Items[i].ItemPoint;

                        if (optimize == true)
                        {
                            // WPD-5838: The following was changed from xAxis.MinPt to xAxis.StartPoint.

                            // If the item value of the X-axis lies before the X axis origin, and
                            // if there is an item after this, and 
                            // if the item value of the thereafter item also lies before the X axis origin...
                            if (pt.X < xAxis.StartPoint.X && (i + 1 < Items.Count))
                            {
                                Point tmpPt = Items[i + 1].ItemPoint;

                                if (tmpPt.X < xAxis.StartPoint.X) // ...then skip the item and perform the next checklist instead
                                    continue;
                            }

                            // If the item value lies beyond the X axis end point...
                            if (pt.X > xAxis.EndPoint.X)
                            {
                                if (overXAxisMaxCrossed)
                                    break;

                                overXAxisMaxCrossed = true;
                            }

                            itemXValue = (int)pt.X;
                            itemYValue = pt.Y;
                            lastIndex1 = arraySize - 2; // two points before - favours fill

                            if (arraySize > 1 && (int)ptCollection[lastIndex1].X == itemXValue)
                            {
                                lastIndex = arraySize - 1;

                                // We are sure, that array size is greater or equal than two, when we reach this condition, 
                                // so we can use the "faster" modifier code

                                // Modify the two last points in the (point) array
                                // First point X-value remains the same, bur the Y-value gets the minimum
                                ptCollection[lastIndex1] = new Point(itemXValue, Math.Min(ptCollection[lastIndex1].Y, Items[lastIndex].ItemPoint.Y));

                                // Second point X-value remains the same, bur the Y-value gets the maximum
                                ptCollection[lastIndex] = new Point(itemXValue, Math.Max(ptCollection[lastIndex1].Y, Items[lastIndex].ItemPoint.Y));


                                // First point X-value remains the same, bur the Y-value gets the minimum
                                ptCollection[lastIndex1] = new Point(itemXValue, Math.Min(ptCollection[lastIndex1].Y, itemYValue));

                                // Second point X-value remains the same, bur the Y-value gets the maximum
                                ptCollection[lastIndex] = new Point(itemXValue, Math.Max(ptCollection[lastIndex].Y, itemYValue));

                                continue;
                            }

                            ptCollection.Add(new Point(itemXValue, itemYValue));

                            pt = ptCollection[arraySize];
                            arraySize++;
                        }

                        // The marker group is created for the first kept point, before its shape
                        // is known, so any kept point makes the result non-null.
                        if (myMarkersGeometryGroup == null)
                        {
                            myMarkersGeometryGroup = new GeometryGroup();
                        }

                        Geometry newMarkerGeomerty = CreateMarkerGeometry(pt);

                        if (newMarkerGeomerty != null)
                        {
                            myMarkersGeometryGroup.Children.Add(newMarkerGeomerty);

                            // Handles are built only when doHandleDrawing is false. Each one is
                            // made from the bounds of the marker just added, so a handle always
                            // frames the shape it belongs to.
                            if (!doHandleDrawing)
                            {
                                // Create handles, only when needed...
                                Geometry newMarkerHandle = CreateHandleRectangleGeometry(newMarkerGeomerty.Bounds, 2);

                                if (newMarkerHandle != null)
                                {
                                    if (myHandlesGeometryGroup == null)
                                    {
                                        myHandlesGeometryGroup = new GeometryGroup();
                                    }

                                    myHandlesGeometryGroup.Children.Add(newMarkerHandle);
                                }
                            }
                        }
                    
                    }
                }
            }

            // Both caches are written together, so the handle result replaces whatever
            // GetXYHandlesGeometryForForm or another builder cached earlier, including with null.
            this.markersGeometry = myMarkersGeometryGroup;
            this.handlesRectanglesGeometry = myHandlesGeometryGroup;

            return this.markersGeometry;

            #endregion OLD
        }

		/// <summary>
		/// Binary search over Items, which must be ordered by ascending ItemPoint.X. When X[from]
		/// &lt;= value &lt; X[to], it keeps X[qFrom] at or below the value and X[qTo] above it, and
		/// returns qFrom once the two bounds are adjacent. Example with X = 0, 10, 20, 30, 40 and
		/// value 25: middle 2 moves qFrom to 2, then middle 3 moves qTo to 3, so 2 is returned.
		/// </summary>
		private int BinarySearchIndexMin(int from, int to, double searchForValue)
		{
			int qFrom = from;
			int qTo = to;

			//since this is an index, you can't binary search indefinitely.
			//this is the rough equivalent of "iterations".
			for (int i = from; i < to; i++)
			{
				// Integer midpoint, truncated downward for non-negative indices. With qFrom 2 and
				// qTo 4, the midpoint is 3.
				int middle = (qTo + qFrom) / 2;

				//look in lower half.
                if (searchForValue < Items[middle].ItemPoint.X)
					qTo = middle;
				else
					qFrom = middle; //look in upper half.

				//if all we have left are 2 items, then this is it
				//since to and from are inclusive.
				if (qTo == qFrom + 1)
					return qFrom;
			}

			// Reached when from equals to, or when the bounds never became adjacent within to -
			// from halvings. The loop counter only caps the number of halvings.
			return from;
		}

		/// <summary>
		/// Same search, but returns qTo, the first index whose X exceeds the value within the
		/// range. With the example above and value 25, it returns 3.
		/// </summary>
		private int BinarySearchIndexMax(int from, int to, double searchForValue)
		{
			int qFrom = from;
			int qTo = to;

			//since this is an index, you can't binary search indefinitely.
			//this is the rough equivalent of "iterations".
			for (int i = from; i < to; i++)
			{
				int middle = (qTo + qFrom) / 2;

				//look in lower half.
                if (searchForValue < Items[middle].ItemPoint.X)
					qTo = middle;
				else
					qFrom = middle; //look in upper half.

				//if all we have left are 2 items, then this is it
				//since to and from are inclusive.
				if (qTo == qFrom + 1)
					return qTo;
			}
			// With one item (from equal to to) or no items (to of -1), the loop does not run and
			// to is returned. With no items the caller therefore gets -1.
			return to;
		}

		/// <summary>
		/// Builds the polyline through the items as one frozen StreamGeometry cached in
		/// linesGeometry. Every item in the index range is used at its ItemPoint, without the null
		/// or DBNull check the marker builders apply. Points are collapsed into whole-pixel columns
		/// in two passes: the first counts the output points so the array can be sized exactly, the
		/// second fills it.
		/// </summary>
		public Geometry GetXYLinesGeometry()
        {
            if(this.linesGeometry != null)
                return this.linesGeometry;

            this.linesGeometry = null;

            // If there are no Items, don't do anything.
            if (this.Items == null)
                return this.linesGeometry;

            // measure running time of "GetXYLinesGeometry"
            Stopwatch vykoneniKonstuktorsw = new Stopwatch();
            Stopwatch sw1 = new Stopwatch();
            Stopwatch sw2 = new Stopwatch();
            Stopwatch sw3 = new Stopwatch();

            try
            {
                int arraySize = 0;
                int itemXValue = 0;
                double itemYValue = 0;
                int lastIndex = 0;
                int lastIndex1 = 0;

                vykoneniKonstuktorsw.Start();
                int from = 0;
                // With an empty list, to is -1, so both loops below are skipped and the array is
                // empty.
                int to = this.Items.Count - 1;

            	//get a range that ends slightly after the x axis end (inclusive)
                int qFrom = from;
                // Only the right side is trimmed: the range starts at item 0 and ends one item
                // past the first item beyond the axis end, clamped to the last index. With X = 0,
                // 10, 20, 30, 40 and an end of 25, the search gives 3 and qTo becomes 4.
                int qTo = Math.Min(this.Items.Count - 1, BinarySearchIndexMax(qFrom, to, xAxis.EndPoint.X) + 1);

                vykoneniKonstuktorsw.Stop();

                sw1.Start();

                // Loop through and count only the relevant ones (so we know ahead of time how much capacity to give).
                int lastItemXValue1 = -1;
                int lastItemXValue = -1;
                for (int i = qFrom; i <= qTo; i++)
                {
                    itemXValue = (int)Items[i].ItemPoint.X;

                    // This count must follow the same rule as the fill loop below: an item is
                    // merged, and not counted, when the entry two back is in the same column.
                    // lastItemXValue1 and lastItemXValue track the columns of the last two counted
                    // entries. If the two loops disagreed, pointArr would overflow or end with
                    // unused (0,0) points.
                    if (arraySize > 1 && lastItemXValue1 == itemXValue)
                    {
                        // this case will definitely reduce count.
                    }
                    else
                    {
                        lastItemXValue1 = lastItemXValue;
                        lastItemXValue = itemXValue;
                        arraySize++;
                    }
                }
                sw1.Stop();

                sw2.Start();

                // Sized by the counting pass; arraySize is then reused as the write position.
                Point[] pointArr = new Point[arraySize];
                arraySize = 0;
                Point pt;
                for (int i = qFrom; i <= qTo; i++)
                {
                    pt = Items[i].ItemPoint;
                    itemXValue = (int)pt.X;
                    itemYValue = pt.Y;
                    lastIndex1 = arraySize - 2; // two points before - favours fill
                    // Merge step. The entry two back takes the lowest Y of the pair and the new
                    // item, and the last entry rises to the new Y when that is higher. Example:
                    // items (10.2,5), (10.7,8) and (10.9,3) first store (10,5) and (10,8); the
                    // third item then lowers the first entry, leaving (10,3) and (10,8). Because
                    // Point is a struct stored directly in the array, its fields are changed in
                    // place.
                    if (arraySize > 1 && (int)pointArr[lastIndex1].X == itemXValue)
                    {
                        lastIndex = arraySize - 1;

                        if (pointArr[lastIndex].Y < pointArr[lastIndex1].Y)
                            pointArr[lastIndex1].Y = pointArr[lastIndex].Y;
                        if (itemYValue < pointArr[lastIndex1].Y)
                            pointArr[lastIndex1].Y = itemYValue;

                        if (pointArr[lastIndex1].Y > pointArr[lastIndex].Y)
                            pointArr[lastIndex].Y = pointArr[lastIndex1].Y;
                        if (itemYValue > pointArr[lastIndex].Y)
                            pointArr[lastIndex].Y = itemYValue;
                        continue;
                    }
                    else
                    {
                        // A new column starts with the truncated X and the exact Y.
                        pointArr[arraySize].X = itemXValue;
                        pointArr[arraySize].Y = itemYValue;
                        arraySize++;
                    }
                }
                sw2.Stop();

                sw3.Start();

                // Creation of StreamGeometry instead of "PointCollection >> pls.Points + sgeometry" ensures an efficient performance
                // => only the vital points are used
                StreamGeometry sgeometry = new StreamGeometry();

                // An empty range leaves the geometry empty. BuildStreamGeometry needs at least one
                // point, because it starts the figure at pointArr[0].
                if (pointArr.Length > 0)
                {
                    this.BuildStreamGeometry(pointArr, sgeometry, false);
                }

                // Freezing makes the cached geometry read-only and shareable across threads. Later
                // calls return this same instance until the cache is cleared.
                sgeometry.Freeze();
                this.linesGeometry = sgeometry;
                sw3.Stop();
            }
            catch (Exception ex)
            {
                // Any exception is written to the console and swallowed. linesGeometry is assigned
                // only after a successful build, so on failure the method returns null and tries
                // again on the next call.
                Console.WriteLine(ex);
            }

            return this.linesGeometry;
        }

        /// <summary>
        /// Writes one open figure into sgeometry, starting at pointArr[0]; leaving the using block
        /// closes the context and commits the figure. With Bezier, SmoothCurveFit supplies control
        /// points for the whole array. With straight lines, PolyLineTo receives every point
        /// including the start, so the first segment has zero length. isFilled only decides whether
        /// the open figure takes a fill.
        /// </summary>
        private void BuildStreamGeometry(Point[] pointArr, StreamGeometry sgeometry, bool isFilled)
        {
            using (StreamGeometryContext ctx = sgeometry.Open())
            {
                ctx.BeginFigure(pointArr[0], isFilled, false);
                switch (this.lineInterpolationStyle)
                {
                    case LineInterpolationStyle.Bezier:
                        ctx.PolyBezierTo(SmoothCurveFit.GetCurveControlPoints(pointArr), true, false);
                        break;
                    case LineInterpolationStyle.Line:
                    default:
                        ctx.PolyLineTo(pointArr, true, false);
                        break;
                }
            }
        }

        /// <summary>
        /// Variant of GetXYLinesGeometry that trims both ends of the index range and also stores
        /// the thinned points in a new pls. It shares the linesGeometry cache with
        /// GetXYLinesGeometry and GetLinesGeometry, so whichever of them ran first since the last
        /// clear supplies the result.
        /// </summary>
        public Geometry GetXYLinesStreamGeometry()
        {
            #region OLD

            if (this.linesGeometry != null)
                return this.linesGeometry;

            this.linesGeometry = null;

            // If there are no Items, don't do anything.
            if (this.Items == null)
                return this.linesGeometry;
            
            // measure running time of "GetXYLinesGeometry"
            Stopwatch sw = new Stopwatch();
            Stopwatch sw1 = new Stopwatch();
            Stopwatch sw2 = new Stopwatch();
            Stopwatch sw3 = new Stopwatch();

            try
            {
                int arraySize = 0;
                int itemXValue = 0;
                double itemYValue = 0;
                int lastIndex = 0;
                int lastIndex1 = 0;

                sw.Start();

                //if there are any points outside the x axis view, we can optimize it to speed up rendering.
                //get a range that has slightly more than x axis min and max (inclusive)
                int from = 0;
                int to = this.Items.Count - 1;
                // The range starts one item before the last item at or left of the axis start, and
                // ends one item past the first item beyond the end, both clamped to valid indices.
                // With X = 0, 10, 20, 30, 40, a start of 15 and an end of 25, the searches give 1
                // and 3, so items 0 through 4 are used.
                int qFrom = Math.Max(0, BinarySearchIndexMin(from, to, xAxis.StartPoint.X) - 1);
                int qTo = Math.Min(this.Items.Count - 1, BinarySearchIndexMax(qFrom, to, xAxis.EndPoint.X) + 1);

                sw.Stop();

                sw1.Start();

                // Loop through and count only the relevant ones (so we know ahead of time how much capacity to give).
                int lastItemXValue1 = -1;
                int lastItemXValue = -1;
                for (int i = qFrom; i <= qTo; i++)
                {
                    itemXValue = (int)Items[i].ItemPoint.X;
                    if (arraySize > 1 && lastItemXValue1 == itemXValue)
                    {
                        // this case will definitely reduce count.
                    }
                    else
                    {
                        lastItemXValue1 = lastItemXValue;                      
                        lastItemXValue = itemXValue;
                        arraySize++;
                    }
                }

                sw1.Stop();

                sw2.Start();

                // Create a Point array with the right size of elements
                Point[] pointArr = new Point[arraySize];

                arraySize = 0;
                Point pt;

                // Loop through and copy only the loop indices [qFrom..qTo]
                for (int i = qFrom; i <= qTo; i++)
                {
                    pt = Items[i].ItemPoint;
                    itemXValue = (int)pt.X;
                    itemYValue = pt.Y;
                    lastIndex1 = arraySize - 2; // two points before - favours fill
                    if (arraySize > 1 && (int)pointArr[lastIndex1].X == itemXValue)
                    {
                        lastIndex = arraySize - 1;

                        if (pointArr[lastIndex].Y < pointArr[lastIndex1].Y)
                            pointArr[lastIndex1].Y = pointArr[lastIndex].Y;
                        if (itemYValue < pointArr[lastIndex1].Y)
                            pointArr[lastIndex1].Y = itemYValue;

                        if (pointArr[lastIndex1].Y > pointArr[lastIndex].Y)
                            pointArr[lastIndex].Y = pointArr[lastIndex1].Y;
                        if (itemYValue > pointArr[lastIndex].Y)
                            pointArr[lastIndex].Y = itemYValue;
                        continue;
                    }
                    else
                    {
                        pointArr[arraySize].X = itemXValue;
                        pointArr[arraySize].Y = itemYValue;
                        arraySize++;
                    }
                }

                sw2.Stop();

                sw3.Start();

                // Create a PolyLineSegment, so it can be reused
                this.pls = new PolyLineSegment(pointArr, true);

                // Creation of StreamGeometry instead of "PolyLineSegment + PointCollection >> plSeg.Points + sgeometry" ensures an efficient performance
                // => only the (two) vital points are used, sort of a starting/ending point
                StreamGeometry sgeometry = new StreamGeometry();
                // The same array feeds the stream geometry, so the line and PolyLineSegment hold
                // identical thinned points.
                this.BuildStreamGeometry(pointArr, sgeometry, false);
                sgeometry.Freeze();
                this.linesGeometry = sgeometry;
                sw3.Stop();
            }
            catch (Exception ex)
            {
                // Only the message is written here, unlike GetXYLinesGeometry, which writes the
                // whole exception. In either case linesGeometry stays null after a failure.
                Console.WriteLine(ex.Message);
            }

            return this.linesGeometry;

            #endregion OLD
        }

        /// <summary>
        /// Builds markers for the kept points plus one PathGeometry through them, returned together
        /// in a GeometryGroup cached in linesAndMarkersGeometry. The path reuses the persistent
        /// pls, pf and myPathGeometry, so every call reshapes the same PathGeometry instance that
        /// any earlier result also contains. Handles are built as in GetXYMarkersGeometry and
        /// overwrite handlesRectanglesGeometry.
        /// </summary>
        public Geometry GetXYLinesAndMarkersGeometry(bool optimize, bool doHandleDrawing)
        {
            #region OLD
            if (this.linesAndMarkersGeometry != null)
                return this.linesAndMarkersGeometry;

            this.linesAndMarkersGeometry = null;

            // If there are no Items, don't do anything.
            if (this.Items == null)
                return this.linesAndMarkersGeometry;
            
            GeometryGroup abc = null;
            GeometryGroup abcHandles = null;

            bool containsItems = false;

            int arraySize = 0;
            int itemXValue = 0;
            double itemYValue = 0;
            int lastIndex = 0;
            int lastIndex1 = 0;

            PointCollection ptCollection = new PointCollection(Items.Count);
            bool overXAxisMaxCrossed = false;

            // IF the value is NULL or DBNull, don't draw it.
            for (int i = 0; i < Items.Count; i++)
            {
                // An item with a null or DBNull coordinate adds neither a marker nor a path point,
                // so the path runs straight from the previous valid point to the next one.
                if (Items[i].ItemValueY == null || Items[i].ItemValueY.GetType() == typeof(DBNull) || Items[i].ItemValueX == null || Items[i].ItemValueX.GetType() == typeof(DBNull))
                {
                    containsItems = false;
                }
                else
                {
                    Point pt1 = Items[i].ItemPoint;

                    if (optimize == true)
                    {
                        // WPD-5838: The following was changed from xAxis.MinPt to xAxis.StartPoint.

                        // If the item value of the X-axis lies before the X axis origin, and
                        // if there is an item after this, and 
                        // if the item value of the thereafter item also lies before the X axis origin...
                        if (pt1.X < xAxis.StartPoint.X && (i + 1 < Items.Count))
                        {
                            Point tmpPt = Items[i + 1].ItemPoint;

                            if (tmpPt.X < xAxis.StartPoint.X) // ...then skip the item and perform the next checklist instead
                                continue;
                        }

                        // If the item value lies beyond the X axis end point...
                        if (pt1.X > xAxis.EndPoint.X)
                        {
                            if (overXAxisMaxCrossed)
                                break;

                            overXAxisMaxCrossed = true;
                        }

                        itemXValue = (int)pt1.X;
                        itemYValue = pt1.Y;
                        lastIndex1 = arraySize - 2; // two points before - favours fill

                        // Merge step. As in GetXYFillLinesGeometry, both old entries are read
                        // before either is overwritten, so the pair becomes the lowest and highest
                        // of the two stored Y values and the new one. Example: (10,5) and (10,8)
                        // with a new Y of 3 become (10,3) and (10,8); a new Y of 9 gives (10,5)
                        // and (10,9).
                        if (arraySize > 1 && (int)ptCollection[lastIndex1].X == itemXValue)
                        {
                            lastIndex = arraySize - 1;

                            // We are sure, that array size is greater or equal than two, when we reach this condition, 
                            // so we can use the "faster" modifier code

                            // Modify the two last points in the (point) array
                            double firstY = ptCollection[lastIndex1].Y;
                            double lastY = ptCollection[lastIndex].Y;

                            // First point X-value remains the same, bur the Y-value gets the minimum
                            ptCollection[lastIndex1] = new Point(itemXValue, Math.Min(Math.Min(firstY, lastY), itemYValue));

                            // Second point X-value remains the same, bur the Y-value gets the maximum
                            ptCollection[lastIndex] = new Point(itemXValue, Math.Max(Math.Max(firstY, lastY), itemYValue));

                            continue;
                        }

                        ptCollection.Add(new Point(itemXValue, itemYValue));

                        // The marker is placed at the stored point, with X truncated to its
                        // column.
                        pt1 = ptCollection[arraySize];

                        arraySize++;
                    }
                    else
                    {
                        // Without optimize, every valid point is kept unchanged and in item order,
                        // both for the path and for the marker.
                        ptCollection.Add(pt1);
                    }

                    if (abc == null)
                    {
                        abc = new GeometryGroup();
                    }

                    // The marker and the path share the same point, so each marker sits on a
                    // vertex of the drawn line.
                    Geometry newMarkerGeomerty = CreateMarkerGeometry(pt1);

                    if (newMarkerGeomerty != null)
                    {
                        abc.Children.Add(newMarkerGeomerty);

                        if (!doHandleDrawing)
                        {
                            // Create handles, only when needed...
                            Geometry newMarkerHandle = CreateHandleRectangleGeometry(newMarkerGeomerty.Bounds, 2);

                            if (newMarkerHandle != null)
                            {
                                if (abcHandles == null)
                                {
                                    abcHandles = new GeometryGroup();
                                }

                                abcHandles.Children.Add(newMarkerHandle);
                            }
                        }
                    }

                    if (!containsItems)
                    {
                        containsItems = true;
                    }
                }
            }

            // The segment, figure and path are refilled whether or not any item was valid, so the
            // shared path always reflects this call's points.
            this.pls.Points.Clear();
            this.pls.Points = ptCollection;

            this.pf.Segments.Clear();
            this.pf.Segments.Add(pls);

            this.myPathGeometry.Figures.Clear();
            this.myPathGeometry.Figures.Add(pf);

            // The path joins the result only when a marker group exists. With no valid items the
            // result stays null and is rebuilt on the next call, although the shared path has
            // already been emptied.
            if (abc != null)
            {
                abc.Children.Add(myPathGeometry);

                this.linesAndMarkersGeometry = abc;
            }

            this.handlesRectanglesGeometry = abcHandles;

            return this.linesAndMarkersGeometry;

            #endregion OLD
        }

        /// <summary>
        /// Builds the filled area between the series and bottomXAxisYPos, cached in
        /// fillLinesGeometry. The figure runs from the baseline below the first point, through the
        /// points, to the baseline below the last point; the fill closes it along the baseline.
        /// Example with baseline 100 and points (10,50) and (20,30): (10,100), (10,50), (20,30),
        /// (20,100). The result is always a group holding one StreamGeometry, empty when no point
        /// is valid, so once built it stays cached until cleared.
        /// </summary>
        public Geometry GetXYFillLinesGeometry(double bottomXAxisYPos, bool optimize)
        {
            #region OLD
            if (this.fillLinesGeometry != null)
                return this.fillLinesGeometry;

            this.fillLinesGeometry = null;

            // If there are no Items, don't do anything.
            if (this.Items == null)
                return this.fillLinesGeometry;

            int arraySize = 0;
            int itemXValue = 0;
            double itemYValue = 0;
            int lastIndex = 0;
            int lastIndex1 = 0;

            PointCollection ptCollection = new PointCollection(Items.Count);
            // ptCollection drives the column thinning exactly as in the other XY builders, while
            // ptCollectionNotOpt holds the baseline start point followed by the same points, one
            // index higher.
            PointCollection ptCollectionNotOpt = new PointCollection(Items.Count);
            bool overXAxisMaxCrossed = false;


            // IF the value is NULL or DBNull, don't draw it.
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].ItemValueY != null && Items[i].ItemValueX != null &&
                    (!(Items[i].ItemValueY.GetType() == typeof(DBNull))) &&
                    (!(Items[i].ItemValueX.GetType() == typeof(DBNull))))
                {
                    Point pt = Items[i].ItemPoint;

                    if (optimize == true)
                    {
                        // WPD-5838: The following was changed from xAxis.MinPt to xAxis.StartPoint.

                        // If the item value of the X-axis lies before the X axis origin, and
                        // if there is an item after this, and 
                        // if the item value of the thereafter item also lies before the X axis origin...
                        if (pt.X < xAxis.StartPoint.X && (i + 1 < Items.Count))
                        {
                            Point tmpPt = Items[i + 1].ItemPoint;

                            if (tmpPt.X < xAxis.StartPoint.X) // ...then skip the item and perform the next checklist instead
                                continue;
                        }

                        // If the item value lies beyond the X axis end point...
                        if (pt.X > xAxis.EndPoint.X)
                        {
                            if (overXAxisMaxCrossed)
                                break;

                            overXAxisMaxCrossed = true;
                        }

                        itemXValue = (int)pt.X;
                        itemYValue = pt.Y;
                        lastIndex1 = arraySize - 2;

                        if (arraySize > 1 && (int)ptCollection[lastIndex1].X == itemXValue)
                        {
                            lastIndex = arraySize - 1;

                            // We are sure, that array size is greater or equal than two, when we reach this condition, 
                            // so we can use the "faster" modifier code
                            double firstY = ptCollection[lastIndex1].Y;
                            double lastY = ptCollection[lastIndex].Y;
                            ptCollection[lastIndex1] = new Point(itemXValue, Math.Min(Math.Min(firstY, lastY), itemYValue));
                            ptCollection[lastIndex] = new Point(itemXValue, Math.Max(Math.Max(firstY, lastY), itemYValue));

                            // ptCollectionNotOpt starts with the baseline point, so its indices are one higher.
                            ptCollectionNotOpt[lastIndex1 + 1] = ptCollection[lastIndex1];
                            ptCollectionNotOpt[lastIndex + 1] = ptCollection[lastIndex];

                            continue;
                        }

                        ptCollection.Add(new Point(itemXValue, itemYValue));

                        // The point is read back so the fill uses the truncated column X. The
                        // baseline start point below takes that same X.
                        pt = ptCollection[arraySize];

                        // First point X-value remains the same, but so that the Y value of the point is 
                        // the Y-axis right at the position of the X-axis. 
                        if (arraySize == 0)
                            ptCollectionNotOpt.Add(new Point(pt.X, bottomXAxisYPos));

                        ptCollectionNotOpt.Add(pt);

                        arraySize++;
                    }
                    else
                    {
                        // Without optimize, the baseline point precedes the first valid item and
                        // the exact points follow in item order.
                        if (ptCollectionNotOpt.Count == 0)
                            ptCollectionNotOpt.Add(new Point(pt.X, bottomXAxisYPos));

                        ptCollectionNotOpt.Add(pt);
                    }
                }
            }

            StreamGeometry linesGeometry = new StreamGeometry();
            GeometryGroup ret = new GeometryGroup();
            ret.Children.Add(linesGeometry);

            if (ptCollectionNotOpt.Count > 0)
            {
                // Closing point on the baseline, directly below the last data point.
                ptCollectionNotOpt.Add(new Point(ptCollectionNotOpt[ptCollectionNotOpt.Count - 1].X, bottomXAxisYPos));

                using (StreamGeometryContext context = linesGeometry.Open())
                {
                    // The figure is filled but left open. WPF fills an open figure as if it were
                    // closed, so the area's bottom edge is the implied straight line between the
                    // two baseline points.
                    context.BeginFigure(ptCollectionNotOpt[0], true, false);

                    switch (this.lineInterpolationStyle)
                    {
                        case LineInterpolationStyle.Bezier:
                            // Bezier case: a straight line up from the baseline to the first data
                            // point, a smooth curve through the data points only (both baseline
                            // points are removed from the copy), then straight down to the closing
                            // baseline point. This way the curve does not bend toward the
                            // baseline.
                            context.LineTo(ptCollectionNotOpt[1], true, false);

                            List<Point> ptCollectionBezier = new List<Point>(ptCollectionNotOpt);
                            ptCollectionBezier.RemoveAt(0);
                            ptCollectionBezier.RemoveAt(ptCollectionBezier.Count - 1);

                            Point[] ptCollectionBezierArray = new Point[ptCollectionBezier.Count];
                            ptCollectionBezier.CopyTo(ptCollectionBezierArray, 0);

                            context.PolyBezierTo(SmoothCurveFit.GetCurveControlPoints(ptCollectionBezierArray), true, false);

                            context.LineTo(ptCollectionNotOpt[ptCollectionNotOpt.Count - 1], true, false);
                            break;
                        case LineInterpolationStyle.Line:
                        default:
                            // Straight case: every point, including the start, goes to PolyLineTo,
                            // so the first segment has zero length.
                            context.PolyLineTo(ptCollectionNotOpt, true, false);
                            break;
                    }
                }
            }

            // The group is non-null even when empty, so an empty fill stays cached.
            this.fillLinesGeometry = ret;

            return this.fillLinesGeometry;

            #endregion OLD
        }

        /// <summary>
        /// Index-based counterpart of GetXYHandlesGeometryForForm, using the caller's axes. Each
        /// point's X comes from its item index on refXAxis, or with optimize from its group index,
        /// offset from refXAxis.StartPoint by startOffset. Corner handles surround each marker
        /// shape and are cached in handlesRectanglesGeometry, shared with the marker builders. A
        /// null refYAxis or a null Items gives null.
        /// </summary>
        public Geometry GetHandlesGeometryForForm(AbscissaAxis refXAxis, OrdinateAxis refYAxis, 
            double startOffset, int itemsCount, bool optimize)
        {
            if (this.handlesRectanglesGeometry != null)
                return this.handlesRectanglesGeometry;

            this.handlesRectanglesGeometry = null;

            // If there are no axes or no items, don't do anything.
            if (refYAxis == null)
                return this.handlesRectanglesGeometry;

            if (this.Items == null)
                return this.handlesRectanglesGeometry;

            int count = this.Items.Count;

            // Number of groups when items are averaged in groups of itemsCount: k advances by
            // itemsCount from 1 until it reaches the item count. For 10 items and an itemsCount of
            // 4 this gives 3 groups; for 9 items it gives 2, and the last group absorbs the
            // remainder.
            if (optimize == true && itemsCount > 1)
            {
                int k = 1, y = 0;

                while (k < this.Items.Count)
                {
                    k += itemsCount;
                    y++;
                }

                count = Math.Max(y, 1);
            }

            int n = 0;
            double yVal = 0;
            int j = 0;

            GeometryGroup handlesRectanglesGeometry = null;

            // IF the value is NULL or DBNull, don't draw it.
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (Items[i].ItemValueY != null && Items[i].ItemValueY.GetType() != typeof(DBNull))
                {
                    if (Items[i].ItemValueX != null && Items[i].ItemValueX.GetType() != typeof(DBNull))
                    {
                        Point pt = Items[i].ItemPoint;
                        Point pt1 = pt;
                        // Default placement: X from the item's index on refXAxis, Y straight from
                        // ItemPoint. The optimize branch overwrites both.
                        pt1.X = refXAxis.StartPoint.X + startOffset + refXAxis.GetPixelValue(i);

                        if (optimize == true && itemsCount > 1)
                        {
                            // Group size is itemsCount, except for the last group, which takes
                            // every remaining item. With 9 items and an itemsCount of 4, the
                            // groups hold 4 and 5 items; with 10 items they hold 4, 4 and 2.
                            int q = itemsCount;
                            if (j == count - 1)
                            {
                                q = this.Items.Count - j * itemsCount;
                            }

                            double xVal = refXAxis.GetPixelValue(j);

                            // While the group's X pixel is NaN, its items are skipped one by one
                            // without being summed.
                            if (double.IsNaN(xVal))
                                continue;

                            // Items are summed until the group is full. The group's point is
                            // emitted either when the next item arrives or at the very last item.
                            if (n < q)
                            {
                                yVal += ChartValuesConverters.ObjectToDouble(Items[i].ItemValueY);
                                n++;

                                // Just the last one shall be used for drawing a point
                                if (i < this.Items.Count - 1)
                                    continue;
                            }
                            else
                            {
                                // The item that found the group full is stepped back, so the
                                // loop's increment revisits it as the first item of the next
                                // group.
                                i--;
                            }

                            // Average of the group, placed at the group's X pixel. Y is measured
                            // upward from refYAxis.EndPoint.Y by the pixel length of the value
                            // above MinValue. For example, with EndPoint.Y at 300 and
                            // GetPixelValue returning 50 for the average, Y is 250.
                            yVal /= n;
                            pt1.X = refXAxis.StartPoint.X + startOffset + xVal;
                            pt1.Y = refYAxis.EndPoint.Y - refYAxis.GetPixelValue(yVal - refYAxis.MinValue);

                            n = 0;
                            yVal = 0; ;
                            j++;
                        }

                        // One marker and its corner handles per emitted point: either every valid
                        // item, or one per group.
                        Geometry newMarkerGeomerty = this.CreateMarkerGeometry(pt1);
                        if (newMarkerGeomerty != null)
                        {
                            Geometry newMarkerHandle = CreateHandleRectangleGeometry(newMarkerGeomerty.Bounds, 2);
                            if (newMarkerHandle != null)
                            {
                                if (handlesRectanglesGeometry == null)
                                {
                                    handlesRectanglesGeometry = new GeometryGroup();
                                }

                                handlesRectanglesGeometry.Children.Add(newMarkerHandle);
                            }
                        }
                    }
                }
            }

            // Written even when null, so an empty result is rebuilt on the next call.
            this.handlesRectanglesGeometry = handlesRectanglesGeometry;

            return this.handlesRectanglesGeometry;
        }

        /// <summary>
        /// Same placement and grouping as GetHandlesGeometryForForm, but each point gets a single
        /// circle of radius 2. The result is cached in handlesPointsGeometry, which
        /// GetXYHandlesGeometryForPoint also uses.
        /// </summary>
        public Geometry GetHandlesGeometryForPoint(AbscissaAxis refXAxis, OrdinateAxis refYAxis,
            double startOffset, int itemsCount, bool optimize)
        {
            if (this.handlesPointsGeometry != null)
                return this.handlesPointsGeometry;

            this.handlesPointsGeometry = null;

            // If there are no axes or no items, don't do anything.
            if (refYAxis == null)
                return this.handlesPointsGeometry;

            if (this.Items == null)
                return this.handlesPointsGeometry;

            int count = this.Items.Count;

            if (optimize == true && itemsCount > 1)
            {
                int k = 1, y = 0;

                while (k < this.Items.Count)
                {
                    k += itemsCount;
                    y++;
                }

                count = Math.Max(y, 1);
            }

            int n = 0;
            double yVal = 0;
            int j = 0;

            GeometryGroup handlesPointsGeometry = null;

            // IF the value is NULL or DBNull, don't draw it.
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (Items[i].ItemValueY != null && Items[i].ItemValueY.GetType() != typeof(DBNull))
                {
                    if (Items[i].ItemValueX != null && Items[i].ItemValueX.GetType() != typeof(DBNull))
                    {
                        Point pt = Items[i].ItemPoint;
                        Point pt1 = pt;
                        pt1.X = refXAxis.StartPoint.X + startOffset + refXAxis.GetPixelValue(i);

                        if (optimize == true && itemsCount > 1)
                        {
                            int q = itemsCount;
                            if (j == count - 1)
                            {
                                q = this.Items.Count - j * itemsCount;
                            }

                            double xVal = refXAxis.GetPixelValue(j);

                            if (double.IsNaN(xVal))
                                continue;

                            if (n < q)
                            {
                                yVal += ChartValuesConverters.ObjectToDouble(Items[i].ItemValueY);
                                n++;

                                // Just the last one shall be used for drawing a point
                                if (i < this.Items.Count - 1)
                                    continue;
                            }
                            else
                            {
                                i--;
                            }

                            yVal /= n;
                            pt1.X = refXAxis.StartPoint.X + startOffset + xVal;
                            pt1.Y = refYAxis.EndPoint.Y - refYAxis.GetPixelValue(yVal - refYAxis.MinValue);

                            n = 0;
                            yVal = 0; ;
                            j++;
                        }

                        // The point handle ignores marker settings, so it appears even with
                        // markers off.
                        Geometry newPointHandle = CreateHandlePointGeometry(pt1, 2);
                        if (newPointHandle != null)
                        {
                            if (handlesPointsGeometry == null)
                            {
                                handlesPointsGeometry = new GeometryGroup();
                            }

                            handlesPointsGeometry.Children.Add(newPointHandle);
                        }
                    }
                }
            }

            this.handlesPointsGeometry = handlesPointsGeometry;

            return this.handlesPointsGeometry;
        }

        /// <summary>
        /// Same placement and grouping, producing one marker shape per emitted point, in a group
        /// cached in markersGeometry and shared with GetXYMarkersGeometry. Unlike that method, it
        /// never touches handlesRectanglesGeometry.
        /// </summary>
        public Geometry GetMarkersGeometry(AbscissaAxis refXAxis, OrdinateAxis refYAxis, 
            double startOffset, int itemsCount, bool optimize)
        {
            if (this.markersGeometry != null)
                return this.markersGeometry;

            this.markersGeometry = null;

            // If there are no axes or no items, don't do anything.
            if (refYAxis == null)
                return this.markersGeometry;

            if (this.Items == null)
                return this.markersGeometry;

            int count = this.Items.Count;

            if (optimize == true && itemsCount > 1)
            {
                int k = 1, y = 0;

                while (k < this.Items.Count)
                {
                    k += itemsCount;
                    y++;
                }

                count = Math.Max(y, 1);
            }

            int n = 0;
            double yVal = 0;
            int j = 0;

            GeometryGroup markersGeometry = null;

            // IF the value is NULL or DBNull, don't draw it.
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (Items[i].ItemValueY != null && Items[i].ItemValueY.GetType() != typeof(DBNull))
                {
                    if (Items[i].ItemValueX != null && Items[i].ItemValueX.GetType() != typeof(DBNull))
                    {
                        Point pt = Items[i].ItemPoint;
                        Point pt1 = pt;
                        pt1.X = refXAxis.StartPoint.X + startOffset + refXAxis.GetPixelValue(i);

                        if (optimize == true && itemsCount > 1)
                        {
                            int q = itemsCount;
                            if (j == count - 1)
                            {
                                q = this.Items.Count - j * itemsCount;
                            }

                            double xVal = refXAxis.GetPixelValue(j);

                            if (double.IsNaN(xVal))
                                continue;

                            if (n < q)
                            {
                                yVal += ChartValuesConverters.ObjectToDouble(Items[i].ItemValueY);
                                n++;

                                if (i < this.Items.Count - 1)
                                    continue;
                            }
                            else
                            {
                                i--;
                            }

                            yVal /= n;
                            pt1.X = refXAxis.StartPoint.X + startOffset + xVal;
                            pt1.Y = refYAxis.EndPoint.Y - refYAxis.GetPixelValue(yVal - refYAxis.MinValue);

                            n = 0;
                            yVal = 0; ;
                            j++;
                        }

                        Geometry newMarkerGeomerty = this.CreateMarkerGeometry(pt1);
                        // The group is created for the first emitted point, so any emitted point
                        // makes the result non-null.
                        if (markersGeometry == null)
                        {
                            markersGeometry = new GeometryGroup();
                        }

                        if (newMarkerGeomerty != null)
                            markersGeometry.Children.Add(newMarkerGeomerty);
                    }
                }
            }

            this.markersGeometry = markersGeometry;

            return this.markersGeometry;
        }


        /// <summary>
        /// Same placement and grouping, joining consecutive emitted points with separate
        /// LineGeometry segments in a GeometryGroup cached in linesGeometry. An item with a null or
        /// DBNull value is skipped without breaking the chain, so the line bridges gaps. The group
        /// is created up front, so an empty list yields an empty, non-null result.
        /// </summary>
        public Geometry GetLinesGeometry(AbscissaAxis refXAxis, OrdinateAxis refYAxis, 
            double startOffset, int itemsCount, bool optimize)
        {
            #region OLD

            if (this.linesGeometry != null)
                return this.linesGeometry;

            this.linesGeometry = null;

            // If there are no axes or no items, don't do anything.
            if (refYAxis == null)
                return this.linesGeometry;

            if (this.Items == null)
                return this.linesGeometry;

            int count = this.Items.Count;

            if (optimize == true && itemsCount > 1)
            {
                int k = 1, y = 0;

                while (k < this.Items.Count)
                {
                    k += itemsCount;
                    y++;
                }

                count = Math.Max(y, 1);
            }

            GeometryGroup linesGeometry = new GeometryGroup();
            bool containsKeys = false;
            Point preItemLocation;
            preItemLocation = new Point();

            int n = 0;
            double yVal = 0;
            int j = 0;

            // IF the value is NULL or DBNull, don't draw it.
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (Items[i].ItemValueY != null && Items[i].ItemValueY.GetType() != typeof(DBNull))
                {
                    if (Items[i].ItemValueX != null && Items[i].ItemValueX.GetType() != typeof(DBNull))
                    {
                        Point pt = Items[i].ItemPoint;
                        Point pt1 = pt;
                        pt1.X = refXAxis.StartPoint.X + startOffset + refXAxis.GetPixelValue(i);

                        if (optimize == true && itemsCount > 1)
                        {
                            int q = itemsCount;
                            if (j == count - 1)
                            {
                                q = this.Items.Count - j * itemsCount;
                            }

                            double xVal = refXAxis.GetPixelValue(j);

                            if (double.IsNaN(xVal))
                                continue;

                            if (n < q)
                            {
                                yVal += ChartValuesConverters.ObjectToDouble(Items[i].ItemValueY);
                                n++;

                                if (i < this.Items.Count - 1)
                                    continue;
                            }
                            else
                            {
                                i--;
                            }

                            yVal /= n;
                            pt1.X = refXAxis.StartPoint.X + startOffset + xVal;
                            pt1.Y = refYAxis.EndPoint.Y - refYAxis.GetPixelValue(yVal - refYAxis.MinValue);

                            n = 0;
                            yVal = 0; ;
                            j++;
                        }

                        // The first emitted point only starts the chain; each later point adds one
                        // segment from the previous point.
                        if (!containsKeys)
                        {
                            preItemLocation = pt1;
                            containsKeys = true;
                        }
                        else
                        {
                            LineGeometry lineGeometry = new LineGeometry();
                            lineGeometry.StartPoint = preItemLocation;
                            lineGeometry.EndPoint = pt1;
                            linesGeometry.Children.Add(lineGeometry);
                            preItemLocation = pt1;
                        }
                    }
                }
            }

            // Shares the linesGeometry cache with the two XY line builders, so their results and
            // this one replace each other only after a clear.
            this.linesGeometry = linesGeometry;

            #endregion OLD
            return this.linesGeometry;
        }

        /// <summary>
        /// Same placement and grouping, combining markers and connecting segments in one group
        /// cached in linesAndMarkersGeometry, and always building corner handles into
        /// handlesRectanglesGeometry. Unlike GetLinesGeometry, a null or DBNull item breaks the
        /// line: values 1, null, 3 give two markers and no segment between them.
        /// </summary>
        public Geometry GetLinesAndMarkersGeometry(AbscissaAxis refXAxis, OrdinateAxis refYAxis, 
            double startOffset, int itemsCount, bool optimize)
        {
            if (this.linesAndMarkersGeometry != null)
                return this.linesAndMarkersGeometry;

            this.linesAndMarkersGeometry = null;

            // If there are no axes or no items, don't do anything.
            if (refYAxis == null)
                return this.linesAndMarkersGeometry;

            if (this.Items == null)
                return this.linesAndMarkersGeometry;

            GeometryGroup linesAndMarkersGeometry = null;
            GeometryGroup handlesRectanglesGeometry = null;

            bool containsKeys = false;
            Point preItemLocation = new Point();

            int count = this.Items.Count;

            if (optimize == true && itemsCount > 1)
            {
                int k = 1, y = 0;

                while (k < this.Items.Count)
                {
                    k += itemsCount;
                    y++;
                }

                count = Math.Max(y, 1);
            }

            int n = 0;
            double yVal = 0;
            int j = 0;

            // IF the value is NULL or DBNull, don't draw it.
            for (int i = 0; i < this.Items.Count; i++)
            {
                // Resetting containsKeys makes the next valid point start a new run instead of
                // connecting across the gap.
                if (Items[i].ItemValueY == null || Items[i].ItemValueY.GetType() == typeof(DBNull) || Items[i].ItemValueX == null || Items[i].ItemValueX.GetType() == typeof(DBNull))
                    containsKeys = false;
                else
                {
                    Point pt = Items[i].ItemPoint;
                    Point pt1 = pt;
                    pt1.X = refXAxis.StartPoint.X + startOffset + refXAxis.GetPixelValue(i);

                    if (optimize == true && itemsCount > 1)
                    {
                        int q = itemsCount;
                        if (j == count - 1)
                        {
                            q = this.Items.Count - j * itemsCount;
                        }

                        double xVal = refXAxis.GetPixelValue(j);
                        
                        if (double.IsNaN(xVal))
                            continue;
                        
                        if (n < q)
                        {
                            yVal += ChartValuesConverters.ObjectToDouble(Items[i].ItemValueY);
                            n++;

                            if (i < this.Items.Count - 1)
                                continue;
                        }
                        else
                        {
                            i--;
                        }

                        yVal /= n;
                        pt1.X = refXAxis.StartPoint.X + startOffset + xVal;
                        pt1.Y = refYAxis.EndPoint.Y - refYAxis.GetPixelValue(yVal - refYAxis.MinValue);

                        n = 0;
                        yVal = 0; ;
                        j++;
                    }

                    if (linesAndMarkersGeometry == null)
                    {
                        linesAndMarkersGeometry = new GeometryGroup();
                    }

                    // Markers go into the group before the segment for the same point, so the
                    // group interleaves shapes and line pieces in item order.
                    Geometry newMarkerGeomerty = this.CreateMarkerGeometry(pt1);
                    if (newMarkerGeomerty != null)
                    {
                        linesAndMarkersGeometry.Children.Add(newMarkerGeomerty);

                        // Create handles, only when needed...
                        Geometry newMarkerHandle = CreateHandleRectangleGeometry(newMarkerGeomerty.Bounds, 2);

                        if (newMarkerHandle != null)
                        {
                            if (handlesRectanglesGeometry == null)
                            {
                                handlesRectanglesGeometry = new GeometryGroup();
                            }

                            handlesRectanglesGeometry.Children.Add(newMarkerHandle);
                        }
                    }

                    if (!containsKeys)
                    {
                        preItemLocation = pt1;
                        containsKeys = true;
                    }
                    else
                    {
                        LineGeometry lineGeometry = new LineGeometry();
                        lineGeometry.StartPoint = preItemLocation;
                        lineGeometry.EndPoint = pt1;
                        preItemLocation = pt1;
                        linesAndMarkersGeometry.Children.Add(lineGeometry);
                    }
                }
            }

            this.linesAndMarkersGeometry = linesAndMarkersGeometry;
            this.handlesRectanglesGeometry = handlesRectanglesGeometry;

            return this.linesAndMarkersGeometry;
        }

        /// <summary>
        /// Index-based counterpart of GetXYFillLinesGeometry on the caller's axes, with the same
        /// baseline framing and Bezier handling. Emitted points, averaged or not, follow a baseline
        /// start point below the first one, and a baseline end point is appended after the loop.
        /// </summary>
        public Geometry GetFillLinesGeometry(double bottomXAxisYPos, 
            AbscissaAxis refXAxis, OrdinateAxis refYAxis, double startOffset, int itemsCount, bool optimize)
        {
            if (this.fillLinesGeometry != null)
                return this.fillLinesGeometry;

            this.fillLinesGeometry = null;

            // If there are no axes or no items, don't do anything.
            if (refYAxis == null)
                return this.fillLinesGeometry;

            if (this.Items == null)
                return this.fillLinesGeometry;

            int count = this.Items.Count;

            if (optimize == true && itemsCount > 1)
            {
                int k = 1, z = 0;

                while (k < this.Items.Count)
                {
                    k += itemsCount;
                    z++;
                }

                count = Math.Max(z, 1);
            }

            int n = 0;
            double yVal = 0;
            int j = 0;

            PointCollection ptCollection = new PointCollection();

            // IF the value is NULL or DBNull, don't draw it.
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (Items[i].ItemValueY != null && Items[i].ItemValueX != null &&
                    (!(Items[i].ItemValueY.GetType() == typeof(DBNull))) &&
                    (!(Items[i].ItemValueX.GetType() == typeof(DBNull))))
                {
                    Point pt = Items[i].ItemPoint;
                    Point pt1 = pt;
                    pt1.X = refXAxis.StartPoint.X + startOffset + refXAxis.GetPixelValue(i);

                    if (optimize == true && itemsCount > 1)
                    {
                        int q = itemsCount;
                        if (j == count - 1)
                        {
                            q = this.Items.Count - j * itemsCount;
                        }

                        double xVal = refXAxis.GetPixelValue(j);
                        if (double.IsNaN(xVal))
                            continue;

                        if (n < q)
                        {
                            yVal += ChartValuesConverters.ObjectToDouble(Items[i].ItemValueY);
                            n++;

                            if (i < this.Items.Count - 1)
                                continue;
                        }
                        else
                        {
                            i--;
                        }

                        yVal /= n;
                        pt1.X = refXAxis.StartPoint.X + startOffset + xVal;
                        pt1.Y = refYAxis.EndPoint.Y - refYAxis.GetPixelValue(yVal - refYAxis.MinValue);

                        n = 0;
                        yVal = 0; ;
                        j++;

                        // The baseline start point is added once, before the first emitted point,
                        // at that point's X.
                        if (ptCollection.Count == 0)
                            ptCollection.Add(new Point(pt1.X, bottomXAxisYPos));

                        ptCollection.Add(pt1);
                    }
                    else
                    {
                        if (ptCollection.Count == 0)
                            ptCollection.Add(new Point(pt1.X, bottomXAxisYPos));

                        ptCollection.Add(pt1);
                    }
                }
            }

            // As in GetXYFillLinesGeometry, the result is a group holding one StreamGeometry,
            // empty when no point was emitted.
            StreamGeometry lineGeometry = new StreamGeometry();
            GeometryGroup result = new GeometryGroup();
            result.Children.Add(lineGeometry);

            if (ptCollection.Count > 0)
            {
                // Closing point on the baseline below the last emitted point; the Bezier branch
                // below relies on it being last.
                ptCollection.Add(new Point(ptCollection[ptCollection.Count - 1].X, bottomXAxisYPos));

                using (StreamGeometryContext context = lineGeometry.Open())
                {
                    context.BeginFigure(ptCollection[0], true, false);

                    switch (this.lineInterpolationStyle)
                    {
                        case LineInterpolationStyle.Bezier:
                            context.LineTo(ptCollection[1], true, false);

                            List<Point> ptCollectionBezier = new List<Point>(ptCollection);
                            ptCollectionBezier.RemoveAt(0);
                            ptCollectionBezier.RemoveAt(ptCollectionBezier.Count - 1);

                            Point[] ptCollectionBezierArray = new Point[ptCollectionBezier.Count];
                            ptCollectionBezier.CopyTo(ptCollectionBezierArray, 0);

                            context.PolyBezierTo(SmoothCurveFit.GetCurveControlPoints(ptCollectionBezierArray), true, false);

                            context.LineTo(ptCollection[ptCollection.Count - 1], true, false);
                            
                            break;
                        case LineInterpolationStyle.Line:
                        default:
                            context.PolyLineTo(ptCollection, true, false);
                            break;
                    }
                }
            }

            this.fillLinesGeometry = result;

            return this.fillLinesGeometry;
        }

        /// <summary>
        /// This method clears all previously defined geometries - by setting them to null, and they will  
        /// automatically calculated again in the next paint turn of the application (=> they will be NOT null then)...
        /// </summary>
        public void ClearGeometries()
        {
            // Nulls all six cache fields, so each builder recomputes on its next call. The
            // reusable pf, myPathGeometry and pls objects are not reset here;
            // GetXYLinesAndMarkersGeometry refills them on its next run.
            this.linesGeometry = null;
            this.markersGeometry = null;
            this.linesAndMarkersGeometry = null;

            this.fillLinesGeometry = null;
            this.handlesRectanglesGeometry = null;
            this.handlesPointsGeometry = null;
        }

        /// <summary>
        /// Copies the properties from the Bar plot settings.
        /// </summary>
        /// <param name="barPlotSettings">The bar plot settings.</param>
        public void CopyPropertiesFromBar(BarPlotSettings barPlotSettings)
        {
            // Copies identity and appearance, switches ChartType to CategoryLine, then appends one
            // LineItem per bar item. Existing items are kept.
            this.Key = barPlotSettings.Key;
            this.Name = barPlotSettings.Name;
            this.Visible = barPlotSettings.Visible;
            this.Axis = barPlotSettings.Axis;
            
            ChartType = ChartType.CategoryLine;
            this.SeriesColor = barPlotSettings.SeriesColor;

            for (int index = 0; index < barPlotSettings.Items.Count; index++)
            {
                // Each new item starts at the default point (0,0) and carries the bar item's X and
                // Y values unchanged.
                LineItem item = new LineItem(new Point(), barPlotSettings.Items[index].ItemValueX, barPlotSettings.Items[index].ItemValueY);

                // The item is hooked here and again by Items_CollectionChanged on Add. That
                // handler removes before adding, so each item ends with one subscription. Adding
                // items does not clear the caches by itself.
                item.PropertyChanged += Item_PropertyChanged;

                this.Items.Add(item);
            }

        }

        /// <summary>
        /// Builds FormatValuesDisplay from the spread of the valid Y values. A null or empty list
        /// leaves the format unchanged.
        /// </summary>
        public override void CreateValueFormatString()
        {
            if (this.Items == null || this.Items.Count == 0)
            {
                return;
            }

            double minValue = 0;
            double maxValue = 0;
            bool startedMinMax = false;
            for (int index = 0; index < this.Items.Count; index++)
            {
                LineItem item = this.Items[index];

                object yValue = item.ItemValueY;

                // Null, DBNull and values that convert to NaN are ignored. The first usable value
                // seeds both min and max and then also passes through the update block, where it
                // changes nothing. If no value is usable, min and max stay 0.
                if (yValue != null && yValue.GetType() != typeof(DBNull))
                {
                    if (!startedMinMax)
                    {
                        double yD = ChartValuesConverters.ObjectToDouble(yValue);
                        if (double.IsNaN(yD))
                            continue;

                        minValue = yD;
                        maxValue = yD;
                        startedMinMax = true;
                    }
                    if (startedMinMax)
                    {
                        double yD = ChartValuesConverters.ObjectToDouble(yValue);

                        // adjust min and max values
                        if (!double.IsNaN(yD))
                        {
                            if (yD > maxValue)
                                maxValue = yD;

                            if (yD < minValue)
                                minValue = yD;
                        }
                    }
                }
            }


            string format = "0.";

            int decimalPlaces;
            // The cast to int truncates toward zero. A range of 2 gives log10(0.4) of about -0.4,
            // which truncates to 0, so 1 decimal place is used.
            if (AutoFixDecimalPlaces)
            {
                double range = Math.Abs(maxValue - minValue);

                // Gives one more decimal place than the order of magnitude of one fifth of the
                // range. Example: for a range of 50, log10(10) is 1, so 0 places; for a range of
                // 0.5, log10(0.1) is −1, so 2 places. A range of 0, as with a single value, falls
                // back to DecimalPlaces.
                decimalPlaces = range > 0 ? 1 - (int)Math.Log10(range / 5) : DecimalPlaces;
            }
            else
            {
                decimalPlaces = DecimalPlaces;
            }

            // Each decimal place adds an optional '#' digit, or a fixed '0' digit when
            // ValuesWithZeros is set, so two places give 0.## or 0.00. A large range can make
            // decimalPlaces zero or negative: a range of 5000 gives 1 - 3 = -2, and the format
            // stays "0.".
            for (int i = 0; i < decimalPlaces; i++)
            {
                if (!this.ValuesWithZeros)
                {
                    format += "#";
                }
                else
                {
                    format += "0";
                }
            }
            FormatValuesDisplay = format;
        }

        #region [IDisposable Members]

        /// <summary>
        /// Managed cleanup runs once: items are unhooked and removed, the caches are cleared and
        /// the bar colours reset to white. base.Dispose is called on every call, including repeated
        /// ones.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // The collection handler is detached first, so the Clear that follows reaches
                    // no handler in this class.
                    items.CollectionChanged -= Items_CollectionChanged;
                    foreach (LineItem item in items)
                    {
                        item.PropertyChanged -= Item_PropertyChanged;
                    }
                    items.Clear();
                    this.ClearGeometries();

                    this.stdDevLineColor = Brushes.White;

                    this.stdErrLineColor = Brushes.White;
                }

                disposed = true;
            }

            // Runs outside the disposed check, so the base class receives every call.
            base.Dispose(disposing);
        }

        #endregion [IDisposable Members]

        /// <summary>
        /// ps is replaced by a new LinePlotSettings before base.CopyCore runs, so the base copies
        /// its state into the derived instance, which bps then fills further. Fields are written
        /// directly, bypassing setters, so no notifications fire. Brushes are assigned by reference
        /// and shared with the source. lineInterpolationStyle and xAxis are not assigned and keep
        /// the new instance's defaults.
        /// </summary>
        protected override void CopyCore(ref PlotSettings ps)
        {
            ps = new LinePlotSettings();
            LinePlotSettings bps = ps as LinePlotSettings;

            base.CopyCore(ref ps);
            bps.lineFillStyle = lineFillStyle;
            bps.lineStyle = lineStyle;
            bps.markTypeSize = markTypeSize;
            bps.selectedMarkTypeForm = selectedMarkTypeForm;
            bps.showCaption = showCaption;
            bps.showMarker = showMarker;
            bps.showMarkerType = showMarkerType;
            bps.errorBarsTabChanged = errorBarsTabChanged;
            bps.errorBarsValue = errorBarsValue;
            bps.stdDevValue = stdDevValue;
            bps.sourceForValuesErrBars = sourceForValuesErrBars;
            bps.sourceForValuesStDev = sourceForValuesStDev;

            bps.stdErrBarsWithCaps = stdErrBarsWithCaps;
            bps.stdDevBarsWithCaps = stdDevBarsWithCaps;
            bps.stdErrLineColor = stdErrLineColor;
            bps.stdDevLineColor = stdDevLineColor;
            bps.stdErrStrokeThickness = stdErrStrokeThickness;
            bps.stdDevStrokeThickness = stdDevStrokeThickness;
            bps.strokeThickness = strokeThickness;

            bps.Items = new ObservableCollection<LineItem>();

            // Each item is copied into a new LineItem. The copies are hooked to
            // Item_PropertyChanged through the collection handler attached by the Items setter.
            foreach (LineItem item in items)
            {
                Point pt = item.ItemPoint;
                // Each copy gets a new Point with the same coordinates and the same value objects
                // as the source item.
                LineItem lineItem = new LineItem(new Point(pt.X, item.ItemPoint.Y), item.ItemValueX, item.ItemValueY);
                bps.items.Add(lineItem);
            }
        }

        /// <summary>
        /// Returns null for every property name.
        /// </summary>
        protected override object GetPropertyCore(string propertyname)
        {
            return null;
        }

        /// <summary>
        /// Routes each name to its property setter, so cache clearing and notifications happen
        /// exactly as with direct assignment. Unknown names are ignored. Each cast requires value
        /// to hold exactly the named type: a different type throws InvalidCastException, and null
        /// for a value-type property throws as well.
        /// </summary>
        protected override void SetPropertyCore(string propertyname, object value)
        {
            switch (propertyname)
            {
                case "SelectedMarkTypeForm": SelectedMarkTypeForm = (int)value; break;
                case "ShowMarker": ShowMarker = (bool)value; break;
                case "ShowMarkerType": ShowMarkerType = (bool)value; break;
                case "MarkTypeSize": MarkTypeSize = (int)value; break;
                case "LineStyle": LineStyle = (LineDrawStyle)value; break;
                case "LineInterpolationStyle": LineInterpolationStyle = (LineInterpolationStyle)value; break;
                case "LineFillStyle": LineFillStyle = (FillStyle)value; break;

                case "StrokeThickness": StrokeThickness = (double)value; break;
                case "StDevStrokeThickness": StDevStrokeThickness = (double)value; break;
                case "StErrStrokeThickness": StErrStrokeThickness = (double)value; break;
                case "SourceForValuesStDev": SourceForValuesStDev = (SourceForValuesType)value; break;
                case "SourceForValuesErrBars": SourceForValuesErrBars = (SourceForValuesType)value; break;
                case "StDevValue": StDevValue = (double)value; break;
                case "ErrorBarsValue": ErrorBarsValue = (double)value; break;
                case "StDevLineColor":
                    {
                        // A non-null brush is stored as a CloneCurrentValue copy, so later changes
                        // to the caller's brush do not reach these settings. Null is stored as
                        // null.
                        Brush b = (Brush)value;
                        if (b != null)
                        {
                            b = (Brush)value;
                            b = b.CloneCurrentValue();
                        }
                        StDevLineColor = b;
                        break;
                    }
                case "StErrLineColor":
                    {
                        Brush b = (Brush)value;
                        if (b != null)
                        {
                            b = (Brush)value;
                            b = b.CloneCurrentValue();
                        }
                        StErrLineColor = b;
                        break;
                    }
                case "StDevBarsWithCaps": StDevBarsWithCaps = (bool)value; break;
                case "StErrBarsWithCaps": StErrBarsWithCaps = (bool)value; break;
                case "ErrorBarsTabChanged": ErrorBarsTabChanged = (int) value; break;
                case "StrokeThicknessListItem": StrokeThicknessListItem = (MetadataListItem)value; break;
                case "StDevStrokeThicknessListItem": StDevStrokeThicknessListItem = (MetadataListItem)value; break;
                case "StErrStrokeThicknessListItem": StErrStrokeThicknessListItem = (MetadataListItem)value; break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Reads back the elements written by SaveToXmlCore. When an element is missing, the value
        /// given here is used; these match the field initializers for the marker, bar-value, caps
        /// and thickness settings, while the bar colours fall back to yellow. Fields are written
        /// directly, so no notifications fire and the caches are not cleared here.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // core
            this.lineFillStyle = Utilities.PropertyConverter.GetEnumFromString<FillStyle>(
                st.GetElementValue("LineFillStyle", "None"), FillStyle.None);
            this.lineStyle = Utilities.PropertyConverter.GetEnumFromString<LineDrawStyle>(
                st.GetElementValue("LineStyle", "Solid"), LineDrawStyle.Solid);
            this.markTypeSize = st.GetElementValue("MarkTypeSize", 4);
            this.selectedMarkTypeForm = st.GetElementValue("SelectedMarkTypeForm", 0);
            this.showCaption = st.GetElementValue("ShowCaption", true);
            this.showMarker = st.GetElementValue("ShowMarker", true);
            this.showMarkerType = st.GetElementValue("ShowMarkerType", false);
            this.errorBarsTabChanged = st.GetElementValue("ErrorBarsTabChanged", 0);
            this.errorBarsValue = st.GetElementValue("ErrorBarsValue", 100.0);
            this.stdDevValue = st.GetElementValue("StDevValue", 100.0);
            this.sourceForValuesErrBars = Utilities.PropertyConverter.GetEnumFromString<SourceForValuesType>(
                st.GetElementValue("SourceForValuesErrBars", "Fixed"), SourceForValuesType.Fixed);
            this.sourceForValuesStDev = Utilities.PropertyConverter.GetEnumFromString<SourceForValuesType>(
                st.GetElementValue("SourceForValuesStDev", "Fixed"), SourceForValuesType.Fixed);
            this.stdErrBarsWithCaps = st.GetElementValue("StErrBarsWithCaps", true);
            this.stdDevBarsWithCaps = st.GetElementValue("StDevBarsWithCaps", true);
            this.stdErrLineColor = Utilities.PropertyConverter.GetBrushFromInvariantString(
                st.GetElementValue("StErrLineColor", string.Empty), Brushes.Yellow);
            this.stdDevLineColor = Utilities.PropertyConverter.GetBrushFromInvariantString(
                st.GetElementValue("StDevLineColor", string.Empty), Brushes.Yellow);
            this.stdErrStrokeThickness = st.GetElementValue("StErrStrokeThickness", 1.0);
            this.stdDevStrokeThickness = st.GetElementValue("StDevStrokeThickness", 1.0);
            this.strokeThickness = st.GetElementValue("StrokeThickness", 1.0);

            // A missing PlotType falls back to Bar, not Line.
            this.PlotType = Utilities.PropertyConverter.GetEnumFromString<CategoryPlotType>(st.GetElementValue("PlotType", "Bar"), CategoryPlotType.Bar);

            // Get Items
            IXStorage itemsEl = st.GetElement("Items");
            // Without an Items element, the current items stay as they are.
            if (itemsEl != null)
            {
                IXStorage[] items = itemsEl.GetElements("Item");

                // Loaded items replace the current list. They are hooked to the per-item change
                // handler through the collection handler.
                foreach (LineItem item in this.items)
                {
                    item.PropertyChanged -= Item_PropertyChanged;
                }
                // Clear raises a Reset; the collection handler stays attached, so the items added
                // below are hooked by it.
                this.items.Clear();
                for (int i = 0; i < items.Length; i++)
                {
                    IXStorage xData = items[i];
                    IXStorage xPt = xData.GetElement("ItemPoint");
                    // A missing X or Y element is read as the text 0.0.
                    double x = Utilities.PropertyConverter.GetDoubleFromInvariantString(xPt.GetElementValue("X", "0.0"), 0);
                    double y = Utilities.PropertyConverter.GetDoubleFromInvariantString(xPt.GetElementValue("Y", "0.0"), 0);
                    Point pt = new Point(x, y);

                    // ValueX always comes back as a boxed double, whatever type it had when it was
                    // saved.
                    double vx = Utilities.PropertyConverter.GetDoubleFromInvariantString(xData.GetElementValue("ValueX", "0.0"), 0);
                    // A point saved with no value comes back with a null Y, as it was saved.
                    string vyText = xData.GetElementValue("ValueY", string.Empty);
                    object vy = string.IsNullOrEmpty(vyText) ? null : Utilities.PropertyConverter.GetDoubleFromInvariantString(vyText, 0);

                    LineItem lItem = new LineItem(pt, vx, vy);
                    this.items.Add(lItem);
                }
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // Writes everything under a new PlotSettings child: base state first, then the line
            // settings, then one Item element per point. The element names must match the ones
            // LoadFromXmlCore reads. Values are passed to the storage as typed objects, so how
            // enums, brushes and a null ValueY are written depends on IXStorage.
            IXStorage stMain = st.AddElement("PlotSettings");
            base.SaveToXmlCore(stMain);

            // core
            stMain.AddElementValue("LineFillStyle", lineFillStyle);
            stMain.AddElementValue("LineStyle", lineStyle);
            stMain.AddElementValue("MarkTypeSize", markTypeSize);
            stMain.AddElementValue("SelectedMarkTypeForm", selectedMarkTypeForm);
            stMain.AddElementValue("ShowCaption", showCaption);
            stMain.AddElementValue("ShowMarker", showMarker);
            stMain.AddElementValue("ShowMarkerType", showMarkerType);
            stMain.AddElementValue("ErrorBarsTabChanged", errorBarsTabChanged);
            stMain.AddElementValue("ErrorBarsValue", errorBarsValue);
            stMain.AddElementValue("StDevValue", stdDevValue);
            stMain.AddElementValue("SourceForValuesErrBars", sourceForValuesErrBars);
            stMain.AddElementValue("SourceForValuesStDev", sourceForValuesStDev);
            stMain.AddElementValue("StErrBarsWithCaps", stdErrBarsWithCaps);
            stMain.AddElementValue("StDevBarsWithCaps", stdDevBarsWithCaps);
            stMain.AddElementValue("StErrLineColor", stdErrLineColor);
            stMain.AddElementValue("StDevLineColor", stdDevLineColor);
            stMain.AddElementValue("StErrStrokeThickness", stdErrStrokeThickness);
            stMain.AddElementValue("StDevStrokeThickness", stdDevStrokeThickness);
            stMain.AddElementValue("StrokeThickness", strokeThickness);

            stMain.SetElementValue("PlotType", PlotType);

            // Save Items
            IXStorage itemsEl = stMain.AddElement("Items");
            foreach (LineItem item in items)
            {
                IXStorage itemEl = itemsEl.AddElement("Item");
                // Each item is tagged with Type set to Line; LoadFromXmlCore does not read this
                // attribute.
                itemEl.SetAttributeValue("Type", "Line");

                IXStorage ptEl = itemEl.AddElement("ItemPoint");
                ptEl.SetElementValue("X", item.ItemPoint.X);
                ptEl.SetElementValue("Y", item.ItemPoint.Y);

                // The raw value objects are saved, so whatever type they hold goes to the storage
                // as is.
                itemEl.SetElementValue("ValueX", item.ItemValueX);
                itemEl.SetElementValue("ValueY", item.ItemValueY);
            }
        }

        #endregion [Methods]

        #region [Private Methods]

        /// <summary>
        /// Creates the handle rectangle geometry.
        /// </summary>
        /// <param name="inputRect">The input rect.</param>
        /// <param name="handleRadius">The handle radius.</param>
        /// <returns></returns>
        private static Geometry CreateHandleRectangleGeometry(Rect inputRect, double handleRadius)
        {
            // Four circles of radius handleRadius, centred on the rectangle's corners in the order
            // top-left, top-right, bottom-right, bottom-left. For a zero-size rectangle, all four
            // coincide.
            return new GeometryGroup()
            {
                Children =
					{
						new EllipseGeometry(inputRect.TopLeft, handleRadius, handleRadius),
						new EllipseGeometry(inputRect.TopRight, handleRadius, handleRadius),
						new EllipseGeometry(inputRect.BottomRight, handleRadius, handleRadius),
						new EllipseGeometry(inputRect.BottomLeft, handleRadius, handleRadius)
					}
            };
        }

        /// <summary>
        /// One circle of radius handleRadius, centred on the point.
        /// </summary>
        private static Geometry CreateHandlePointGeometry(Point inputPoint, double handleRadius)
        {
            return new EllipseGeometry(inputPoint, handleRadius, handleRadius);
        }

        /// <summary>
        /// Creates the marker geometry.
        /// </summary>
        /// <param name="inputPoint">The input point.</param>
        /// <returns></returns>
        private Geometry CreateMarkerGeometry(Point inputPoint)
        {
            // Never returns null. With markers off it returns a zero-radius ellipse at the point,
            // whose bounds collapse to the point itself, so callers still produce handles there.
            Geometry newGeom = null;

            if (showMarker)
            {
                // Shape numbers: 0 square, 1 circle, 2 diagonal cross, 3 upright cross, 4 diamond.
                // Any other number falls back to a circle.
                switch (selectedMarkTypeForm)
                {
                    case 1:
                        newGeom = CreateCircleGeometry(inputPoint); break;
                    case 0:
                        newGeom = CreateSquareGeometry(inputPoint); break;
                    case 3:
                        newGeom = CreateCrossGeometry(inputPoint); break;
                    case 2:
                        newGeom = CreateXCrossGeometry(inputPoint); break;
                    case 4:
                        newGeom = CreateDiamondGeometry(inputPoint); break;
                    default:
                        newGeom = CreateCircleGeometry(inputPoint); break;
                }
            }
            else
            {
                // The zero-size ellipse draws nothing but still marks the point's position for
                // handle placement.
                newGeom = new EllipseGeometry(inputPoint, 0, 0);
            }
            return newGeom;
        }

        /// <summary>
        /// Creates an internal Square Geometry of the spcified point.
        /// </summary>
        /// <param name="pt">The p t.</param>
        /// <returns></returns>
        private Geometry CreateSquareGeometry(Point pt)
        {
            // Half-size is 2 (a 4-pixel square) unless showMarkerType is on, in which case it is
            // half of markTypeSize. Dividing by 2.0 keeps odd sizes exact, so 5 gives 2.5.
            double ptSize = 1;

            if (showMarkerType == false)
            {
                ptSize = 2;
            }
            else
            {
                ptSize = this.markTypeSize / 2.0;
            }

            // Square centred on pt: a half-size of 2 at (10,20) gives the rectangle from (8,18) to
            // (12,22).
            Rect r = new Rect(pt.X - ptSize, pt.Y - ptSize, 2 * ptSize, 2 * ptSize);
            RectangleGeometry rectGeometry = new RectangleGeometry(r);

            return rectGeometry;
        }

        private Geometry CreateDiamondGeometry(Point pt)
        {
            double ptSize = 1;

            if (showMarkerType == false)
            {
                ptSize = 2;
            }
            else
            {
                ptSize = this.markTypeSize / 2.0;
            }

            // Closed path through four points at distance ptSize from the centre: right, bottom,
            // left, then top. The edge from top back to right is implied by IsClosed.
            PathFigure pathFigure = new PathFigure();
            pathFigure.IsClosed = true;
            pathFigure.StartPoint = new Point(pt.X + ptSize, pt.Y);

            LineSegment lineSegment = new LineSegment(new Point(pt.X, pt.Y + ptSize), true);
            pathFigure.Segments.Add(lineSegment);

            lineSegment = new LineSegment(new Point(pt.X - ptSize, pt.Y), true);
            pathFigure.Segments.Add(lineSegment);

            lineSegment = new LineSegment(new Point(pt.X, pt.Y - ptSize), true);
            pathFigure.Segments.Add(lineSegment);

            PathGeometry pathGeometry = new PathGeometry()
            {
                Figures =
				{
					pathFigure
				}
            };

            return pathGeometry;
        }

        /// <summary>
        /// Creates the circle geometry.
        /// </summary>
        /// <param name="pt">The p t.</param>
        /// <returns></returns>
        private Geometry CreateCircleGeometry(Point pt)
        {
            double ptSize = 1;
            if (showMarkerType == false)
            {
                ptSize = 2;
            }
            else
            {
                ptSize = this.markTypeSize / 2.0;
            }

            // Circle of radius ptSize, so its width matches the square's side.
            EllipseGeometry ellipseGeometry = new EllipseGeometry(pt, ptSize, ptSize);

            return ellipseGeometry;
        }

        /// <summary>
        /// Creates the cross geometry.
        /// </summary>
        /// <param name="pt">The p t.</param>
        /// <returns></returns>
        private Geometry CreateCrossGeometry(Point pt)
        {
            double ptSize = 1;
            if (showMarkerType == false)
            {
                ptSize = 2;
            }
            else
            {
                ptSize = this.markTypeSize / 2.0;
            }

            // Two separate unfilled, open figures form a plus sign with arms of length ptSize.
            // Being unfilled, it shows only when stroked. The geometry is frozen.
            StreamGeometry geometry = new StreamGeometry();

            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(new Point(pt.X - ptSize, pt.Y), false /* is filled */, false /* is closed */);
                ctx.LineTo(new Point(pt.X + ptSize, pt.Y), true /* is stroked */, true /* is smooth join */);

                ctx.BeginFigure(new Point(pt.X, pt.Y - ptSize), false /* is filled */, false /* is closed */);
                ctx.LineTo(new Point(pt.X, pt.Y + ptSize), true /* is stroked */, true /* is smooth join */);
            }

            geometry.Freeze();

            return geometry;
        }

        /// <summary>
        /// Creates the X cross geometry.
        /// </summary>
        /// <param name="pt">The p t.</param>
        /// <returns></returns>
        private Geometry CreateXCrossGeometry(Point pt)
        {
            // Works with the full width, 4 by default or markTypeSize, and halves it per
            // coordinate below, so its extent matches the other shapes.
            double markerSize = 1;

            if (showMarkerType == false)
            {
                markerSize = 4;
            }
            else
            {
                markerSize = this.markTypeSize;
            }

            Point p1 = pt;
            p1.X = pt.X - markerSize / 2;
            p1.Y = pt.Y - markerSize / 2;

            Point p2 = pt;
            p2.X = pt.X + markerSize / 2;
            p2.Y = pt.Y - markerSize / 2;

            Point p3 = pt;
            p3.X = pt.X - markerSize / 2;
            p3.Y = pt.Y + markerSize / 2;

            Point p4 = pt;
            p4.X = pt.X + markerSize / 2;
            p4.Y = pt.Y + markerSize / 2;

            // Two diagonals through the corners of the square around pt, with p1 to p4 and p2 to
            // p3. The group is frozen.
            LineGeometry leftLine = new LineGeometry(p1, p4);
            LineGeometry rightLine = new LineGeometry(p2, p3);

            GeometryGroup xCross = new GeometryGroup();
            xCross.Children.Add(leftLine);
            xCross.Children.Add(rightLine);
            xCross.Freeze();

            return xCross;
        }

        #endregion [Private Methods]

        #region [EventHandler]

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed items are unhooked and new items get hooked. A reset carries no OldItems,
            // so its items have to be unhooked before the collection is cleared.
            if (e.OldItems != null)
            {
                foreach (object o in e.OldItems)
                {
                    LineItem oldItem = o as LineItem;
                    if (oldItem != null)
                    {
                        oldItem.PropertyChanged -= Item_PropertyChanged;
                    }
                }
            }
            if (e.NewItems == null)
            {
                return;
            }
            foreach (object o in e.NewItems)
            {
                LineItem item = o as LineItem;
                if (item != null)
                {
                    // Removing before adding makes hooking idempotent, so an item that is already
                    // hooked, as in CopyPropertiesFromBar, still ends with one subscription.
                    // Membership changes themselves do not clear the caches.
                    item.PropertyChanged -= Item_PropertyChanged;
                    item.PropertyChanged += Item_PropertyChanged;
                }

            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on any hooked item invalidates every cached geometry, whichever
            // property changed.
            ClearGeometries();
        }

        #endregion [EventHandler]
    }
}
